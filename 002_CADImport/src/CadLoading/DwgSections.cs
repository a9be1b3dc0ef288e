/*
 * Reads DXF sections and the geometric entities inside them. DxfSectionReader learns its section
 * from the first code 2, turns HEADER variables into converter settings, and once the ENTITIES or
 * OBJECTS header is finished it drops its table object and routes each later child through
 * AddEntity, which files handled objects by handle and places ENTITIES children in the layout
 * their owner selects. The entity readers form inheritance chains in which each FinishGroup calls
 * its base first and then copies more slots, so a subclass can prefill or overwrite slots a base
 * reads. Readers with repeating points buffer one point, add it when the next one starts, and add
 * the last one in FinishGroup.
 */
using System;
using System.Collections;
using System.Drawing;
using CADImport;
using CADImport.FaceModule;


namespace CadLoading
{
	/// <summary>
	/// Заголовок
	/// </summary>
	internal class DxfSectionReader: EntityLoaderBase
	{
		/// <summary>
		/// Stays null until the ENTITIES or OBJECTS section header is finished; AddEntity uses it
		/// to choose between the base behaviour and converter routing.
		/// </summary>
		internal CADConverter Converter;
		private string sectionName = string.Empty;
		/// <summary>
		/// Order matters: FinishGroup casts a name's position in this list to ConvSection.
		/// </summary>
		static internal readonly string[] SectionNames = 
			{"TABLES", "BLOCKS", "ENTITIES", "LTYPE", "LAYER", "STYLE", "DIMSTYLE", "BLOCK_RECORD", "VPORT" };
		static internal readonly ArrayList SectionNameList =new ArrayList (SectionNames);
		public DxfSectionReader() : base ()
		{
			cached=true;
		}
		#region CHA2 implemented
		override public bool AddEntity(EntityLoaderBase child)
		{
			if (Converter==null) return base.AddEntity (child);
			//Часть объектов встречается в области после ENTITIES,
			//хранится отдельно и адресуется через хэндлы
			App.Registration.HandledObject V = child.section as App.Registration.HandledObject;
			// Objects carrying a handle go only into the converter's handle map and are not added
			// to any layout.
			if (V!=null)
			{
				Converter.entityByHandle .Add (V.Handle,V);
				return true;
			}
			if (sectionName=="ENTITIES")
			{
				// The child's owner value is converted to an integer and used as the layout index.
				CADLayout o = Converter.Layouts[System.Convert.ToInt32(child.owner)];
				// A layout with no paper-space block yet or no entities gets tileMode -1 on its
				// paper-space block before the entity is added.
				if (o.paperSpaceBlock == null || o.Count == 0) o.PaperSpaceBlock.tileMode = -1;
				return o.AddEntity (child.section);
			}
			return base.AddEntity(child);
		}
		#endregion CHA2 implemented
		#region CHA2 implemented
		override internal void FinishGroup(GroupCode T)
		{
			// The last HEADER variable has no following code 9 to trigger it, so it is stored
			// here; other sections finish normally.
			if (sectionName=="HEADER") ReadHeaderVariable(T); 
			else base.FinishGroup (T);
			strings[8] = string.Empty;
			cached = true;
			CADTable tab=(CADTable) section;
			tab.Name = sectionName;
			var index = (ConvSection) SectionNameList.IndexOf (tab.Name);
			T.IsObjects=sectionName=="OBJECTS";
			// For ENTITIES and OBJECTS the reader keeps the converter and clears section, so
			// children read afterwards are routed by AddEntity instead of being collected in a
			// table.
			if (index==ConvSection.Entities || T.IsObjects)
			{
				Converter=T.Converter;
				section=null;
				return;
			}
			//находим блоки, имеющие типы линий, отличные от обрабатываемого на секции TABLE
			if (index==ConvSection.Blocks)
			{
				// When BLOCKS is reached, each line type already in the LTypes table has its
				// element text styles looked up from their handles and is then passed to the
				// converter's Loads.
				CADTable lays=(CADTable) T.Converter.GetSection (ConvSection.LTypes);
				if (lays!=null)
					for(int k=lays.Count-1; k>=0; k--)
					{
						var lt=lays.Entities[k] as CADLineType;
						if (lt != null)	
						{
							for(int i=lt.Lines.Elements.Count-1; i>=0; i--)	
							{
								LTypeElementStruct lEl = lt.Lines.Elements[i];
								lEl.Style = T.TextStyleByHandle(lEl.StyleHandle);						
							}
							T.Converter.Loads(lt);
						}
					}
			}
			//удерживаем бинарный размер файла
			if (sectionName=="HEADER" && T.NeedTrim) 
			{
				T.Reader.BaseStream .Seek(0,System.IO.SeekOrigin.End);
				T.Reader.DiscardBufferedData();
			}
			// Positions above 7, which in the list is only VPORT, are not stored as converter
			// sections.
			if ((int) index>7) return;
			T.Converter .SetSection(index,tab);
		}
		#endregion CHA2 implemented
		#region CHA2 implemented
		override internal void ReadGroup(GroupCode T)
		{
			// A code 9 starts the next header variable, so the previous one, whose name and values
			// are still in the slots, is stored before base.ReadGroup overwrites them.
			if (T.Code==9 && sectionName=="HEADER") ReadHeaderVariable (T);
			base.ReadGroup (T);
			// The section name is taken from the first code 2 only and kept upper-case.
			if (T.Code==2 && sectionName=="") sectionName=strings[2].ToUpper();
		}
		#endregion CHA2 implemented


		#region CHA2 implemented
		void ReadHeaderVariable(GroupCode T)
		{
			// The variable name's position in HeaderVarNames selects the setting; an unknown name
			// gives -1 and matches no case.
			switch(T.HeaderVarNames.IndexOf(strings[9]))
			{
				case 0:		//$HANDSEED;
					// The handle seed is parsed as hexadecimal into the converter's highest
					// handle.
					T.Converter .MaxHandle=CADConst.ParseHex(strings[5]);
					break;
				case 1:
					T.Converter.headerVars.DimVars.Alt = ints[10] != 0;
					break;
				case 2:
					T.Converter.headerVars.DimVars.AltF=doubles[0];
					break;
				case 3:
					T.Converter.headerVars.DimVars.APost = strings[1];
					break;
				case 4:
					T.Converter.headerVars.DimVars.ClrD =CADConverter.IntToColor(ints[10]);
					break;
				case 5:		//$DIMCLRE
					T.Converter.headerVars.DimVars.ClrE = CADConverter.IntToColor(ints[10]);
					break;
				case 6:		//$DIMCLRT
					 T.Converter.headerVars.DimVars.ClrT =CADConverter.IntToColor(ints[10]);
					break;
				case 7:
					T.Converter.headerVars.DimVars.Exe=doubles[0];
					break;
				case 8:
					T.Converter.headerVars.DimVars.Exo=doubles[0];
					break;
				case 9:		//$DIMGAP
					T.Converter.headerVars.DimVars.Gap=doubles[0];
					break;
				case 10:		//$DIMLFAC
					T.Converter.headerVars.DimVars.LFac=doubles[0];
					break;
				case 11:
					T.Converter.headerVars.DimVars.Post = strings[1];
					break;
				case 12:
					T.Converter.headerVars.Measurement = ints[10]!=0;
					break;
				case 13:	//$UCSORG
					T.Converter.headerVars.UCSORG = new DPoint (points[0]);
					break;
				case 14:	//$UCSXDIR
					T.Converter.headerVars.UCSXDir = new DPoint (points[0]);
					break;
				case 15:	//$UCSYDIR
					T.Converter.headerVars.UCSYDir = new DPoint (points[0]);
					break;
				case 16:	//$DWGCODEPAGE
					// An empty code-page string leaves the current code page unchanged.
					if (strings[3] != string.Empty) T.Converter.headerVars.CodePage = T.Converter.GetDWGCodePage(strings[3]);
					break;
				case 17:	//$PDMODE
					T.Converter.headerVars.PointDisplayMode = ints[10];
					break;
				case 18:	//$TILEMODE
					T.Converter.headerVars.TileMode = ints[10]; //Values - 0, 1
					// XOR with 1 flips the mode: TileMode 1 gives layout index 0 and TileMode 0
					// gives 1.
					T.Converter.DefaultLayoutIndex = T.Converter.headerVars.TileMode ^ 1;
					break;
				case 19:
					// A zero or negative scale is replaced by 1.
					T.Converter.headerVars.LScale = doubles[0] > 0 ? doubles[0] : 1;
					break;
				case 20:	//DIMASZ
					T.Converter.headerVars.DimVars.Asz=doubles[0];
					break;
				case 21:	//DIMSCALE
					T.Converter.headerVars.DimVars.Scale=doubles[0];
					break;
				case 22:	//DIMSTYLE
					T.Converter.headerVars.DimStyle = strings[2];
					break;
				case 23:	//PDSIZE
					T.Converter.headerVars.PointDisplaySize=doubles[0];
					break;
				case 24:	//ACADVER
					T.Converter.headerVars.Version=T.Converter.GetDWGVersion(strings[1]);
					break;
				case 25:	//CECOLOR
					T.Converter.headerVars.color = CADConverter.IntToColor(ints[2]);
					break;
				case 26:
					T.Converter.headerVars.layer = strings[8];
					break;
				case 27:	//CELTYPE
					T.Converter.headerVars.ELType = strings[6];
					break;
				case 28:	//CELTYSCALE
					T.Converter.headerVars.ELTScale = doubles[0];
					break;
				case 29:	//CELWEIGHT
					// Non-positive line weights are stored unchanged; positive ones are scaled by
					// 0.01, so 25 becomes 0.25.
					if (lineWeight<=0) T.Converter.headerVars.ELWeight=lineWeight;
					else T.Converter.headerVars.ELWeight= 0.01 * lineWeight;
					break;
				case 30:	//DIMDEC
					T.Converter.headerVars.DimVars.Dec=ints[10];
					break;
				case 31:
					T.Converter.headerVars.DimVars.Tad=ints[10];
					break;
				case 32:	//DIMTIH
					T.Converter.headerVars.DimVars.Tih=ints[10]!=0;
					break;
				case 33:	//DIMTIX
					T.Converter.headerVars.DimVars.Tix=ints[10];
					break;
				case 34:	//DIMTOH
					T.Converter.headerVars.DimVars.Toh=ints[10]!=0;
					break;
				case 35:	//DIMBLK
					// DIMBLK passes 0 as the fallback argument, while DIMBLK1, DIMBLK2 and
					// DIMLDRBK below pass 255.
					T.Converter.headerVars.DimVars.Blk=T.Converter.GetArrowTypeByName(strings[1], 0);
					break;
				case 36:	//DIMBLK1
					T.Converter.headerVars.DimVars.Blk1=T.Converter.GetArrowTypeByName(strings[1], 255);
					break;
				case 37:	//DIMBLK2
					T.Converter.headerVars.DimVars.Blk2=T.Converter.GetArrowTypeByName(strings[1], 255);
					break;
				case 38:	//DIMLDRBK
					T.Converter.headerVars.DimVars.LrBlk=T.Converter.GetArrowTypeByName(strings[1], 255);
					break;
				case 39:	//DIMTXT
					T.Converter.headerVars.DimVars.Txt=doubles[0];
					break;
				case 40:	//TEXTSIZE
					T.Converter.headerVars.TextSize=doubles[0];
					break;
				case 41:	//FILLETRAD
					T.Converter.headerVars.FilledRadius =doubles[0];
					break;
				case 42:	//INSUNITS
					T.Converter.headerVars.InsUnits =(InsUnitsStruct) ints[10];
					break;
				case 43:	//DIMTXSTY
					T.Converter.headerVars.DimTextStyle=strings[7];
					break;
				case 44:	//TEXTSTYLE
					T.Converter.headerVars.TextStyle =strings[7];
					break;
				case 45:	//ATTMODE
					T.Converter.headerVars.AttributeMode = (HeadVarStruct.sgAttributeMode) ints[10];
					break;
				case 46:	//PSLTSCALE
					T.Converter.headerVars.PSLTScale=ints[10];
					break;
				case 47:	//$TITLE
					T.Converter.dwgProps.Title=strings[1];
					break;
				case 48:	//$SUBJECT
					T.Converter.dwgProps.Subject =strings[1];
					break;
				case 49:	//$AUTHOR
					T.Converter.dwgProps.Author=strings[1];
					break;
				case 50:	//$KEYWORDS
					T.Converter.dwgProps.Keywords =strings[1];
					break;
				case 51:	//$COMMENTS
					T.Converter.dwgProps.SetComments(strings[1]);
					break;
				case 52:	//$HYPERLINKBASE
					T.Converter.dwgProps.HyperlinkBase=strings[1];
					break;
				case 53:	//$LASTSAVEDBY
					T.Converter.dwgProps.SavedBy =strings[1];
					break;
				case 54:	//group.CustomPropertyTag
					T.Converter.dwgProps.CustomName =strings[1];
					break;
				case 55:	//group.CustomPropertyValue
					// The value is paired with the name stored by the previous case and the name
					// is then cleared, so each tag serves one value.
					T.Converter.dwgProps.Other .Add (T.Converter.dwgProps.CustomName,strings[1]);
					T.Converter.dwgProps.CustomName="";
					break;
				case 56:	//$LUPREC
					T.Converter.headerVars.LUPrec=ints[10];
					break;
				case 57:	//$XCLIPFRAME
                    T.Converter.headerVars.XClipFrame=intValue!=0;
					break;
			}
		}
		#endregion CHA2 implemented
	}

	/// <summary>
	/// Vertex 
	/// </summary>
	internal class VertexReader: EntityLoaderBase
	{
		#region Methods
		#region CHA2 implemented
		/// <summary>
		/// Besides position, widths, bulge and flags, a vertex takes four polyface vertex indices
		/// from ints[11] through ints[14].
		/// </summary>
		override internal void FinishGroup(GroupCode T)
		{
			base.FinishGroup(T);
			CADVertex V=(CADVertex) section;
			V.Point = new DPoint (points[0]);
            V.StartWidth = (float)doubles[0];
            V.EndWidth = (float)doubles[1];
			V.Bulge=doubles[2];
			V.Flags= (byte) ints[10];
			V.PolyFaceVertexIndex1=ints[11];
			V.PolyFaceVertexIndex2=ints[12];
			V.PolyFaceVertexIndex3=ints[13];
			V.PolyFaceVertexIndex4=ints[14];
		}
		#endregion CHA2 implemented
		#endregion Methods
	}
	/// <summary>
	/// Parent class for line, ray and xline
	/// </summary>
	internal class LineReader: PointReader
	{
        #region CHA2 implemented
        /// <summary>
        /// Adds the second endpoint from points[1]; a section that is not a CADLine keeps only what
        /// PointReader set.
        /// </summary>
        override internal void FinishGroup(GroupCode T)
		{
			base.FinishGroup(T);
			CADLine tO =section as CADLine; 
			if (tO!=null)
			{
				tO.Point1 = new DPoint (points[1]);
			}
		}
        #endregion CHA2 implemented
    }
	/// <summary>
	/// Ray
	/// </summary>
	internal class RayReader: LineReader
	{
        #region CHA2 implemented
        override internal void FinishGroup(GroupCode T)
		{
			base.FinishGroup(T);
			CADRay tO=section as CADRay; 
			if (tO!=null)
			{
				// LineReader has already set Point1 to points[1], which for a ray is the
				// direction, so Point1 is put back to the start point after the direction is
				// stored.
				tO.StartPoint = points[0];
				tO.Direction = points[1];
				tO.Point1 = points[0];
			}
		}
		#endregion CHA2 implemented
    }
	/// <summary>
	/// XLine
	/// </summary>
	internal class XLineReader: RayReader
	{
        #region CHA2 implemented
        override internal void FinishGroup(GroupCode T)
		{
			base.FinishGroup(T);
		}
		#endregion CHA2 implemented
    }
	/// <summary>
	/// Parent class for trace and   	solid3d
	/// </summary>
	internal class SolidReader: LineReader
	{
        #region CHA2 implemented
        /// <summary>
        /// The first two corners come from the point and line readers; the third and fourth come
        /// from points[2] and points[3].
        /// </summary>
        override internal void FinishGroup(GroupCode T)
		{
			base.FinishGroup(T);
			((CADSolid) section).Point2 =  new DPoint (points[2]);
			((CADSolid) section).Point3 =  new DPoint (points[3]);
		}
		#endregion CHA2 implemented
    }
	/// <summary>
	/// Trace
	/// </summary>
	internal class TraceReader: SolidReader
	{
	}
	/// <summary>
	/// Solid3d
	/// </summary>
	internal class Face3dReader: SolidReader
	{
        #region CHA2 implemented
        override internal void FinishGroup(GroupCode T)
		{
			base.FinishGroup(T);
			((CAD3dFace) section).Flags = ints[10];
		}
		#endregion CHA2 implemented
    }
	/// <summary>
	/// Сортирующая таблица
	/// </summary>
	internal class SortEntsTableReader: EntityLoaderBase
	{
		#region CHA2 implemented
		/// <summary>
		/// Left empty, so base.FinishGroup is never run for this table; all its data is stored as
		/// groups arrive in ReadGroup.
		/// </summary>
		override internal void FinishGroup(GroupCode T)
		{
			//можно пустой
		}
		#endregion CHA2 implemented

		#region CHA2 implemented
		override internal void ReadGroup(GroupCode T)
		{
			CADSortEntsTable tbl=(CADSortEntsTable) section;
			switch (T.Code)
			{
				// A code 5 before any 331 entry is the table's own handle; after the first 331,
				// every code 5 is appended to HandlesNew.
				case 5: 
					ulong ul=T.ULongValue;
					if (tbl.HandlesOld.Count==0) tbl.Handle=ul;
					else tbl.HandlesNew.Add(ul);
					break;
				case 330:
					tbl.ownerHandle=T.ULongValue; 
					break;
				case 331: //Object handle
					tbl.HandlesOld.Add(T.ULongValue);
					break;
				default:  	base.ReadGroup(T); break;
			}
		}
		#endregion CHA2 implemented

    }

	/// <summary>
	/// 3-dimensional polyline; TRUE 3d
	/// </summary>
	internal class PolylineBaseReader: EntityLoaderBase
	{
		#region CHA2 implemented
		override internal void FinishGroup(GroupCode T)
		{
			base.FinishGroup(T);
			CADPolylineBase tO = section as CADPolylineBase;
			if (tO != null)
			{
				tO.Extrusion = extrusion;
				tO.ZThick = thickness;
				tO.LineTypeScale = tO.LineTypeScale;
				tO.Flags = ints[10];
				// Bit 0 of the flags in ints[10] decides whether the polyline is closed.
				tO.Closed = (tO.Flags & 1) != 0;
				tO.kindSet = true;
			}
		}
		#endregion CHA2 implemented
    }

	/// <summary>
	/// 2D Old Polyline
	/// </summary>

	internal class PolyLineReader: PolylineBaseReader
	{
		#region CHA2 implemented
		override internal void FinishGroup(GroupCode T)
		{
			cached = true;
			base.FinishGroup(T);
			CADPolyLine tO = section as CADPolyLine;
			if (tO != null)
			{
				tO.defaultStartWidth =  (float) doubles[0];
				tO.defaultEndWidth =  (float) doubles[1];
				tO.GlobalWidth =  (float) doubles[3];
				// Nonzero values in ints[13] and ints[14] replace ints[11] and ints[12] before
				// those become the mesh M and N counts.
				if (ints[13]!=0) ints[11]=ints[13];
				if (ints[14]!=0) ints[12]=ints[14];
				tO.meshMCount =  ints[11];
				tO.meshNCount = ints[12];
				// The polyline's elevation is the Z of points[0], which is also copied into an
				// otherwise empty point.
				tO.emptyPoint = CADImport.DPoint.Empty;  
				tO.emptyPoint.Z =  points[0].Z;
				tO.elevation =  points[0].Z;
			}

		}
		#endregion CHA2 implemented
    }
	/// <summary>
	/// Parent for circle and arc
	/// </summary>
	internal class CircleReader: PolylineBaseReader
	{
		#region Operators
		public CircleReader() 
		{
			// The end angle defaults to 360, so an arc without an end code runs to 360 degrees.
			doubles[11]=360;
		}
		#endregion Operators

		#region CHA2 implemented
		override internal void FinishGroup(GroupCode T)
		{
			base.FinishGroup(T);
			((CADImport.CADCircle) section).Point= new DPoint (points[0]);
			((CADImport.CADCircle) section).Radius =  doubles[0];
		}
        #endregion CHA2 implemented
    }

	/// <summary>
	/// Arc
	/// </summary>
	internal class ArcReader: CircleReader
	{
        #region CHA2 implemented
        override internal void FinishGroup(GroupCode T)
		{
			// Start and end come from doubles[10] and doubles[11], which EllipseReader fills from
			// its radian parameters before calling this.
			base.FinishGroup(T);
            ((CADArc)section).StartParam = doubles[10];
			((CADArc) section).EndParam= doubles[11];
		}
        #endregion CHA2 implemented
    }

	/// <summary>
	/// Ellipse
	/// </summary>
	internal class EllipseReader: ArcReader
	{
		#region Methods
		public EllipseReader() : base ()
		{
			// The end parameter defaults to 2π radians, a full turn, when the group gives none.
			doubles[2]=2*Math.PI;
		}

		#region CHA2 implemented
		internal override void FinishGroup(GroupCode T)
		{
			// Parameters are converted from radians to degrees into the slots ArcReader reads. A
			// full ellipse with 0 and 2π becomes 0 and 360 and is then swapped to 360 and 0;
			// because of the int cast, any end from 360 up to but not including 361 takes this
			// path.
			doubles[10] = CADConst.RadToDeg(doubles[1]);
			doubles[11] = CADConst.RadToDeg(doubles[2]);
            if (doubles[10] == 0 && (int) doubles[11] == 360) CADMath.SwapDouble(ref doubles[10],ref doubles[11]);
			base.FinishGroup(T);
			CADEllipse tO=(CADEllipse) section;
			tO.MajorAxis =  new DPoint  (points[1]);
			// doubles[0] is the axis ratio; CircleReader assigns the same slot to Radius during
			// the base step.
			tO.Ratio = doubles[0];
		}
		#endregion CHA2 implemented
		#endregion Methods
	}

	/// <summary>
	/// Polyline
	/// </summary>
	internal class LWPolylineReader: PolyLineReader
	{
        /// <summary>
        /// True once a code 10 has started a vertex that has not yet been added to the polyline.
        /// </summary>
        private bool hasVertex;
        #region Methods
        public void	AddVertex()
		{
            // The vertex takes its Z from the reader's elevation; the width and bulge slots are
            // cleared afterwards so a vertex without those codes gets 0 rather than the previous
            // vertex's values.
            this.points[0].Z = this.elevation;
			CADVertex  tO=new CADVertex();
            tO.Point = new DPoint(this.points[0].X, this.points[0].Y, this.points[0].Z);
            tO.StartWidth = (float) doubles[0];
            tO.EndWidth = (float)doubles[1];
			tO.Bulge=doubles[2];
            ((CADImport.CADLWPolyLine)section).AddEntity(tO);
			this.doubles[0] = this.doubles[1] = this.doubles[2] = 0;
		}
		#endregion Methods

        #region CHA2 implemented
        internal override void FinishGroup(GroupCode T)
		{
			CADLWPolyLine pline=section as CADLWPolyLine;
			// The last vertex has no following code 10, so it is added here before the polyline is
			// finished.
			if (hasVertex) AddVertex();
			base.FinishGroup(T);
			cached=false;
            // The base step set elevation from points[0].Z; here the polyline's elevation is reset
            // to 0.
            pline.elevation = 0.0;
		}
        #endregion CHA2 implemented

        #region CHA2 implemented

        override internal void ReadGroup(GroupCode T)
		{
			if (T.Code==10)
			{
				// A new code 10 first adds the pending vertex while the slots still hold its
				// values, and only then lets base.ReadGroup store the new X.
				if (hasVertex) AddVertex();
				this.hasVertex = true;
			}
			base.ReadGroup(T);
		}
		#endregion CHA2 implemented

	}
	/// <summary>
	/// Сплайн
	/// </summary>
	internal class SplineReader: PolylineBaseReader
	{
        protected bool HasControlPoint;
        protected bool HasFitPoint;
        protected double ControlTolerance;
        protected double KnotTolerance;
        protected double FitTolerance;

        /// <summary>
        /// Called on each code 10 before base.ReadGroup stores the new coordinates, so it adds the
        /// previous point: with two control points, the first call only sets the flag, the second
        /// adds point one, and FinishGroup adds point two.
        /// </summary>
        internal void AddControlPoint()
        {
            if (this.HasControlPoint)
                ((CADImport.CADSpline)this.section).Controls.Add(new CADImport.DPoint(this.points[0]));
            this.HasControlPoint = true;
        }
        /// <summary>
        /// Same scheme for fit points, which code 11 buffers in points[1].
        /// </summary>
        internal void AddFitPoint()
        {
            if (this.HasFitPoint)
                ((CADImport.CADSpline)this.section).Fit.Add(new CADImport.DPoint(this.points[1]));
            this.HasFitPoint = true;
        }
        internal void AddKnot(double knot)
        {
            ((CADImport.CADSpline)this.section).Knots.Add(knot);
        }
        internal void AddWeight(float weight)
        {
            ((CADImport.CADSpline)this.section).Weights.Add(weight);
        }
        /// <summary>
        /// Convert.ToByte throws an OverflowException when ints[11] lies outside 0 to 255.
        /// </summary>
        internal virtual void SetDegree()
        {
            ((CADImport.CADSpline)this.section).Degree = System.Convert.ToByte(this.ints[11]);
        }

        #region CHA2 implemented
        internal override void FinishGroup(GroupCode T)
		{
            // Adds the last control and fit points, which no later code 10 or 11 would add.
            if (this.HasControlPoint)	AddControlPoint ();
            if (this.HasFitPoint) AddFitPoint();
			base.FinishGroup(T);
			CADImport.CADSpline tO = section as CADImport.CADSpline;
            tO.BeginningTangent = new CADImport.DPoint(this.points[2]);
            tO.EndingTangent = new CADImport.DPoint(this.points[3]);
            tO.controlPointTolerance = this.ControlTolerance;
            tO.knotTolerance = this.KnotTolerance;
            tO.fitTolerance = this.FitTolerance;
			SetDegree();
		}
        #endregion CHA2 implemented

        #region CHA2 implemented
        override internal void ReadGroup(GroupCode T)
		{
			// Knots and weights are appended in file order; each tolerance keeps the last value
			// read.
			switch (T.Code)
			{
				case 10: 	//Control point
                    AddControlPoint();break;
				case 11:	//FIT point 
                    AddFitPoint();break;
				case 40:	//knot
					AddKnot (T.DoubleValue);break;
				case 41:	//weight
					AddWeight(T.FloatValue);break;
				case 42:	//knot tolerance
                    this.KnotTolerance = T.DoubleValue; break;
				case 43:	//control_point
                    this.ControlTolerance = T.DoubleValue; break;
				case 44:	//fit
                    this.FitTolerance = T.DoubleValue; break;
			}
			// Every code, including 10 and 11, still reaches base.ReadGroup so that coordinates
			// land in the point slots.
			base.ReadGroup(T);
		}
		#endregion CHA2 implemented

    }
}
