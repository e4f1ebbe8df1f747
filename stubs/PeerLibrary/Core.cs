// Stand-in for the peer-to-peer library that the form's using lines name: peers, connections and messages over
// TCP on localhost, written from the form's calls alone.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Sharp2p.Core.ControlMessage;

namespace Sharp2p.Core
{
	[Serializable]
	public class P2PMessage
	{
	}

	[Serializable]
	public class PeerElement
	{
		public string guid, host;
		public int controlPort, dataPort;
	}

	[Serializable]
	public class PeerList
	{
		public List<PeerElement> peers = new List<PeerElement>();
	}

	[Serializable]
	class Hello : P2PMessage
	{
		public PeerElement peer;
		public bool holdsAreas;
	}

	[Serializable]
	class DataPackage : P2PMessage
	{
		public object data;
	}

	[Serializable]
	class QueryMessage : P2PMessage
	{
		public string id = Guid.NewGuid().ToString();
		public PeerElement asker;
	}

	[Serializable]
	class QueryResponseMessage : P2PMessage
	{
		public string id;
		public object result;
	}

	public class Connection
	{
		public string remotePeerGuid;
		public string RemoteIP;
		public int RemotePort;
		public bool IsValidConnection;
		internal TcpClient client;
		internal bool closed;

		internal P2PMessage Read()
		{
			try {
				return (P2PMessage)new BinaryFormatter().Deserialize(client.GetStream());
			} catch (Exception) {
				return null;
			}
		}

		// A message to a peer that has gone is lost; its reader raises ConnectionClosed.
		internal void Send(P2PMessage message)
		{
			try {
				lock (this) new BinaryFormatter().Serialize(client.GetStream(), message);
			} catch (Exception) {
			}
		}

		public void Close()
		{
			closed = true;
			if (client != null) client.Close();
		}
	}

	public class ControlConnection : Connection
	{
	}

	public class ConnectionManager
	{
		List<ControlConnection> connections = new List<ControlConnection>();

		public List<ControlConnection> ControlConnections {
			get { lock (connections) return new List<ControlConnection>(connections); }
		}

		internal void Add(ControlConnection c) { lock (connections) connections.Add(c); }

		internal void Remove(ControlConnection c) { lock (connections) connections.Remove(c); }

		internal Connection Find(string guid)
		{
			lock (connections) return connections.Find(c => c.remotePeerGuid == guid);
		}

		public void CloseConnections()
		{
			foreach (ControlConnection c in ControlConnections) {
				c.Close();
				Remove(c);
			}
		}
	}

	public class Peer
	{
		public delegate void MessageHandler(Connection connection, P2PMessage message);
		public delegate void ConnectionHandler(Connection connection);
		public event MessageHandler PeerListResponse, DataPackageReceived, Query, QueryResponse, MyQueryResponse, OtherQueryResponse;
		public event ConnectionHandler BootstrapServerConnectionCreated, InboundControlConnectionCreated, OutboundControlConnectionCreated, ConnectionClosed;
		public string guid;
		public ConnectionManager manager = new ConnectionManager();
		internal PeerElement me;
		int maxpeerlist;
		// Where each query that passed here came from; null for the queries this peer asked.
		Dictionary<string, Connection> pending = new Dictionary<string, Connection>();

		protected Peer(string host, int controlPort, int dataPort, string guid, int maxpeerlist)
		{
			this.guid = guid;
			this.maxpeerlist = maxpeerlist;
			me = new PeerElement { guid = guid, host = host, controlPort = controlPort, dataPort = dataPort };
		}

		internal virtual bool HoldsAreas { get { return false; } }

		internal virtual void Received(Connection connection, P2PMessage message)
		{
		}

		public void StartListeners()
		{
			Listen(me.controlPort, true);
			Listen(me.dataPort, false);
		}

		void Listen(int port, bool control)
		{
			TcpListener listener = new TcpListener(IPAddress.Any, port);
			listener.Start();
			Run(() => {
				while (true) {
					TcpClient client = listener.AcceptTcpClient();
					Run(() => Serve(client, control));
				}
			});
		}

		static void Run(ThreadStart start)
		{
			new Thread(start) { IsBackground = true }.Start();
		}

		void Serve(TcpClient client, bool control)
		{
			IPEndPoint remote = (IPEndPoint)client.Client.RemoteEndPoint;
			Connection c = control ? new ControlConnection() : new Connection();
			c.client = client;
			c.RemoteIP = remote.Address.ToString();
			c.RemotePort = remote.Port;
			if (control) {
				Hello hello = c.Read() as Hello;
				if (hello == null) return;
				c.remotePeerGuid = hello.peer.guid;
				c.Send(new Hello { peer = me, holdsAreas = HoldsAreas });
				manager.Add((ControlConnection)c);
				InboundControlConnectionCreated?.Invoke(c);
			}
			ReadLoop(c);
		}

		void ReadLoop(Connection c)
		{
			for (P2PMessage m; (m = c.Read()) != null;) Dispatch(c, m);
			ControlConnection control = c as ControlConnection;
			if (control == null) return;
			manager.Remove(control);
			if (!c.closed) ConnectionClosed?.Invoke(c);
		}

		void Dispatch(Connection c, P2PMessage m)
		{
			if (m is QueryMessage) Query?.Invoke(c, m);
			if (m is DataPackage) DataPackageReceived?.Invoke(c, m);
			QueryResponseMessage response = m as QueryResponseMessage;
			if (response != null) {
				Connection back;
				lock (pending) {
					pending.TryGetValue(response.id, out back);
					pending.Remove(response.id);
				}
				QueryResponse?.Invoke(c, m);
				if (back != null) {
					OtherQueryResponse?.Invoke(c, m);
					back.Send(m);
					return;
				}
				MyQueryResponse?.Invoke(c, m);
			}
			Received(c, m);
		}

		internal void Forward(Connection to, QueryMessage query, Connection from)
		{
			lock (pending) pending[query.id] = from;
			to.Send(query);
		}

		internal void SendData(PeerElement peer, P2PMessage message)
		{
			using (TcpClient client = new TcpClient(peer.host, peer.dataPort))
				new BinaryFormatter().Serialize(client.GetStream(), message);
		}

		public void ConnectToBootstrapServer(string host, int port)
		{
			Connection c = new Connection { client = new TcpClient(host, port), RemoteIP = host, RemotePort = port };
			BootstrapServerConnectionCreated?.Invoke(c);
			c.Send(new PeerListRequest { peer = me, max = maxpeerlist });
			PeerListResponse?.Invoke(c, c.Read());
		}

		// A peer that can't be reached, or that holds no areas, gives an invalid connection.
		public virtual ControlConnection ConnectToPeer(PeerElement peer)
		{
			ControlConnection c = new ControlConnection { remotePeerGuid = peer.guid, RemoteIP = peer.host, RemotePort = peer.controlPort };
			try {
				c.client = new TcpClient(peer.host, peer.controlPort);
				c.Send(new Hello { peer = me, holdsAreas = HoldsAreas });
				Hello hello = c.Read() as Hello;
				c.IsValidConnection = hello != null && hello.holdsAreas;
			} catch (SocketException) {
			}
			if (c.IsValidConnection) {
				manager.Add(c);
				Run(() => ReadLoop(c));
			}
			OutboundControlConnectionCreated?.Invoke(c);
			return c;
		}
	}
}

namespace Sharp2p.Core.ControlMessage
{
	[Serializable]
	public class PeerListRequest : P2PMessage
	{
		public PeerElement peer;
		public int max;
	}

	[Serializable]
	public class PeerListResponse : P2PMessage
	{
		public PeerList peers = new PeerList();
	}
}
