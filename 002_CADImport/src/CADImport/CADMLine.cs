/*
 * Models a multiline. A style holds an ordered list of line elements, each with an offset, a color
 * and a linetype. The entity holds, for each vertex, a position, a direction, a miter and offset
 * parameters. On load CADMLine finds its style in the converter's MLine table. Then, for each
 * style element, it walks all vertices and turns their parameters into polyline points, offset
 * first along the miter and then along the direction. The polylines and an optional fill polygon
 * go into the entity's own block aqe before the CADInsert base load runs.
 */
using System;
using System.Drawing;
using App.Registration;

using DN = CADImport.FaceModule;

namespace CADImport
{
	///<summary>Multiline style element</summary>
	[Serializable]
	public class CADMLineEntry : CADEntity
	{
		double elOffset;
		Color elcl;
		CADEntity elLin;
		///<summary>Dispose</summary>
		public override void Dispose()
		{
			// Only the reference is dropped. The linetype is not disposed, because other entries
			// and the polylines built from this entry point to the same object.
			elLin = null;
			base.Dispose();
		}

		///<summary>Gets/Sets the offset from the path of the mline, in the direction of its miter</summary>
		public double Offset
		{
			get {return elOffset;}
			set {elOffset = value;}
		}

		///<summary>Gets or Sets element color</summary>
		public override Color Color
		{
			get {return elcl;}
			set {elcl = value;}
		}

		///<summary>Linetype</summary>
		public CADEntity LineType
		{
			get {return elLin;}
			set {elLin = value;}
		}
	}

	///<summary>Multiline style class</summary>
	[Serializable]
	public class CADMLineStyle : CADLineType
	{
		internal HandledObject styleData;
		/// <summary>Дескриптор стиля (код 5)</summary>
		internal int ahk;
		CADEntityCollection elCol;
		///<summary>Dispose</summary>
		public override void Dispose()
		{
			CADConst.DisposeObject(elCol);
			CADConst.DisposeObject(styleData);
			elCol = null;
			styleData = null;
			base.Dispose();
		}
		///<summary>Number of the lines</summary>
		public override int Count {get {return elCol.Count;}}

		///<summary>Constructor</summary>
		public CADMLineStyle() : base()
		{
			elCol = new CADEntityCollection();
			styleData = new HandledObject();
		}

		///<summary>Create new line element</summary>
		public void NewEntry(double offset, Color color, CADEntity linetype, byte vers)
		{
			CADMLineEntry el = new CADMLineEntry();
			el.Offset = offset;
			el.Color = color;
			el.LineType = linetype;
			elCol.Add(el);
		}

		///<summary>Add new mline entry to this entity</summary>
		public override bool AddEntity(CADEntity E)
		{
			// Only CADMLineEntry objects join the element list; anything else is refused with
			// false.
			if (E is CADMLineEntry)
			{
				elCol.Add(E);
				return true;
			}
			return false;
		}
		///<summary>Collection of elements</summary>
		public CADEntityCollection Entries {get {return elCol;} set {elCol = value;}}
		///<summary>Copy specified entity to current one</summary>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			// Entries are rebuilt as new CADMLineEntry objects, but the LineType entity is shared
			// rather than copied. The loop reads aia, which Loaded assigns, so the target style is
			// expected to have been loaded already.
			CADMLineStyle src = source as CADMLineStyle;
			if (src!=null)
			{
				Flags = src.Flags;
				Entries.Clear();
				for (int i = 0; i < src.Count; i++)
				{
					CADMLineEntry entry = src.Entries[i] as CADMLineEntry;
					if (entry!=null)
					{
						NewEntry(entry.Offset, entry.Color, entry.LineType, aia.headerVars.Version);
					}
				}
			}
		}

		///<summary>Reverse the order of elements</summary>
		public void Invert()
		{
			// Swaps element i with element Count-1-i across the first half. With five entries, 0↔4
			// and 1↔3 swap and 2 stays in place. A pair is left as it is when its front element is
			// not a CADMLineEntry.
			for (int i = 0; i < (elCol.Count >> 1); i++)
			{			CADMLineEntry o = elCol[i] as CADMLineEntry;
				if (o!=null)
				{
					elCol[i] = elCol[elCol.Count - i - 1];
					elCol[elCol.Count - i - 1] = o;
				}
			}
		}

		///<summary>Load Object</summary>
		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded(AConverter);
			aia = AConverter;
		}
	}

	///<summary>MLine entry</summary>
	[Serializable]
	public class MVertex : CADEntity
	{
		DPoint loc;
		DPoint hgu;
		DPoint mit;
		/// <summary>
		/// Holds one inner list per style element, in Entries order. CADMLine.Loaded uses item 0 as
		/// the offset along Miter and the later items as distances along Direction.
		/// </summary>
		CADCollection<CADCollection<double>> parameters;
		///<summary>Dispose</summary>
		public override void Dispose()
		{
			CADConst.DisposeObject(parameters);
			parameters = null;
			base.Dispose();
		}
		///<summary>Line parameters</summary>
		public CADCollection<CADCollection<double>> Params // line-type fields
		{
			get {return parameters;}
			set {parameters = value;}
		}
		///<summary>Count of lines</summary>
		public override int Count { get {  return parameters.Count; } }
		///<summary>Count of line params</summary>
		public int CountP ( int index ) {  return parameters[index].Count; }
		///<summary>Vertex point</summary>
		public DPoint Point
		{
			get {return loc;}
			set {loc = value;}
		}
		///<summary>Direction point</summary>
		public DPoint Direction
		{
			get {return hgu;}
			set {hgu = value;}
		}
		///<summary>Miter</summary>
		public DPoint Miter
		{
			get {return mit;}
			set {mit = value;}
		}
		///<summary>Complete</summary>
		public void Complete()
		{
			if (parameters == null)
			{
				parameters = new CADCollection<CADCollection<double>>();
			}
			else
			{
				if (parameters.Count == 0)
				{
				}
				else
				{
					CADCollection<double> @params = parameters[parameters.Count - 1];
				}
			}
		}
		///<summary>Copy specified entity to current one</summary>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			MVertex src = source as MVertex;
			if(src!=null)
			{
				loc = src.Point;
				hgu = src.Direction;
				mit = src.Miter;
				Complete();
				// Each source list is copied value by value into a fresh inner list, so the copies
				// share no lists. A source with null Params leaves an empty list.
				this.parameters.Clear();
				for (int i = 0; src.Params != null && i < src.Count; i++)
				{
					Complete();
					this.parameters.Add(new CADCollection<double>());
					for(int j = 0; j < src.CountP(i); j++)
					{
						parameters[parameters.Count - 1].Add(src.Params[i][j]);
					}
				}
			}
		}
	}


	///<summary>Multiline entity</summary>
	[Serializable]
	public class CADMLine : CADInsert
	{
		ushort fll;
		byte Ju;
		CADMLineStyle stl;
		double scl;
		CADCollection<MVertex> sla;
		internal ulong styleHandle;
		///<summary>Dispose</summary>
		public override void Dispose()
		{
			stl = null;
			CADConst.DisposeObject(aqe);
			CADConst.DisposeObject(sla);
			aqe = null;
			sla = null;
			base.Dispose();
		}
		///<summary>Constructor</summary>
		public CADMLine()
		{
			sla = new CADCollection<MVertex>();
			aqe = new CADBlock();
		}

		///<summary>Flags</summary>
		public ushort Flags
		{
			get {return fll;}
			set {fll=value;}
		}

		///<summary>Justify</summary>
		public byte Justify
		{
			get {return Ju;}
			set {Ju=value;}
		}

		///<summary>Style</summary>
		public CADMLineStyle Style
		{
			get {return stl; }
			set {stl=value; }
		}

		///<summary>Scale factor</summary>
		public double ScaleFactor
		{
			get {return scl; }
			set {scl=value; }
		}

		///<summary>Vertex collection</summary>
		public CADCollection<MVertex> Items
		{
			get {return sla; }
			set {sla=value; }
		}

		///<summary>ENTITY TYPE: Multiline entity</summary>
		public override EntityType EntType {get {return EntityType.MLine;}}

		/// <summary>
		/// Returns null when entry i is not a CADMLineEntry, and Loaded then skips that element.
		/// Otherwise it gives an empty polyline with the element's color and linetype and this
		/// multiline's layer, extrusion and weights. Bit 0x2 of Flags closes the polyline.
		/// </summary>
		private CADPolyLine GetLine(int i)
		{
			CADPolyLine o = null;
			CADMLineEntry el = stl.Entries[i] as CADMLineEntry;
			if (el != null)
			{
				o = new CADPolyLine();
				o.Color = el.Color;
				o.LineType = (CADLineType)el.LineType;
				o.Layer = Layer;
				o.Extrusion = Extrusion;
				o.LineTypeScale = LineTypeScale;
				o.LineWeight = LineWeight;
				o.Closed = (fll & 0x2) != 0;
			}
			return o;
		}

		private void AddLD(ref CADPolyLine ln)
		{
			// Each finished piece is passed to the converter's OnCreate and Loads and then
			// inserted at index 0, so later pieces end up before earlier ones.
			aia.OnCreate(ln);
			aia.Loads(ln);
			aqe.Entities.Insert(0, ln);
		}
		private DPoint OffsetPoint(DPoint loc, DPoint dir, double d)
		{
			// Moves loc by d times dir on each axis. For example, loc (1,1,0), dir (0,1,0) and d 2
			// give (1,3,0).
			return new DPoint(loc.X + d * dir.X, loc.Y + d * dir.Y, loc.Z + d * dir.Z);
		}
		/// <summary>
		/// Builds one outline around all elements from the largest and smallest item-0 offset at
		/// each vertex. Inserting at i and then i+1 keeps the max points in vertex order and the
		/// min points reversed. Three vertices give max0, max1, max2, min2, min1, min0.
		/// </summary>
		private void AddFillPolygon()
		{
			CADPolyPolygon aPol = new CADPolyPolygon();
			aPol.Color = stl.Color;
			CADCollection<CAD2DPoint> polPts = new CADCollection<CAD2DPoint>(sla.Count);
			MVertex v = new MVertex();
			for (int i = 0; i < sla.Count; i++)
			{
				v = sla[i];
				if (v!=null)
				{
					float max = float.MinValue;
					float min = float.MaxValue;
					float d = 0;
					for (int j = 0; j < v.Count; j++)
					{
						d = (float) v.Params[j][0];
						if (max < d) {max = d;}
						if (min > d) {min = d;}
					}
					CAD2DPoint pt = CAD2DPoint.Empty;
					pt.X = v.Point.X + max * v.Miter.X;
					pt.Y = v.Point.Y + max * v.Miter.Y;
					polPts.Insert(i, pt);
					pt = CAD2DPoint.Empty;
					pt.X = v.Point.X + min * v.Miter.X;
					pt.Y = v.Point.Y + min * v.Miter.Y;
					polPts.Insert(i + 1, pt);
				}
			}
			aPol.Boundaries.Add(polPts);
			aqe.aik.Insert(0, aPol);
		}
		internal override void LoadFrom(CADConverter aConverter) { Loaded(aConverter); }
		///<summary>Performs actions after object is loaded</summary>
		public override void Loaded(CADConverter AConverter)
		{
			// With no style assigned, the MLine table is searched by aqm if it is set, otherwise
			// by styleHandle. If no style is found, no geometry is built and the base load is
			// skipped.
			if (stl == null)
			{
				CADTable tb = AConverter.GetSection(DN.ConvSection.MLine) as CADTable;
				if (aqm == null)
					stl = tb.Entities[styleHandle] as CADMLineStyle;
				else
					stl = tb.aio[aqm] as CADMLineStyle;
				if (stl == null) { return; }
			}
			aqe.aik.Clear();
			CADPolyLine ln = null;
			aia = AConverter;
			for (int i = 0; i < stl.Count; i++)
			{
				ln = GetLine(i);
				if (ln != null)
				{
					for (int ji = 0; ji < sla.Count; ji++)
					{
						MVertex v = sla[ji];
						int jj = 0;
						if (v!=null)
						{
							// jj is the last parameter index for element i at this vertex. The
							// start point is the vertex moved along the miter by item 0.
							jj = v.CountP(i) - 1;
							DPoint strt = OffsetPoint(v.Point, v.Miter, v.Params[i][0]);
							for (int j = 1; j <= jj; j++)
							{
								CADVertex vert = new CADVertex();
								vert.Point =  OffsetPoint(strt, v.Direction, (float)v.Params[i][j]);
								ln.AddEntity(vert);
								if (j == jj) { break; }
								// After each even j other than the last, the current piece is
								// emitted and a new one started. With five items, points 1 and 2
								// end one piece, while 3 and 4 stay open and carry on into the
								// next vertex.
								if ((j & 1) == 0)
								{
									AddLD(ref ln);
									ln = GetLine(i);
								}
							}
						}
					}
					AddLD(ref ln);
				}
			}
			if ((stl.Flags & 0x1) != 0)
			{
				AddFillPolygon();
				AConverter.Loads(aqe.Entities[0]);
			}
			DPoint fy = Point;
			try
			{
				// The built points already sit at the vertex coordinates, so the base load runs
				// with an empty Point. The finally block restores Point even if the base load
				// throws.
				Point = DPoint.Empty;
				base.Loaded(AConverter);
			}
			finally
			{
				Point = fy;
			}
		}

		///<summary>Add Entity to this entity</summary>
		public override bool AddEntity(CADEntity E)
		{
			bool res = E is MVertex;
			if (E is MVertex) {sla.Add(E as MVertex);}
			return res;
		}

		///<summary>Copy specified entity to current one</summary>
		public override void AssignEntity(CADEntity source)
		{
			// Whatever the base copy does to Block, the finally block returns this multiline to
			// the block it had before.
			CADBlock B = Block;
			try
			{
				Block = null;
				base.AssignEntity(source);
			}
			finally
			{
				Block = B;
			}
			CADMLine EE = source as CADMLine;
			if (EE != null)
			{
				Point = EE.Point;
				Scale = EE.Scale;
				// Style is shared by reference, while the vertices below are deep-copied through
				// MVertex.AssignEntity.
				Style = EE.Style;
				Flags = EE.Flags;
				Justify = EE.Justify;
				sla.Clear();
				for (int i = 0; i < EE.Items.Count; i++)
				{
					MVertex vert = new MVertex();
					vert.AssignEntity(EE.Items[i]);
					AddEntity(vert);
				}
			}
		}
	}
}
