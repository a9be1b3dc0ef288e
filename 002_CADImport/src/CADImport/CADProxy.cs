/*
 * Holds entity types that carry prepared content instead of their own geometry. CADProxy owns a
 * list of child entities. Loading it loads each child and unions the boxes of the visible ones,
 * and traversal visits the children until the converter sets sortedFlag. CADMesh adds lists of
 * vertices, indices and texture coordinates, and falls back to a box over its vertices when it has
 * no children. CADOLE2Frame gathers embedded object bytes from hex text, opens them through
 * C.Ole32 on Loaded and draws the result into a metafile. CADAcadTable resets aqf and aqg before
 * the insert load.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using DN = CADImport.FaceModule;

namespace CADImport
{
	///<summary>Class For Proxy Objects</summary>
	[Serializable]
	public class CADProxy : CADPenLine
	{
		internal DRect          boxRect;
		CADEntityCollection     entitiesRes;
		ArrayList  subEntitiesProps;
		internal int subEntityIndex;
		///<summary>Dispose</summary>
		public override void Dispose()
		{
			CADConst.DisposeObject(entitiesRes);
			entitiesRes = null;
			if (subEntitiesProps != null)
			{
				subEntitiesProps.Clear();
			}
			subEntitiesProps = null;
			base.Dispose();
		}

		///<summary>Collection of proxy's entities</summary>
		public override CADEntityCollection Entities { get {return entitiesRes;} }
		///<summary>Get/set property's list (later will be deleted)</summary>
		public ArrayList SubEntitiesProps { get {return subEntitiesProps;} }

		///<summary>Add Entity to this entity</summary>
		public override bool AddEntity(CADEntity E)
		{
			// Returns true whenever the append takes place, because the collection then has at
			// least one entity.
			entitiesRes.Add(E);
			return Entities.Count > 0;
		}

		///<summary>Constructor</summary>
		public CADProxy()
		{
			entitiesRes = new CADEntityCollection();
			this.subEntitiesProps = new ArrayList();
		}

		///<summary>Get Entity's box</summary>
		public override DRect Box
		{
			get {return boxRect;}
			set {boxRect = value;}
		}

		///<summary>Count of proxy's entities</summary>
		public override int Count { get {return entitiesRes.Count;} }

		///<summary>ENTITY TYPE: Proxy Entity</summary>
		public override EntityType EntType {get {return     EntityType.Proxy;}}

		///<summary>Assign/Explode transformed entity </summary>
		internal override void Traverse(CADConverter aConverter, CADEntityProc ForTransf, CADEntityProc ForContainer)
		{
			// Each child is traversed after the proxy itself. Once the converter's sortedFlag is
			// set, the remaining children are skipped.
			base.Traverse(aConverter, ForTransf, ForContainer);
			int count = Count;
			for (int i = 0; i < count; i++)
			{
				if (aConverter.sortedFlag)        {break;}
				Entities[i].Traverse(aConverter,ForTransf,ForContainer);
			}
		}

		///<summary>Loaded</summary>
		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded(AConverter);
			if (Layer == null)
			{
				// An entity without a layer falls back to the converter's layer named 0.
				Layer = AConverter.LayerByName("0");
			}
			// The box is rebuilt from DRect.BadRect. Each child is loaded first so its Box is
			// current, and only visible children widen the box. With no visible children the box
			// stays BadRect.
			boxRect = DRect.BadRect;
			int count = Count;
			for (int i = 0; i < count; i++)
			{
				AConverter.Loads(Entities[i]);
				if (this.entitiesRes[i].Visibility)
					boxRect.Union(Entities[i].Box);
			}
		}
	}

	///<summary>Class For Mesh Objects (2010)</summary>
	[Serializable]
	public class CADMesh : CADProxy
	{
		List<DPoint>   vert;
		List<int>      ind;
		List<CAD2DPoint> txc;

		///<summary>Constructor</summary>
		public CADMesh()
		{
			vert = new List<DPoint>();
			ind = new List<int>();
			txc = new List<CAD2DPoint>();
		}

		///<summary>Dispose</summary>
		public override void Dispose()
		{
			 this.vert = null;
			 this.ind = null;
			 this.txc = null;
			 base.Dispose();
		}

		///<summary>Copy specified entity to current one</summary>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (source is CADMesh)
			{
				// The setters copy items into this mesh's own lists, so the source and the copy
				// share no list objects.
				this.Vertices = ((CADMesh) source).Vertices;
				this.VertexIndices = ((CADMesh) source).VertexIndices;
				this.TexCoords = ((CADMesh) source).TexCoords;
			}
		}


		///<summary>ENTITY TYPE: Mesh</summary>
		public override EntityType EntType 
		{
			get { return EntityType.Mesh; }
		}

		/// <summary>
		/// Load Mesh Object
		/// </summary>
		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded(AConverter);
			// A mesh with children is bounded by them in CADProxy.Loaded. A mesh without children
			// is bounded by its vertices, starting from the BadRect the base left.
			if (Count == 0)
			{
				for (int i = 0; i < this.vert.Count; i++)
					this.boxRect.Expand(vert[i]);
			}
		}

		/// <summary>Vertices List</summary>
		public List<DPoint> Vertices	
		{	get { return this.vert; }
			set
			{ 
				// The contents are replaced but the list object is kept, so a reference taken from
				// the getter still sees this mesh's data.
				this.vert.Clear();
				this.vert.AddRange(value);
			}
		}

		/// <summary>Vertices Indices List</summary>
		public List<int> VertexIndices	
		{	get { return this.ind; }
			set
			{ 
				this.ind.Clear();
				this.ind.AddRange(value);
			}
		}

		/// <summary>Texture Entity</summary>
		public List<CAD2DPoint> TexCoords	
		{	get { return this.txc; }
			set
			{ 
				this.txc.Clear();
				this.txc.AddRange(value);
			}
		}
	}

	///OLE 2.0 Frame
	[Serializable]
	public class CADOLE2Frame : CADCustomVertex
	{
		/// <summary>
		/// Loaded copies rawBytes to unmanaged memory. storedBytes takes a leading chunk when
		/// AppendHexData treats it as a header.
		/// </summary>
		internal List<byte> rawBytes;
		internal List<byte> storedBytes;
		/// <summary>
		/// Fields marked NonSerialized come back null after deserialization and are recreated only
		/// by Loaded.
		/// </summary>
		[NonSerialized]internal CADImport.Extensions.WinApiModule.OleApi.IOleObject oleObject;
		[NonSerialized]private CADImport.Extensions.WinApiModule.OleApi.ILockBytes lockBytes;
		[NonSerialized]private CADImport.Extensions.WinApiModule.OleApi.IStorage strg;
		private DPoint point1;
		internal byte displayMode;
		internal byte extraFlags;
		byte Oleasp;
		internal Metafile metafile;
		internal string dataText;
		///<summary>Dispose</summary>
		public override void Dispose()
		{
			if (rawBytes != null) {rawBytes.Clear();}
			if (storedBytes != null) {storedBytes.Clear();}
			rawBytes = null;
			storedBytes = null;
			ReleaseComObjects();
			if (metafile != null) {metafile.Dispose();}
			base.Dispose();
		}
		///<summary>Bottom-Left</summary>
		public DPoint Point1
		{
			get
			{
				// Point1 is clamped so that its X is no less and its Y no greater than ajw's.
				// Point is clamped the other way. With ajw (5,1) and point1 (2,4), Point1 is (5,1)
				// and Point is (2,4).
				DPoint pt2 = point1;
				if (pt2.X<ajw.X) {pt2.X = ajw.X;}
				if (pt2.Y>ajw.Y) {pt2.Y = ajw.Y;}
				return pt2;
			}
			set {point1=value;}
		}
		///<summary>Top-Left</summary>
		public override DPoint Point
		{
			get
			{
				DPoint pt2 = ajw;
				if (pt2.X>point1.X) {pt2.X = point1.X;}
				if (pt2.Y<point1.Y) {pt2.Y = point1.Y;}
				return pt2;
			}
			set {ajw = value;}
		}
		///<summary>OLE object's aspect</summary>
		public byte Aspect
		{
			get{return Oleasp;}
			set{Oleasp=value;}
		}
		///<summary>Copy specified entity to current one</summary>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (source is CADOLE2Frame)
			{
				CADOLE2Frame lw = source as CADOLE2Frame;
				// The metafile is cloned and the byte lists are appended to this frame's lists.
				// COM references are released, so the copy holds none until its own Loaded runs.
				this.metafile = lw.metafile == null ? null : (Metafile)lw.metafile.Clone();
				this.Oleasp = lw.Oleasp;
				if (lw.storedBytes != null) {storedBytes.AddRange(lw.storedBytes);}
				if (lw.rawBytes != null) {rawBytes.AddRange(lw.rawBytes);}
				ReleaseComObjects();
				extraFlags = lw.extraFlags;
				displayMode = lw.displayMode;
				point1 = lw.point1;
			}
		}

		internal int headerLength = 32;
		///<summary>Constructor</summary>
		public CADOLE2Frame()
		{
			displayMode = 2;
			storedBytes = new List<byte>();
			rawBytes = new List<byte>();
		}
		///<summary>Get Entity's box</summary>
		public override DRect Box {get
		{
			// The box covers both clamped corners, Point and Point1.
			DRect Box = DRect.BadRect;
			Box.Expand(Point);
			Box.Expand(Point1);
			return Box;} }
		internal void AppendHexData(string s)
		{
			// Each pair of hex characters becomes one byte. A first chunk that does not start with
			// D0CF is read as a header. If it has 124 or more bytes, the low byte of the 32-bit
			// value at offset 120 becomes Aspect. The chunk then moves to storedBytes, so only
			// later chunks stay in rawBytes.
			bool first = rawBytes.Count == 0 && s.Substring(0,4) != "D0CF";
			for (int i = 0; i < s.Length; i+=2)
			{
				rawBytes.Add(byte.Parse(s.Substring(i, 2), NumberStyles.AllowHexSpecifier));
			}
			if (first)
			{
				if (rawBytes.Count >= 124)
				{
					Oleasp = (byte) (BitConverter.ToInt32(rawBytes.ToArray(), 120));
				}
				storedBytes.AddRange(rawBytes);
				rawBytes.Clear();
			}
		}

		///<summary>ENTITY TYPE: OLE 2.0 Frame</summary>
		public override EntityType EntType {get {return EntityType.Ole2Frame;}}
		///<summary>Loaded</summary>
		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded(AConverter);
			ReleaseComObjects();
			// Releases objects left from an earlier load, copies rawBytes byte by byte into memory
			// from AllocHGlobal, and then builds lockBytes, strg and oleObject in turn. Any failed
			// step returns without a metafile.
			Guid gd = new Guid(C.Ole32.IOleObject);
			CADImport.Extensions.WinApiModule.OleApi.IOleClientSite site = null;
			byte[] bz = rawBytes.ToArray();
			IntPtr ptr = Marshal.AllocHGlobal(bz.Length);
			try
			{
				for(int i=0;i<bz.Length;i++)
				{
					Marshal.WriteByte(ptr, i, bz[i]);
				}
				// If this first step fails, the memory is freed right away, since nothing else
				// refers to it yet.
				if (!C.Ole32.Succeeded(C.Ole32.CreateILockBytesOnHGlobal(ptr, true, out lockBytes)))
				{
					Marshal.FreeHGlobal(ptr);
					return;
				}
				if (!C.Ole32.Succeeded(C.Ole32.StgOpenStorageOnILockBytes(lockBytes, null, C.Ole32.STGM_READWRITE | C.Ole32.STGM_SHARE_EXCLUSIVE, IntPtr.Zero, 0, out strg)))
				{
					ReleaseComObjects();
					return;
				}
				if (!C.Ole32.Succeeded(C.Ole32.OleLoad(strg, ref gd, site, out oleObject )))
				{
					ReleaseComObjects();
					return;
				}
			}
			catch (System.Exception )
			{
				// An exception thrown before lockBytes exists frees the memory directly. Later
				// failures call ReleaseComObjects instead, as the other failure branches do.
				if (lockBytes == null) Marshal.FreeHGlobal(ptr); else ReleaseComObjects();
				return;
			}
			if (oleObject == null) {return;}
			// The longer side is drawn as 1000 units. For example, a frame 4 wide and 2 high gives
			// ratio 2 and a 1000 by 500 rectangle.
			double ratio = Math.Abs((Point1.X-Point.X)/(Point1.Y-Point.Y));
			Rectangle r2;
			if (ratio>1) 
				r2 = new Rectangle(0, 0, 1000, (int)(1000/ratio));
			else
				r2 = new Rectangle(0, 0, (int)(1000*ratio), 1000);
			// The metafile is created against the device context of CADConst.Graph, and that
			// context is released at once. Drawing then goes through a Graphics made from the
			// metafile.
			Graphics grForMeta = CADConst.Graph;
			IntPtr G = grForMeta.GetHdc();
			metafile = new Metafile(G, EmfType.EmfPlusDual);
			grForMeta.ReleaseHdc(G);
			Graphics gr = Graphics.FromImage(metafile);
			gr.FillRectangle(SystemBrushes.Window,new Rectangle(new Point(0,0),r2.Size));
			G = gr.GetHdc();
			RECT r3 = RECT.FromXYWH(0, 0, r2.Width, r2.Height);
			C.Ole32.OleDraw(oleObject,(UInt32) Aspect, G, ref r3);
			gr.ReleaseHdc();
			gr.Dispose();
		}
		private void Release(object ao1)
		{
			if (ao1 != null) 
				Marshal.ReleaseComObject(ao1);
		}
		/// <summary>
		/// Releases the object, then the storage, then the lock bytes, and sets each field to null.
		/// A second call does nothing more, because null fields are skipped.
		/// </summary>
		internal void ReleaseComObjects()
		{
			Release(oleObject);
			oleObject = null;
			Release(strg);
			strg = null;
			Release(lockBytes);
			lockBytes = null;
		}

	}
	///<summary>ACAD 2011 table entity</summary>
	[Serializable]
	public class CADAcadTable : CADInsert
	{
		///<summary>ENTITY TYPE: ACAD 2011 table entity</summary>
		public override EntityType EntType { get {return EntityType.ACADTable;} }
		///<summary>Loaded</summary>
		public override void Loaded(CADConverter AConverter)
		{
			// On every load, aqf is set to DPoint.One and aqg to zero, replacing the values that
			// were read, before the insert base load.
			aqf = DPoint.One;
			aqg = 0;
			base.Loaded(AConverter);
		}
	}
}
