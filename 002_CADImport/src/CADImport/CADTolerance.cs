/*
 * Shows a tolerance frame as multiline text that takes any missing text style and height from a
 * dimension style. Loaded fills those defaults and then runs the MText load with a scaled height
 * and a raised position, restoring both afterwards. Parsing runs the base parser in version 6 mode
 * for version 5 headers and moves the entities it produces into aqe.
 */
#region Using directives

using System;
using System.Drawing;
using System.Collections;

using DN = CADImport.FaceModule;

#endregion

namespace CADImport
{
	///<summary>GRX Tolerance (4.2d - tolerance)</summary>
	[Serializable]
	public class CADTolerance : CADMText
	{
		Color clForDim;
		float Scale4dim;
		CADDimensionStyle DimStyR;
		double gap;

		///<summary>Dispose</summary>
		public override void Dispose()
		{
			DimStyR = null;
			base.Dispose();
		}

		///<summary>Constructor</summary>
		public CADTolerance()
		{
			Scale4dim = 1f;
			clForDim = CADConst.clByLayer;
		}

		///<summary>Geometry color</summary>
		public Color DimlineColor
		{
			get {return clForDim;}
			set {clForDim = value;}
		}

		///<summary>Overall Scaling Factor</summary>
		public float DimScaleOverall
		{
			get {return Scale4dim;}
			set {Scale4dim = value;}
		}

		///<summary>Dimension Style</summary>
		public CADDimensionStyle DimStyle
		{
			get {return DimStyR;}
			set {DimStyR = value;}
		}

		///<summary>Distance Between text and tolerance box</summary>
		public double GAP
		{
			get
			{
				// A stored gap of zero means the dimension style's TextOffset is used, or 0 when
				// no style is set. The setter stores any value within CADMath.accuracy of zero as
				// zero.
				if (gap==0)
				{
					if (DimStyR != null)
					{
						return DimStyR.TextOffset;
					}
					return 0;
				}
				return gap;
			}
			set
			{
				if (System.Math.Abs(value) > CADMath.accuracy)
				{
					gap=value;
				}
				else
				{
					gap=0;
				}
			}
		}

		///<summary>Copy specified entity to current one</summary>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (source is CADTolerance)
			{
				CADTolerance Sample = source as CADTolerance;
				if (Sample != null)
				{
					clForDim = Sample.DimlineColor;
					Scale4dim = Sample.DimScaleOverall;
					DimStyR = Sample.DimStyle;
					// Copies the effective GAP, so an inherited TextOffset becomes a fixed value
					// in the copy.
					gap = Sample.GAP;
				}
			}
		}

		///<summary>Loaded</summary>
		public override void Loaded(CADConverter AConverter)
		{
			// Missing defaults come from the dimension style and text style named CADConst.bmo.
			// Text height falls back to the style's TextHeight when it is 0.
			if (DimStyR == null)
			{
				DimStyR = AConverter.DimensionStyleByName(CADConst.bmo);
			}
			if (style == null)
			{
				style = DimStyR.TextStyle;
			}
			if (style == null)
			{
				style = AConverter.StyleByName(CADConst.bmo);
			}
			if (textHeight == 0)
			{
				textHeight = DimStyR.TextHeight;
			}
			double ww = textHeight;
			DPoint pt2 = ajw;
			// Height 2.5 with scale 2 loads as height 5 with Y raised by 5. The finally block
			// restores both values, and exceptions from the base load are swallowed.
			try
			{
				textHeight *= DimScaleOverall;
				ajw.Y += textHeight;
				base.Loaded(AConverter);
			}
			catch (System.Exception )
			{
			}
			finally
			{
				textHeight = ww;
				ajw = pt2;
			}
		}

		protected override bool Parsing(CADConverter aConverter, ref ArrayList aList, Color aColor)
		{
			byte ver = 0;
			bool aResult = false;
			// Parses only when no list is supplied; otherwise it returns false. Version 5 is
			// raised to 6 for the call, DimlineColor replaces aColor, and the results go into aqe
			// before the list is cleared.
			if (aList == null)
			{
				ver = aConverter.headerVars.Version;
				try
				{
					if (aConverter.headerVars.Version == 5)
						aConverter.headerVars.Version = 6;
					aResult = base.Parsing(aConverter, ref aList, DimlineColor);
					if (aList != null)
					{
						for (int i = 0; i < aList.Count; i++)
						{
							aqe.AddEntity((CADEntity)aList[i]);
						}
					}
				}
				finally
				{
					aConverter.headerVars.Version = ver;
					if (aList != null)
					{
						aList.Clear();
					}
				}
			}
			return aResult;
		}

		///<summary>ENTITY TYPE: Tolerance</summary>
		public override EntityType EntType { get {return EntityType.Tolerance;} }
	}
}
