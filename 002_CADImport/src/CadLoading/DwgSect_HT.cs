/*
 * Turns parsed group values into block, insert and dimension objects. Each reader gathers codes
 * through ReadGroup into the shared strings, ints, doubles and points slots of EntityLoaderBase,
 * and FinishGroup copies those slots onto the section object after the base class has finished it.
 * InsertReader may swap its object for an array insert before that base step. DimensionReader
 * builds on InsertReader, moving its own angle slot into the one InsertReader reads and adding
 * overrides taken from extended data.
 */
using System;
using System.Drawing;
using CADImport;


namespace CadLoading
{
    internal class BlockReader : EntityLoaderBase
    {
        public BlockReader()
        {
            this.cached = true;
        }
        #region CHA2 implemented
        internal override void FinishGroup(GroupCode T)
        {
            base.FinishGroup(T);
            var tO = (CADBlock)section;
            tO.tileMode = -1;
            tO.XrefPath = strings[1].Trim();
            tO.Name = strings[2].Trim();
            tO.Offset = new DPoint(this.points[0]);
            tO.Flags = (byte)ints[10];
            // Bit 0 of the block flags marks an anonymous block; the result is left on the shared
            // GroupCode rather than on the block.
            T.AnonymousBlock = (tO.Flags & 1) != 0;
        }
        #region CHA2 implemented
        internal override void ReadGroup(GroupCode T)
        {

            // Code 330 is kept upper-cased as the paper-space key instead of going into the
            // generic slots.
            if (T.Code == 330)
                ((CADBlock)this.section).paperSpaceKey = T.Value.ToUpper();
            else base.ReadGroup(T);
        }
        #endregion CHA2 implemented
        #region CHA2 implemented
        internal override void AssignDocument(GroupCode T, CADEntity tO)
        {
            tO.UpdateProperties(T.Converter);
        }
        #endregion CHA2 implemented
        #endregion CHA2 implemented

    }

    /// <summary>
	/// CADInsert 
	/// </summary>
    internal class InsertReader : EntityLoaderBase
    {
        public InsertReader()
            : base()
        {
            // Scale factors default to 1, so a missing X, Y or Z scale code leaves that axis
            // unscaled rather than zero.
            this.doubles[1] = 1.0;
            this.doubles[2] = 1.0;
            this.doubles[3] = 1.0;
        }

        #region CHA2 implemented
        internal override void FinishGroup(GroupCode T)
        {
            CADMInsert mInsert = null;
            // A plain insert with more than one column (ints[10]) or row (ints[11]) is replaced by
            // an array insert cloned from it and announced to the converter before
            // base.FinishGroup, so the base step and the assignments below act on the new object;
            // for example 3 columns and 1 row gives a 3 x 1 array.
            if (section.EntType == EntityType.Insert && (ints[10] > 1 || ints[11] > 1))
            {
                mInsert = new CADMInsert();
                mInsert.Clone(section);
                section = mInsert;
                T.Converter.OnCreate(section);
            }
            base.FinishGroup(T);
            var tO = (CADInsert)section;
            tO.converter = T.Converter;
            tO.Point = new DPoint(this.points[0]);
            tO.Extrusion = extrusion;
            tO.Scale = new DPoint(doubles[1], doubles[2], doubles[3]);
            tO.Angle = (float)doubles[10];
            tO.Block = tO.FindBlock(T.Converter, strings[2]);
            //добавление числа рядов и колонок
            if (mInsert != null)
            {
                mInsert.NumCols = (ushort)ints[10];
                mInsert.NumRows = (ushort)ints[11];
                mInsert.ColSpacing = doubles[4];
                mInsert.RowSpacing = doubles[5];
            }
        }
        #endregion CHA2 implemented

        internal override void AssignDocument(GroupCode T, CADEntity tO)
        {
            tO.UpdateProperties(T.Converter);
        }
    }

	internal class DimensionReader: InsertReader
	{
		//общие для линый и радиусов
		private int	dimpos;
		private float	dimasz;
		private int	forceText;
		private float	dimtxt;
		private int 	precision;

		#region FOR XDATA!
		/// <summary>
		/// Reset to 0 only after an integer value is consumed; a real or handle value leaves the
		/// pending code in place.
		/// </summary>
		private int flagParam;              //признак типа параметра - значение из предыдущего кода
		private ulong t1006;
		private ulong t1007;
		private ulong t1008;

        /// <summary>
        /// Routes a 1005 handle by the parameter code read just before it: 340 feeds the text
        /// style, 343 the first arrow and 344 the second; any other code drops it.
        /// </summary>
        private void SetHandleParam(ulong tO)
        {
            switch (this.flagParam)
            {
                case 340: this.t1006 = tO; break;
                case 343: this.t1007 = tO; break;
                case 344: this.t1008 = tO; break;
            }
            
        }
 
		#endregion


		#region Variable for Dimensions
		//Переменные для разрезов
		double offset;
		double dimsdle;
		double scale_mea;
		#endregion


		#region CHA2 implemented
		internal override void FinishGroup(GroupCode T)
		{
            // InsertReader takes its angle from doubles[10], so the dimension's slot 14 is copied
            // there before the base step runs.
            doubles[10] = doubles[14];
			base.FinishGroup(T);
			CADDimension dim=(CADDimension) section;
			dim.Style=T.Converter.DimensionStyleByName(strings[3].Trim());
			// Whatever scale the insert step read is replaced by unit scale.
			dim.Scale=DPoint.One;
			dim.dimAngle=scale_mea;
			dim.LeaderLength =dimsdle;
			dim.DefPoint=new DPoint (points[0]);
			dim.MiddlePoint=new DPoint (points[1]);
			dim.Point=new DPoint (points[2]);
			dim.LinDefPoint1=new DPoint (points[3]);
			dim.LinDefPoint2=new DPoint (points[4]);
			dim.RadDefPoint=new DPoint (points[5]);
			dim.ArcDefPoint=new DPoint (points[6]);
			dim.ArcDefPoint2=new DPoint (points[7]);
			dim.Flags=(byte) ints[10];
			dim.TextOverride =strings[1];
            dim.TextRotation = doubles[13];
            // Each extended-data override applies only when it differs from its sentinel, -1 for
            // dimpos and precision and 0 for the rest, so absent records leave those properties as
            // they are.
            if (dimpos >= 0) dim.TextPosVert = (DimTextPosVert)(byte)dimpos;
            if (forceText > 0) dim.ForceText = forceText;
            if (dimasz > 0) dim.ArrowSize = dimasz;
            if (dimtxt > 0) dim.TextHeight = dimtxt;
            if (precision >= 0) dim.Precision = precision;
            if (offset > 0) dim.MeasurementsScale = offset;
            if (t1006 > 0) dim.TextStyle = T.TextStyleByHandle(t1006);
            if (t1007 > 0) dim.ArrowType1 = (byte)T.GetArrowTypeByHandle(t1007);
            if (t1008 > 0) dim.ArrowType2 = (byte)T.GetArrowTypeByHandle(t1008);
		}
		#endregion CHA2 implemented

		#region CHA2 implemented
		protected override void AddRecord (Xdata data)
		{
			// Extended data arrives in pairs: a 1070 record naming a parameter code, then a record
			// with its value. For example 1070=140 then 1040=-2.5 stores a text height of 2.5;
			// 1070=77 then 1070=1 sets dimpos to 1 and clears the pending code.
			int usl=data.Code;
			switch (usl)
			{
				case 1005: SetHandleParam ((ulong) data.Data);break;
				case 1040: 	//real floating
					switch (flagParam)
					{
						case 41: dimasz=(float) Math.Abs ((double) data.Data);break;
						case 140: dimtxt=(float) Math.Abs ((double) data.Data);break;
						case 144: offset=(float) Math.Abs ((double) data.Data);break;
					}
					break;
				case 1070:	//Integer
					switch (flagParam)
					{
						case 77: dimpos=Convert.ToInt32(data.Data); flagParam=0;break;
						case 174: forceText=Convert.ToInt32(data.Data); flagParam=0;break;
						case 271: precision=Convert.ToInt32(data.Data); flagParam=0;break;
						default:  
                            // Any other integer is taken as the code of the parameter that
                            // follows.
                            flagParam= Convert.ToInt32(data.Data); 
                            break;   
					}
					break;
			}
			// Every record still reaches the base class, whatever was extracted here.
			base.AddRecord(data);	
		}
		#endregion CHA2 implemented

		#region CHA2 implemented
		internal override void ReadDimensionCode(GroupCode T)
		{
			// Code 40 becomes the leader length and 50 the dimension angle; all other codes are
			// read as ordinary groups.
			switch (T.Code)
			{
				case 40: dimsdle=T.DoubleValue;break;//length of leader extensions
				case 50: scale_mea =T.DoubleValue;break;
				default:  	base.ReadGroup(T); break;
			}
		}
		#endregion CHA2 implemented
    #region Operators

        public DimensionReader()
            : base()
        {
            this.offset = 0.0;
            this.precision = -1;
            dimpos = -1;
        }
		#endregion Operators
	}
	class RadialDimensionReader : DimensionReader
	{ 
	}
	/// <summary>
	/// Радиальный размер, размер диаметра 
	/// </summary>
	class DiameterDimensionReader : DimensionReader
	{ 
	}
}
