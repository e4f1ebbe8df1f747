// Stand-in for the overlay's bootstrap server: registers each node by guid and answers a peer list request with
// at most the asked number of the other registered nodes, the newest first. Port 10000 unless an argument names one.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Sharp2p.Core;
using Sharp2p.Core.ControlMessage;

namespace BootstrapServer
{
	static class BootstrapServer
	{
		static List<PeerElement> nodes = new List<PeerElement>();

		static void Main(string[] args)
		{
			TcpListener listener = new TcpListener(IPAddress.Any, args.Length > 0 ? int.Parse(args[0]) : 10000);
			listener.Start();
			Console.WriteLine("bootstrap server listening on port " + ((IPEndPoint)listener.LocalEndpoint).Port);
			while (true) {
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => Serve(client)) { IsBackground = true }.Start();
			}
		}

		static void Serve(TcpClient client)
		{
			using (client) {
				try {
					BinaryFormatter formatter = new BinaryFormatter();
					PeerListRequest request = (PeerListRequest)formatter.Deserialize(client.GetStream());
					PeerListResponse response = new PeerListResponse();
					lock (nodes) {
						nodes.RemoveAll(p => p.guid == request.peer.guid);
						response.peers.peers = nodes.GetRange(0, Math.Min(request.max, nodes.Count));
						nodes.Insert(0, request.peer);
					}
					formatter.Serialize(client.GetStream(), response);
					Console.WriteLine("registered " + request.peer.guid + " at " + request.peer.host + ":" + request.peer.controlPort);
					// The node closes the connection once it has read the list.
					client.GetStream().ReadByte();
				} catch (Exception e) {
					Console.WriteLine("request failed: " + e.Message);
				}
			}
		}
	}
}
