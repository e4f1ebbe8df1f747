// Stand-in for the content addressable network of the peer-to-peer library that the form's using lines name:
// areas of a wrapping space per realty, joins, routed queries, resources and leaving, written from the form's calls.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Sharp2p.Core;

namespace Sharp2p.CAN
{
	[Serializable]
	public class Position
	{
		public const int MaxValue = 1 << 30;
		public int[] coordinates;
		internal int realty;

		// MD5 gives every process the same point for the same key and realty.
		public Position(int dimensions, string key, int realty)
		{
			this.realty = realty;
			coordinates = new int[dimensions];
			using (MD5 md5 = MD5.Create())
				for (int d = 0; d < dimensions; d++)
					coordinates[d] = BitConverter.ToInt32(md5.ComputeHash(Encoding.UTF8.GetBytes(key + "/" + realty + "/" + d)), 0) & (MaxValue - 1);
		}

		internal Position(int[] coordinates, int realty)
		{
			this.coordinates = coordinates;
			this.realty = realty;
		}

		public double NormalizeCoordinate(int dimension)
		{
			return (double)coordinates[dimension] / MaxValue;
		}

		public override string ToString()
		{
			return "(" + string.Join(",", coordinates) + ")";
		}
	}

	[Serializable]
	public class CanResource
	{
		internal string guid;
		public Position position;

		public CanResource(string guid, Position position)
		{
			this.guid = guid;
			this.position = position;
		}

		public override string ToString()
		{
			return "CanResource " + guid + " with position=" + position;
		}
	}

	// Areas never cross the edge of the space, since they come from halving the whole; Vertices are extents.
	[Serializable]
	public class Area
	{
		public Position Origin;
		public int[] Vertices;
		public string VID;
		public List<Area> Neighbours = new List<Area>();
		public List<CanResource> Resources = new List<CanResource>();
		internal PeerElement Owner;

		internal Area(Position origin, int[] vertices, string vid, PeerElement owner)
		{
			Origin = origin;
			Vertices = vertices;
			VID = vid;
			Owner = owner;
		}

		internal bool Holds(Position p)
		{
			for (int d = 0; d < Vertices.Length; d++)
				if (p.coordinates[d] < Origin.coordinates[d] || p.coordinates[d] >= Origin.coordinates[d] + Vertices[d]) return false;
			return true;
		}

		// Sum over the dimensions of the wrapped distance from the point's coordinate to the area's interval.
		internal long Distance(Position p)
		{
			long sum = 0;
			for (int d = 0; d < Vertices.Length; d++) {
				long x = p.coordinates[d], low = Origin.coordinates[d], high = low + Vertices[d] - 1;
				if (x < low || x > high) sum += Math.Min(Wrap(low - x), Wrap(x - high));
			}
			return sum;
		}

		static long Wrap(long v)
		{
			return (v % Position.MaxValue + Position.MaxValue) % Position.MaxValue;
		}

		// Neighbours touch in one dimension, across the edge too, and overlap in all the others.
		internal bool Touches(Area b)
		{
			int apart = 0;
			for (int d = 0; d < Vertices.Length; d++) {
				int a0 = Origin.coordinates[d], a1 = a0 + Vertices[d], b0 = b.Origin.coordinates[d], b1 = b0 + b.Vertices[d];
				if (a0 < b1 && b0 < a1) continue;
				if (a1 % Position.MaxValue != b0 && b1 % Position.MaxValue != a0) return false;
				apart++;
			}
			return apart == 1;
		}

		internal Area Half(int dimension, int upper, PeerElement owner)
		{
			int[] origin = (int[])Origin.coordinates.Clone(), vertices = (int[])Vertices.Clone();
			vertices[dimension] /= 2;
			origin[dimension] += upper * vertices[dimension];
			return new Area(new Position(origin, Origin.realty), vertices, VID + upper, owner);
		}

		internal Area Moved(PeerElement owner)
		{
			Area a = (Area)MemberwiseClone();
			a.Owner = owner;
			return a;
		}

		// A neighbour entry: no nested neighbours or resources, so no message carries the overlay.
		internal Area Copy()
		{
			Area a = Moved(Owner);
			a.Neighbours = new List<Area>();
			a.Resources = new List<CanResource>();
			return a;
		}
	}

	[Serializable]
	class CanQuery : QueryMessage
	{
		public Position target;
		public string resourceGuid;
	}

	// Tells the owners of neighbour areas that the area "removed" is gone and "areas" stand in its place.
	[Serializable]
	class AreaNotice : P2PMessage
	{
		public string removed;
		public List<Area> areas;
	}

	public class Node : Peer
	{
		public delegate void AreaHandler(Area a);
		public delegate void ResourceHandler(CanResource resource);
		public event AreaHandler NewOwnerArea, NeighboursChanged;
		public event ResourceHandler NewResource, ResourceSearchCompleted;
		// Lists are replaced, never changed, so the form can walk them while messages arrive.
		public List<Area>[] MyAreas;
		public Position[] MyPositions;
		public int NumDimensions { get; private set; }
		public int NumRealties { get { return MyAreas.Length; } }
		object sync = new object();

		public Node(string name, int dimensions, int realties, string host, int controlPort, int dataPort, bool ssl, string guid, int maxpeerlist)
			: base(host, controlPort, dataPort, guid, maxpeerlist)
		{
			NumDimensions = dimensions;
			MyAreas = new List<Area>[realties];
			MyPositions = new Position[realties];
			for (int r = 0; r < realties; r++) {
				MyAreas[r] = new List<Area>();
				MyPositions[r] = new Position(dimensions, guid, r);
			}
		}

		internal override bool HoldsAreas {
			get { return Array.Exists(MyAreas, areas => areas.Count > 0); }
		}

		public void InitializeAreas()
		{
			for (int r = 0; r < NumRealties; r++) {
				int[] whole = new int[NumDimensions];
				for (int d = 0; d < NumDimensions; d++) whole[d] = Position.MaxValue;
				Apply(null, new List<Area> { new Area(new Position(new int[NumDimensions], r), whole, "0", me) });
			}
		}

		public override ControlConnection ConnectToPeer(PeerElement peer)
		{
			ControlConnection c = base.ConnectToPeer(peer);
			if (c.IsValidConnection && !HoldsAreas)
				for (int r = 0; r < NumRealties; r++)
					Forward(c, new CanQuery { asker = me, target = MyPositions[r] }, null);
			return c;
		}

		internal override void Received(Connection connection, P2PMessage message)
		{
			CanQuery query = message as CanQuery;
			AreaNotice notice = message as AreaNotice;
			QueryResponseMessage response = message as QueryResponseMessage;
			if (query != null) Route(query, connection);
			if (notice != null) Apply(notice.removed, notice.areas);
			if (message is DataPackage) AddResource((CanResource)((DataPackage)message).data);
			if (response != null && response.result is Area) Apply(null, new List<Area> { (Area)response.result });
			if (response != null && response.result is CanResource) ResourceSearchCompleted?.Invoke((CanResource)response.result);
		}

		Area Holder(Position p)
		{
			return MyAreas[p.realty].Find(a => a.Holds(p));
		}

		// The owner, other than this node, of the neighbour area nearest the point.
		PeerElement Next(Position p)
		{
			Area best = null;
			foreach (Area a in MyAreas[p.realty])
				foreach (Area n in a.Neighbours)
					if (n.Owner.guid != guid && (best == null || n.Distance(p) < best.Distance(p))) best = n;
			return best == null ? null : best.Owner;
		}

		Connection To(PeerElement peer)
		{
			return manager.Find(peer.guid) ?? base.ConnectToPeer(peer);
		}

		// Answers a query for a point held here, or passes it on; "from" is null for this node's own queries.
		void Route(CanQuery query, Connection from)
		{
			Area a = Holder(query.target);
			if (a == null) {
				PeerElement next = Next(query.target);
				if (next != null) Forward(To(next), query, from);
				return;
			}
			QueryResponseMessage response = new QueryResponseMessage { id = query.id };
			response.result = query.resourceGuid == null ? Split(a, query) : (object)a.Resources.Find(r => r.guid == query.resourceGuid);
			if (from == null) Received(null, response);
			else from.Send(response);
		}

		Area Split(Area a, CanQuery join)
		{
			int dimension = a.VID.Length % NumDimensions;
			List<Area> halves = new List<Area> { a.Half(dimension, 0, me), a.Half(dimension, 1, me) };
			Area given = halves.Find(h => h.Holds(join.target));
			given.Owner = join.asker;
			foreach (Area h in halves) {
				h.Resources = a.Resources.FindAll(r => h.Holds(r.position));
				h.Neighbours = a.Neighbours.FindAll(n => n.Touches(h));
				h.Neighbours.Add(halves.Find(other => other != h).Copy());
			}
			Notify(a, halves);
			return given;
		}

		// Tells the owners of a's neighbours, then this node, that the areas stand in a's place.
		void Notify(Area a, List<Area> areas)
		{
			List<string> told = new List<string> { guid };
			foreach (Area n in a.Neighbours) {
				if (told.Contains(n.Owner.guid)) continue;
				told.Add(n.Owner.guid);
				To(n.Owner).Send(new AreaNotice { removed = a.VID, areas = areas });
			}
			Apply(a.VID, areas);
		}

		// Drops the removed area, takes the areas owned by this node and brings the neighbour lists up to date.
		void Apply(string removed, List<Area> areas)
		{
			int realty = areas[0].Origin.realty;
			List<Area> changed = new List<Area>(), taken = areas.FindAll(a => a.Owner.guid == guid);
			lock (sync) {
				List<Area> mine = MyAreas[realty].FindAll(a => a.VID != removed);
				foreach (Area m in mine) {
					List<Area> touching = areas.FindAll(a => a.VID != m.VID && a.Touches(m));
					if (touching.Count == 0 && !m.Neighbours.Exists(n => n.VID == removed)) continue;
					List<Area> neighbours = m.Neighbours.FindAll(n => n.VID != removed);
					neighbours.AddRange(touching.ConvertAll(a => a.Copy()));
					m.Neighbours = neighbours;
					changed.Add(m);
				}
				mine.AddRange(taken);
				MyAreas[realty] = mine;
			}
			foreach (Area a in changed) NeighboursChanged?.Invoke(a);
			foreach (Area a in taken) NewOwnerArea?.Invoke(a);
		}

		// Kept by the owner of the resource's point; from any other node sent towards it over the data port.
		public void AddResource(CanResource resource)
		{
			Area a;
			lock (sync) {
				a = Holder(resource.position);
				if (a != null) a.Resources = new List<CanResource>(a.Resources) { resource };
			}
			if (a != null) {
				NewResource?.Invoke(resource);
				return;
			}
			PeerElement next = Next(resource.position);
			if (next != null) SendData(next, new DataPackage { data = resource });
		}

		public void SearchResource(string guid, int realty)
		{
			Route(new CanQuery { asker = me, target = new Position(NumDimensions, guid, realty), resourceGuid = guid }, null);
		}

		// Each held area goes to the owner of a neighbour area that is not this node; one with none stays.
		public void ExitOverlay()
		{
			foreach (List<Area> areas in MyAreas)
				foreach (Area a in areas) {
					Area heir = a.Neighbours.Find(n => n.Owner.guid != guid);
					if (heir != null) Notify(a, new List<Area> { a.Moved(heir.Owner) });
				}
		}
	}
}
