/*
 * Hosts one CanNode peer in a window. The constructor attaches logging and redraw handlers to the
 * node's events, starts its listeners and connects to a bootstrap server on localhost port 10000.
 * The peer list that comes back drives connection attempts one entry at a time: each invalid
 * outbound connection moves peerListIdx forward and tries the next entry, and an empty list makes
 * the node initialize its areas itself. Node events can arrive off the UI thread, so AddLog,
 * UpdateConnections and UpdateRealtyImages re-run themselves through Invoke, and locker serializes
 * log writes and drawing. Each realty gets a tab with a bitmap showing areas, neighbours,
 * resources and the node's own position, scaled from Position.MaxValue to width by height pixels.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Sharp2p.Core;
using Sharp2p.CAN;
using Sharp2p.Core.ControlMessage;

namespace testCanApp
{
	public partial class CanNodeForm : Form
	{
		int controlPort;
		int dataPort;
		/// <summary>
		/// realties also sets how many tabs and bitmaps are created; width and height are the
		/// bitmap size in pixels that every coordinate is scaled to.
		/// </summary>
		int realties = 2;
		int dimensions = 2;
		int width = 200;
		int height = 200;
		CanNode node;
		object locker = new object();
		/// <summary>
		/// Indexed by realty, in step with the tabs of tabControlSpaces and with node.MyAreas and
		/// node.MyPositions.
		/// </summary>
		List<Image> RealtiesImages;
		PeerListResponse peerList;
		/// <summary>
		/// Index of the peer-list entry being tried; it starts at 0 and is only ever increased.
		/// </summary>
		int peerListIdx;
		
		public CanNodeForm(int controlPort, int dataPort, string nodename)
		{
			this.controlPort = controlPort;
			this.dataPort = dataPort;
			// Must run before CreateRealtyImages, which adds tabs to tabControlSpaces, and that
			// control is created here.
			InitializeComponent();
			node = new CanNode (nodename, dimensions, realties, "localhost", 
			                   controlPort, dataPort, false, nodename, 10);
			// RealtiesImages has to exist before UpdateRealtyImages indexes into it.
			CreateRealtyImages ();
			UpdateRealtyImages ();
			// Handlers are attached before the listeners start and before the bootstrap connection
			// is made, so events raised by those calls find their handlers.
			node.PeerListResponse += new Peer.MessageHandler(node_PeerListResponse);
			node.NewOwnerArea += new Node.AreaHandler (node_NewOwnerArea);
			node.NeighboursChanged += new Node.AreaHandler (node_NeighboursChanged);
			node.NewResource += new Node.ResourceHandler (node_NewResource);
			node.ResourceSearchCompleted += new Node.ResourceHandler (node_ResourceSearchCompleted);
			node.DataPackageReceived += new Peer.MessageHandler (node_DataPackageReceived);
			node.BootstrapServerConnectionCreated += new Peer.ConnectionHandler (node_BootstrapServerConnectionCreated);
			node.InboundControlConnectionCreated += new Peer.ConnectionHandler (node_InboundControlConnectionCreated);
			node.OutboundControlConnectionCreated += new Peer.ConnectionHandler (node_OutboundControlConnectionCreated);
			node.Query += new Peer.MessageHandler (node_Query);
			node.QueryResponse += new Peer.MessageHandler(node_QueryResponse);
			node.OtherQueryResponse += new Peer.MessageHandler (node_OtherQueryResponse);
			node.MyQueryResponse += new Peer.MessageHandler (node_MyQueryResponse);
			node.ConnectionClosed += new Peer.ConnectionHandler (node_ConnectionClosed);
			node.StartListeners ();
			node.ConnectToBootstrapServer ("localhost", 10000);
			this.Text = nodename + ":" + node.guid;
		}
		
		void node_ResourceSearchCompleted (CanResource resource)
		{
			// BeginInvoke queues the modal box on the UI thread and returns at once, so the
			// calling thread is not blocked while it is open.
			this.BeginInvoke ((MethodInvoker)delegate { MessageBox.Show("ResourceSearchCompleted:"+resource.ToString()); });
			AddLog("ResourceSearchCompleted:"+resource.ToString());
		}

		void node_DataPackageReceived (Connection connection, P2PMessage message)
		{
			AddLog("new resource from another node");
			UpdateRealtyImages();
		}

		void node_NewResource (CanResource resource)
		{
			AddLog ("new resource");
			UpdateRealtyImages();
		}

		void node_ConnectionClosed (Connection connection)
		{
			AddLog ("connection closed with peer "+connection.remotePeerGuid);
			UpdateConnections ();
		}

		void node_MyQueryResponse (Connection connection, P2PMessage message)
		{
			AddLog ("received a response for a query that was mine");
		}

		void node_OtherQueryResponse (Connection connection, P2PMessage message)
		{
			AddLog ("received a response for a query that wasn't mine");
		}
		void node_QueryResponse (Connection connection, P2PMessage message)
		{
			AddLog ("received a query response");
		}

		void node_Query (Connection connection, P2PMessage message)
		{
			AddLog ("query received");
		}

		void node_OutboundControlConnectionCreated (Connection connection)
		{
			// A rejected outbound connection is closed and the next list entry is tried; once the
			// index passes the list's Count, ConnectToPeerElement does nothing and attempts stop.
			if (!connection.IsValidConnection) {
				connection.Close ();
				peerListIdx++;
				ConnectToPeerElement (peerList, peerListIdx);
				return;
			}
			AddLog ("new outbound connection with peer "+connection.RemoteIP+":"+connection.RemotePort);
			UpdateConnections ();
		}

		void node_InboundControlConnectionCreated (Connection connection)
		{
			AddLog ("new inbound connection with peer "+connection.RemoteIP+":"+connection.RemotePort);
			UpdateConnections ();
		}

		void node_NeighboursChanged (Area a)
		{
			AddLog ("neighbours changed");
			UpdateRealtyImages ();
		}

		void node_BootstrapServerConnectionCreated (Connection connection)
		{
			AddLog ("connected to bootstrap server");
		}

		void node_NewOwnerArea (Area a)
		{
			AddLog ("owned area added or changed");
			UpdateRealtyImages ();
		}

		void ConnectToPeerElement(PeerListResponse peerList, int elementIdx){
			// Indices at or past the end are ignored without error.
			if(elementIdx < peerList.peers.peers.Count){
				node.ConnectToPeer (peerList.peers.peers [elementIdx]);
			}
		}
		void node_PeerListResponse (Connection connection, P2PMessage message)
		{
			// The connection that delivered the list is closed before the list is used.
			connection.Close ();
			AddLog ("peer list received");
			peerList = message as PeerListResponse;
			// Example: a list of three peers starts at entry 0; if that connection is invalid,
			// entry 1 is tried, then entry 2. A null or empty list means there is nobody to join,
			// so the node sets up its own areas.
			if(peerList.peers.peers != null && peerList.peers.peers.Count > 0){
				ConnectToPeerElement(peerList, peerListIdx);
			}else{
				node.InitializeAreas ();
			}
		}
		public delegate void ConnectionsHandler();
		public void UpdateConnections(){
			// When called from a node event thread, the method re-runs itself synchronously on the
			// UI thread and then returns.
			if (labelConnections.InvokeRequired) {
				ConnectionsHandler h = new ConnectionsHandler (UpdateConnections);
				labelConnections.Invoke (h);
				return;
			}
			string newText = "Node is "+node.guid;
			newText += "\r\nis connected with:";
			// Any exception while enumerating is swallowed; the label then lists only the guids
			// gathered before it.
			try{
				foreach (ControlConnection c in node.manager.ControlConnections) {
					newText += "\r\n" + c.remotePeerGuid;
				}
			}catch(Exception) {
			}
			
			labelConnections.Text = newText;
			labelConnections.Refresh ();
		}
		public void CreateRealtyImages(){
			// With realties = 2, this creates tabs "Realty 0" and "Realty 1", each holding a
			// PictureBox that stretches a 200×200 bitmap. The list keeps the same Image object the
			// box displays, so drawing into it changes the tab.
			this.RealtiesImages = new List<Image> ();
			for (int i = 0; i < realties; i++) {
				TabPage tab = new TabPage ("Realty "+i.ToString());
				PictureBox pb = new PictureBox ();
				tab.Controls.Add (pb);
				pb.Dock = DockStyle.Fill;
				pb.SizeMode = PictureBoxSizeMode.StretchImage;
				pb.Image = new Bitmap (width, height);
				tabControlSpaces.TabPages.Add (tab);
				this.RealtiesImages.Add (pb.Image);
			}
		}
		public delegate void LogHandler(string message);
		public void AddLog(string message){
			if (textBoxLog.InvokeRequired) {
				// The same marshalling pattern as UpdateConnections, with the message passed along
				// as the argument.
				LogHandler h = AddLog;
				textBoxLog.Invoke (h, new object[]{message});
				return;
			}
			lock (locker) {
				// Minute, second and millisecond are not zero-padded, for example "5:7:42:new
				// resource".
				textBoxLog.Text += "\r\n"+DateTime.Now.Minute+":"+DateTime.Now.Second+":"+DateTime.Now.Millisecond+":"+message;
				// Moves the caret to the end so that ScrollToCaret shows the newest line.
				this.textBoxLog.SelectionStart = this.textBoxLog.Text.Length-1;
				textBoxLog.ScrollToCaret ();
				textBoxLog.Refresh ();
			}
		}
		public delegate void RefreshHandler();
		public void UpdateRealtyImages(){
			// Exceptions from Invoke are swallowed and the redraw is skipped.
			if (this.InvokeRequired) {
				try{
					RefreshHandler h = UpdateRealtyImages;
					this.Invoke (h);
				}catch(Exception) {
					
				}
				return;
			}
			// Shares locker with AddLog, so a log write and a redraw never run at the same time.
			lock (locker) {
				for (int i = 0; i < realties; i++) {
					Graphics g = Graphics.FromImage (RealtiesImages [i]);
					g.Clear (Color.White);
					// Neighbour areas are painted first, so that the node's own areas, drawn next
					// in green, cover any overlap.
					foreach (Area a in node.MyAreas[i]) {
						foreach (Area n in a.Neighbours) {
							DrawArea (g, n, false);
						}
						
					}
					foreach (Area a in node.MyAreas[i]) {
						DrawArea (g, a, true);
						//draw resources in my areas
						foreach (CanResource res in a.Resources) {
							DrawResource(g, res.position);
						}
					}
					Position myPosition = node.MyPositions[i];
					// The node's own position is drawn as a red 5×5 square, with each normalized
					// coordinate multiplied by the bitmap size.
					g.FillRectangle (Brushes.Red, new Rectangle (new Point ((int)(myPosition.NormalizeCoordinate (0) * width), (int)(myPosition.NormalizeCoordinate (1) * height)), new Size (5, 5)));
					// Mono's Refresh below does not reach the picture boxes inside the tabs.
					tabControlSpaces.TabPages [i].Controls [0].Invalidate ();
					// Each Graphics is disposed once its realty has been drawn.
					g.Dispose ();
				}
			}
			
			this.Refresh ();
		}
		public void DrawArea(Graphics g, Area a, bool mine){
			Brush bnode;
			if (mine) {
				bnode = Brushes.Green;
			} else {
				bnode = Brushes.Aquamarine;
			}
				
			Rectangle rect = new Rectangle ();
			
			// Coordinates are scaled as value / MaxValue × pixels; for example, an origin x of a
			// quarter of MaxValue gives rect.X = 50 when width is 200.
			rect.X = (int)((double)a.Origin.coordinates [0] / Position.MaxValue * width);
			rect.Y = (int)((double)a.Origin.coordinates [1] / Position.MaxValue * height);
			rect.Width = (int)((double)a.Vertices [0] / Position.MaxValue * width);
			rect.Height = (int)((double)a.Vertices [1] / Position.MaxValue * height); 
			// When the area runs past the right or bottom edge, that side is set to the full
			// bitmap size rather than trimmed to the space left.
			rect.Width = rect.Width + rect.Left > width ? width : rect.Width;
			rect.Height = rect.Height + rect.Top > height ? height : rect.Height;
			g.FillRectangle (bnode, rect);
			g.DrawRectangle (Pens.Black, rect);
			g.DrawString (a.VID, Font, Brushes.Black, new RectangleF (rect.X, rect.Y, rect.Width, rect.Height));
			
			//Draw the wrapped rectangle on X
			Rectangle rect2 = new Rectangle ();
			// The space wraps around, so an area running past the right edge has its overflowing
			// part drawn again starting at x = 0, as wide as its far edge taken modulo Position.MaxValue.
			if (rect.Width + rect.Left > width) {
				rect2.X = 0;
				rect2.Y = (int)((double)a.Origin.coordinates [1] / Position.MaxValue * height);
				// Example: origin x at 0.75·MaxValue and extent 0.5·MaxValue sum to 1.25·MaxValue,
				// which is 0.25·MaxValue mod MaxValue, so the piece at x = 0 is 50 px wide.
				rect2.Width = (int)((double)((a.Origin.coordinates [0] + a.Vertices [0]) % Position.MaxValue) / Position.MaxValue * width);
				rect2.Height = (int)((double)a.Vertices [1] / Position.MaxValue * height);
				rect2.Height = rect.Height + rect.Top > height ? height : rect2.Height;
				g.FillRectangle (bnode, rect2);
				g.DrawRectangle (Pens.Black, rect2);
			}
			//Draw the wrapped rectangle on Y
			if (rect.Height + rect.Top > height) {
				rect2.X = (int)((double)a.Origin.coordinates [0] / Position.MaxValue * width);
				rect2.Y = 0;
				rect2.Width = (int)((double)a.Vertices [0] / Position.MaxValue * width);
				rect2.Height = (int)((double)((a.Origin.coordinates [1] + a.Vertices [1]) % Position.MaxValue) / Position.MaxValue * height);
				rect2.Width = rect.Width + rect.Left > width ? width : rect2.Width;
				g.FillRectangle (bnode, rect2);
				g.DrawRectangle (Pens.Black, rect2);
			}
			//Draw the wrapped rectangle on X and Y
			if (rect.Height + rect.Top > height && rect.Width + rect.Left > width) {
				rect2.X = 0;
				rect2.Y = 0;
				rect2.Width = (int)((double)((a.Origin.coordinates [0] + a.Vertices [0]) % Position.MaxValue) / Position.MaxValue * width);
				rect2.Height = (int)((double)((a.Origin.coordinates [1] + a.Vertices [1]) % Position.MaxValue) / Position.MaxValue * height);
				g.FillRectangle (bnode, rect2);
				g.DrawRectangle (Pens.Black, rect2);
			}
				
		}
		/// <summary>
		/// Draws a gray line from this node's position to another position and marks that other
		/// position with a blue 4×4 square.
		/// </summary>
		public void DrawNode(Graphics g, Position pmine, Position pnode){
			g.DrawLine (Pens.Gray, new Point ((int)(pnode.NormalizeCoordinate(0)*width), (int)(pnode.NormalizeCoordinate(1) * height)), new Point ((int)(pmine.NormalizeCoordinate(0)*width), (int)(pmine.NormalizeCoordinate(1)*height)));
			g.FillRectangle (Brushes.Blue, new Rectangle (new Point ((int)(pnode.NormalizeCoordinate(0) * width), (int)(pnode.NormalizeCoordinate(1) * height)), new Size (4, 4)));
		}
		
		/// <summary>
		/// Resources are blue 4×4 squares at their normalized position.
		/// </summary>
		public void DrawResource(Graphics g, Position pos){
			g.FillRectangle (Brushes.Blue, new Rectangle (new Point ((int)(pos.NormalizeCoordinate (0) * width), (int)(pos.NormalizeCoordinate (1) * height)), new Size (4, 4)));
		}
		void buttonUpdateConnections_Click (object sender, EventArgs e)
		{
			UpdateConnections ();
		}
		void buttonExit_Click (object sender, EventArgs e)
		{
			// Leaves the overlay, then redraws so the bitmaps show the node's new state.
			node.ExitOverlay ();
			UpdateRealtyImages ();
		}
		void buttonRes_Click (object sender, EventArgs e)
		{
			NewResource dlg = new NewResource();
			if (dlg.ShowDialog () == DialogResult.OK) {
				node.AddStringResource (dlg.label, dlg.value);
			}
			// The dialog is disposed whether or not it was confirmed.
			dlg.Dispose ();
		}
		void buttonGetResource_Click (object sender, EventArgs e)
		{
			// The dialog is given the realty count so that a realty to search in can be chosen.
			GetResource dlg = new GetResource (node.NumRealties);
			if (dlg.ShowDialog () == DialogResult.OK) {
				node.SearchResource (dlg.ResourceGuid, dlg.Realty);
			}
			dlg.Dispose ();
		}
		protected override void OnClosed(EventArgs e){
			// Closes all of the node manager's connections before normal form teardown.
			this.node.manager.CloseConnections ();
			base.OnClosed (e);
		}
		void buttonFail_Click (object sender, EventArgs e)
		{
			// The button is hidden in the designer; it closes connections without calling
			// ExitOverlay, unlike Exit.
			this.node.manager.CloseConnections ();
		}
	}
	
	/// <summary>
	/// Passes every constructor argument to Node unchanged.
	/// </summary>
	public class CanNode: Node {
		public CanNode(string name, int dimensions, int realties, string host, int controlPort, int dataPort, bool ssl, string guid, int maxpeerlist)
			:base(name, dimensions, realties,host, controlPort, dataPort, ssl, guid, maxpeerlist){
			
		}
		public void AddStringResource(string resGuid, string value){
			// Adds one resource per realty, each placed at a Position built from the dimension
			// count, the label and that realty's index.
			for(int realty = 0; realty < this.NumRealties; realty++){
				CanStringResource res = new CanStringResource (resGuid, new Position (this.NumDimensions, resGuid, realty), value);
				base.AddResource (res);
			}
			
		}
		/// <summary>
		/// Marked Serializable so the standard .NET serializer can process instances.
		/// </summary>
		[Serializable]
		public class CanStringResource: CanResource{
			public string value;
			public CanStringResource (string guid, Position position, string value)
				:base(guid, position){
					this.value = value;
			}
			public override string ToString ()
			{
				return string.Format ("CanStringResource with position={0} and value={1}", position, value);
			}
		}
	}
}
