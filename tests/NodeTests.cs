/*
 * Drives whole nodes: each test runs a real bootstrap server process and opens node windows on one
 * shared UI thread, then reads the private node, log box and labels by reflection. Messages arrive
 * on background threads, so checks poll through Until instead of asserting at once. Fit is the
 * main invariant: per realty the held areas tile the space without overlap and each neighbour list
 * matches the areas that touch, owners included.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Sharp2p.CAN;
using testCanApp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts its own bootstrap server on port 10000, where the form looks for it, and its nodes as the
// program does: one window each.
public class NodeTests : IDisposable
{
	/// <summary>
	/// A node takes two ports, control and data, so the counter steps by 2; the first node gets
	/// 12002 and 12003.
	/// </summary>
	static int nextPort = 12000;
	Process server;
	List<CanNodeForm> forms = new List<CanNodeForm>();

	static Control ui;

	// One UI thread for all the windows, as Mono's X11 driver wants.
	public NodeTests()
	{
		if (ui == null) {
			ManualResetEvent ready = new ManualResetEvent(false);
			Thread thread = new Thread(() => {
				ui = new Control();
				// Reading Handle creates it on this thread, which lets ui.Invoke marshal here;
				// ready is set only after that.
				IntPtr handle = ui.Handle;
				ready.Set();
				Application.Run();
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			ready.WaitOne();
		}
		string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BootstrapServer.exe");
		server = Process.Start(new ProcessStartInfo("mono", exe) { UseShellExecute = false, RedirectStandardOutput = true });
		// Blocks until the server prints its listening line, so no node registers before port
		// 10000 is open.
		server.StandardOutput.ReadLine();
	}

	public void Dispose()
	{
		// Forms belong to the UI thread, so they close through Invoke; ones a test closed already
		// are skipped.
		foreach (CanNodeForm f in forms.Where(f => !f.IsDisposed)) f.Invoke(new Action(f.Close));
		// The next test's server needs the same port.
		server.Kill();
		server.WaitForExit();
	}

	CanNodeForm Start(string name)
	{
		int port = Interlocked.Add(ref nextPort, 2);
		CanNodeForm form = (CanNodeForm)ui.Invoke(new Func<CanNodeForm>(() => {
			CanNodeForm f = new CanNodeForm(port, port + 1, name);
			f.Show();
			return f;
		}));
		forms.Add(form);
		return form;
	}

	// Starts the nodes one after the other, each once it holds its areas.
	CanNodeForm[] Join(params string[] names)
	{
		return names.Select(name => {
			CanNodeForm f = Start(name);
			// Joins run one at a time; Until fails the test if the areas don't arrive within about
			// ten seconds.
			Until(() => Node(f).MyAreas.All(areas => areas.Count > 0));
			return f;
		}).ToArray();
	}

	static T Field<T>(CanNodeForm f, string name)
	{
		return (T)typeof(CanNodeForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
	}

	static CanNode Node(CanNodeForm f) { return Field<CanNode>(f, "node"); }

	static string Log(CanNodeForm f)
	{
		return (string)f.Invoke(new Func<string>(() => Field<TextBox>(f, "textBoxLog").Text));
	}

	static void Until(Func<bool> condition)
	{
		// About ten seconds at 100 ms steps, then one more check so a timeout fails the test.
		for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
		Assert.True(condition());
	}

	static List<CanResource> Found(CanNodeForm f)
	{
		CanNode node = Node(f);
		List<CanResource> found = new List<CanResource>();
		// A delegate made for the same target and method compares equal, so this removes the
		// form's own subscription.
		node.ResourceSearchCompleted -= (Node.ResourceHandler)Delegate.CreateDelegate(typeof(Node.ResourceHandler), f, "node_ResourceSearchCompleted");
		node.ResourceSearchCompleted += r => found.Add(r);
		return found;
	}

	static Area Holder(IEnumerable<CanNodeForm> forms, string label, int realty)
	{
		// The same label, realty and two dimensions give the point the node hashed; Single fails
		// if zero or two areas hold it.
		Position p = new Position(2, label, realty);
		return forms.SelectMany(f => Node(f).MyAreas[realty]).Single(a => a.Holds(p));
	}

	static string Value(Area a, string label)
	{
		return a.Resources.Cast<CanNode.CanStringResource>().Single(r => r.guid == label).value;
	}

	static bool Overlap(Area a, Area b, int d)
	{
		return a.Origin.coordinates[d] < b.Origin.coordinates[d] + b.Vertices[d] && b.Origin.coordinates[d] < a.Origin.coordinates[d] + a.Vertices[d];
	}

	// Every point held once, and every neighbour list names exactly the areas that touch, with their owners.
	static bool Fit(params CanNodeForm[] forms)
	{
		for (int r = 0; r < 2; r++) {
			var held = forms.SelectMany(f => Node(f).MyAreas[r].Select(a => new { a, owner = Node(f).guid })).ToList();
			// Each share is the product of extent / MaxValue; extents are powers of two, so the
			// sum is exact, e.g. two halves give 0.5 + 0.5 == 1. The next line rules out an
			// overlap that could hide a gap.
			if (held.Sum(h => h.a.Vertices.Aggregate(1.0, (v, e) => v * e / Position.MaxValue)) != 1) return false;
			// Two areas overlap only where both dimensions overlap.
			if (held.Any(h => held.Any(o => o.a != h.a && new[] { 0, 1 }.All(d => Overlap(h.a, o.a, d))))) return false;
			foreach (var h in held) {
				var touching = held.Where(o => o.a != h.a && o.a.Touches(h.a)).Select(o => o.a.VID + "@" + o.owner).OrderBy(s => s);
				// Sorted VID@owner strings catch missing, extra, duplicate and stale-owner
				// entries.
				if (!h.a.Neighbours.Select(n => n.VID + "@" + n.Owner.guid).OrderBy(s => s).SequenceEqual(touching)) return false;
			}
		}
		return true;
	}

	[Fact]
	public void FirstNodeHoldsEachRealtyWhole()
	{
		CanNodeForm a = Join("A")[0];
		Assert.Equal("A:A", a.Text);
		Until(() => Log(a).Contains("owned area added or changed"));
		Assert.Contains("connected to bootstrap server", Log(a));
		Assert.Contains("peer list received", Log(a));
		foreach (List<Area> areas in Node(a).MyAreas) {
			Assert.Equal("0", areas.Single().VID);
			Assert.Equal(new[] { Position.MaxValue, Position.MaxValue }, areas[0].Vertices);
			Assert.Equal(new[] { 0, 0 }, areas[0].Origin.coordinates);
		}
	}

	[Fact]
	public void SecondNodeConnectsToTheFirst()
	{
		CanNodeForm[] n = Join("A", "B");
		Until(() => Log(n[1]).Contains("new outbound connection with peer localhost:"));
		Assert.Contains("new inbound connection with peer", Log(n[0]));
		foreach (CanNodeForm f in n) f.Invoke(new Action(f.UpdateConnections));
		Assert.Contains("is connected with:\r\nB", Field<Label>(n[0], "labelConnections").Text);
		Assert.Contains("is connected with:\r\nA", Field<Label>(n[1], "labelConnections").Text);
	}

	[Fact]
	public void NodesThatAreDownOrHoldNoAreasAreSkipped()
	{
		CanNodeForm a = Join("A")[0];
		// X listens but takes no areas, so its Hello says it holds none; D never listens, so
		// connecting to it fails. Both register first, so B's peer list can name them ahead of A.
		CanNode empty = new CanNode("X", 2, 2, "localhost", 11990, 11991, false, "X", 10);
		bool asked = false;
		CanNode down = new CanNode("D", 2, 2, "localhost", 11992, 11993, false, "D", 10);
		empty.InboundControlConnectionCreated += c => asked = true;
		// The server waits for the node to close the bootstrap connection.
		empty.PeerListResponse += (c, m) => c.Close();
		down.PeerListResponse += (c, m) => c.Close();
		empty.StartListeners();
		empty.ConnectToBootstrapServer("localhost", 10000);
		down.ConnectToBootstrapServer("localhost", 10000);
		CanNodeForm b = Join("B")[0];
		Assert.True(asked);
		Assert.Empty(empty.MyAreas.SelectMany(areas => areas));
		Assert.Equal(new[] { "A" }, Node(b).manager.ControlConnections.Select(c => c.remotePeerGuid));
		Assert.True(Fit(a, b));
	}

	[Fact]
	public void ClosingANodeClosesItsConnections()
	{
		CanNodeForm[] n = Join("A", "B");
		// Otherwise B could close before A registered it, and no close would be logged.
		Until(() => Node(n[0]).manager.ControlConnections.Any(c => c.remotePeerGuid == "B"));
		n[1].Invoke(new Action(n[1].Close));
		Until(() => Log(n[0]).Contains("connection closed with peer B"));
		Assert.DoesNotContain(Node(n[0]).manager.ControlConnections, c => c.remotePeerGuid == "B");
	}

	[Fact]
	public void SecondNodeTakesTheHalfThatHoldsItsPoint()
	{
		CanNodeForm[] n = Join("A", "B");
		Until(() => Fit(n));
		for (int r = 0; r < 2; r++) {
			Area a = Node(n[0]).MyAreas[r].Single(), b = Node(n[1]).MyAreas[r].Single();
			// Splitting VID 0 appends the half index.
			Assert.Equal(new[] { "00", "01" }, new[] { a.VID, b.VID }.OrderBy(v => v));
			Assert.True(b.Holds(Node(n[1]).MyPositions[r]));
		}
		Assert.Contains("owned area added or changed", Log(n[1]));
	}

	[Fact]
	public void ThirdJoinPassesThroughAnotherNode()
	{
		CanNodeForm[] n = Join("A", "B", "C");
		// C asks B, the newest node, and its point of realty 0 lies in A's half.
		Until(() => Fit(n));
		Assert.Contains("received a response for a query that wasn't mine", Log(n[1]));
		Assert.Contains("neighbours changed", Log(n[1]));
		Assert.Contains("received a response for a query that was mine", Log(n[2]));
		Assert.Contains("query received", Log(n[0]));
	}

	[Fact]
	public void ResourceIsKeptByTheOwnerOfItsPoint()
	{
		CanNodeForm[] n = Join("A", "B");
		Node(n[0]).AddStringResource("x", "1");
		Node(n[0]).AddStringResource("z", "2");
		// x lies in B's halves, z in A's half of realty 0 and B's of realty 1.
		Until(() => Node(n[1]).MyAreas.All(areas => areas.Single().Resources.Count == 1 + areas.Single().Origin.realty));
		Assert.Equal("1", Value(Holder(n, "x", 0), "x"));
		// A holds z's realty-0 point, so the test reads it there without waiting.
		Assert.Equal("2", Value(Node(n[0]).MyAreas[0].Single(), "z"));
		Assert.Contains("new resource from another node", Log(n[1]));
	}

	[Fact]
	public void SearchFindsAResourceHeldByAnotherNode()
	{
		CanNodeForm[] n = Join("A", "B");
		List<CanResource> found = Found(n[1]);
		Node(n[0]).AddStringResource("z", "2");
		// The realty-1 copy goes to B over the data port; this waits for it.
		Until(() => Holder(n, "z", 1).Resources.Count == 1);
		Node(n[1]).SearchResource("z", 0);
		// B holds this point itself, so the answer comes without any message.
		Node(n[1]).SearchResource("z", 1);
		Until(() => found.Count == 2);
		Assert.All(found, r => Assert.Equal("2", ((CanNode.CanStringResource)r).value));
		Assert.Contains("received a response for a query that was mine", Log(n[1]));
		Assert.Contains("query received", Log(n[0]));
	}

	[Fact]
	public void SearchForALabelNobodyStoredRaisesNothing()
	{
		CanNodeForm[] n = Join("A", "B");
		List<CanResource> found = Found(n[1]);
		Node(n[1]).SearchResource("nobody", 0);
		Until(() => Log(n[1]).Contains("received a response for a query that was mine"));
		// The holder answers with a null result, which raises no event; the pause lets any stray
		// event show.
		Thread.Sleep(300);
		Assert.Empty(found);
	}

	[Fact]
	public void ResourceMovesWithTheHalfThatHoldsIt()
	{
		CanNodeForm a = Join("A")[0];
		Node(a).AddStringResource("x", "1");
		Node(a).AddStringResource("y", "2");
		CanNodeForm b = Join("B")[0];
		// x lies in B's halves, y in A's.
		for (int r = 0; r < 2; r++) {
			// No wait: Join waited for B's areas, and each half arrives with the resources it
			// holds.
			Assert.Equal("1", Value(Node(b).MyAreas[r].Single(), "x"));
			Assert.Equal("2", Value(Node(a).MyAreas[r].Single(), "y"));
		}
	}

	[Fact]
	public void ExitHandsTheAreasToNeighbours()
	{
		CanNodeForm[] n = Join("A", "B", "C");
		Node(n[0]).AddStringResource("x", "1");
		Until(() => Node(n[1]).MyAreas.All(areas => areas.Single().Resources.Count == 1));
		Node(n[1]).ExitOverlay();
		Until(() => Fit(n[0], n[2]));
		Assert.Empty(Node(n[1]).MyAreas.SelectMany(areas => areas));
		List<CanResource> found = Found(n[0]);
		// Finding x in both realties shows the resources moved with the areas.
		Node(n[0]).SearchResource("x", 0);
		Node(n[0]).SearchResource("x", 1);
		Until(() => found.Count == 2);
		CanNodeForm d = Join("D")[0];
		Until(() => Fit(n[0], n[2], d));
	}

	[Fact]
	public void ExitAloneKeepsTheAreas()
	{
		CanNodeForm a = Join("A")[0];
		Node(a).ExitOverlay();
		// No neighbour belongs to another node, so nothing is handed over.
		Assert.All(Node(a).MyAreas, areas => Assert.Equal("0", areas.Single().VID));
	}

	[Fact]
	public void AreasTouchAcrossTheEdgeOfTheSpace()
	{
		int m = Position.MaxValue, q = m / 4;
		Func<int, int, int, int, Area> area = (x, y, w, h) => new Area(new Position(new[] { x, y }, 0), new[] { w, h }, "", null);
		Area left = area(0, 0, q, m), right = area(3 * q, 0, q, m), middle = area(q, 0, q, q);
		// left is [0,q), right [3q,4q): right's end 4q wraps to 0 and y overlaps, so they touch
		// across the edge.
		Assert.True(left.Touches(right));
		Assert.True(left.Touches(middle));
		Assert.False(right.Touches(middle));
		// Diagonal squares meet in both dimensions, so apart is 2.
		Assert.False(area(q, q, q, q).Touches(area(2 * q, 2 * q, q, q)));
		// Wrap(0 - (m-1)) = 1: one step before left's low, across the edge.
		Assert.Equal(1, left.Distance(new Position(new[] { m - 1, 0 }, 0)));
		// x = 0 is q below middle's low q; y = q is 1 past its high q-1.
		Assert.Equal(q + 1, middle.Distance(new Position(new[] { 0, q }, 0)));
	}
}
