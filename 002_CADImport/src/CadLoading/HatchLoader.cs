/*
 * Builds a hatch from its records. ReadRecord adds boundary lists, edges and pattern lines to the
 * entity as records arrive, and Apply finishes it, possibly replacing it with a curve-polygon or
 * MPolygon built from it. BoundaryPathFlags, currentBoundary and PendingEdgeType carry state from
 * one record to the next, so record order matters: a 92 starts a new boundary path, a 72 opens an
 * edge in it, and the following coordinate and parameter records fill the last edge. When FlipFlag
 * is set on the hatch, MPolygon handling is used, and each edge record becomes a closed polyline.
 */
using System;
using System.Drawing;
using CADImport;

namespace CadLoading
{
	internal class HatchLoader : EntityLoaderBase
	{
		private const int AwaitingSourceCount = -1;

		private const int NoPendingEdge = -2;

		/// <summary>
		/// Normally holds -2. A spline edge in a drawing whose header version is 9 or higher sets
		/// it to -1, so the next code 97 value is stored here instead of clearing currentBoundary;
		/// a 97 after that clears the boundary as usual.
		/// </summary>
		internal int PendingEdgeType = -2;

		/// <summary>
		/// Set from code 91. While it is zero, code 10/20/30 records set the hatch elevation
		/// instead of boundary coordinates.
		/// </summary>
		internal int BoundaryPathCount;

		/// <summary>
		/// Flags from the latest code 92. Bit 2 turns a type-1 edge into a polyline, and the value
		/// is stamped on each boundary list created afterwards.
		/// </summary>
		internal int BoundaryPathFlags;

		internal int EdgeCount;

		/// <summary>
		/// True when the last code 450 was 0; a later code 470 then stores an empty gradient name
		/// instead of the record's text.
		/// </summary>
		internal bool UsesSolidGradient;

		/// <summary>
		/// The boundary list that new edges go into. Codes 92 and 97 can clear it, and the next
		/// code 72 then starts a fresh list.
		/// </summary>
		internal CAD2DBoundaryList currentBoundary;

		/// <summary>
		/// Edge-specific records apply only when an edge exists and the hatch is not in FlipFlag
		/// mode, because in that mode edges are plain closed polylines.
		/// </summary>
		private bool CanEditEdge(CAD2DCurve memb, CADHatch leg)
		{
			return memb != null && !leg.FlipFlag;
		}

		/// <summary>
		/// Builds a CADCurvePolygon by Clone from the current entity, carries over ahs, makes it
		/// the new dlp and announces it through OnCreate. Apply's local cADHatch still refers to
		/// the earlier object.
		/// </summary>
		private void ConvertToCurvePolygon(GroupCode ckj)
		{
			CADCurvePolygon cADCurvePolygon = new CADCurvePolygon();
			cADCurvePolygon.Clone(dlp);
			cADCurvePolygon.ahs = dlp.ahs;
			dlp = cADCurvePolygon;
			ckj.dkw.OnCreate(dlp);
		}

		/// <summary>
		/// Same replacement as the curve-polygon path, but ahs is not copied explicitly here.
		/// </summary>
		private void ConvertToMPolygon(GroupCode ckj)
		{
			CADMPolygon cADMPolygon = new CADMPolygon();
			cADMPolygon.Clone(dlp);
			dlp = cADMPolygon;
			ckj.dkw.OnCreate(dlp);
		}

		/// <summary>
		/// The hatch color is captured before the base Apply. If a gradient name is set afterwards,
		/// that color is restored, so gradient hatches keep the color set while records were read.
		/// </summary>
		internal override void Apply(GroupCode ckj)
		{
			CADHatch cADHatch = dlp as CADHatch;
			Color color = cADHatch.Color;
			base.Apply(ckj);
			if (cADHatch.GradientName != null && cADHatch.GradientName != "")
			{
				dlp.Color = color;
			}
			cADHatch.Extrusion = dlv;
			cADHatch.HatchName = dlq[2];
			// In FlipFlag mode the hatch is treated as an MPolygon: dlr[1] becomes its offset, bit
			// 1 of dlt[11] forces a solid style, and dlp is then replaced by an MPolygon copy.
			if (cADHatch.FlipFlag)
			{
				((CADMPolygon)cADHatch).Offset = (CAD2DPoint)dlr[1];
				if ((dlt[11] & 1) != 0)
				{
					cADHatch.HatchStyle = CADHatchStyle.Solid;
				}
				ConvertToMPolygon(ckj);
			}
			else
			{
				// Bit 1 of dlt[10] turns the hatch into a curve polygon.
				if ((dlt[10] & 1) != 0)
				{
					ConvertToCurvePolygon(ckj);
				}
				cADHatch.PttNumLines = dlt[18];
			}
		}

		/// <summary>
		/// Returns the pattern line added last by AddPattern. Codes 43 to 79 all edit this entry,
		/// so a code 53 has to come before them.
		/// </summary>
		internal HatchPatternData GetCurrentPattern(CADHatch leg)
		{
			int index = leg.HatchPatternData.Last;
			return leg.HatchPatternData[index];
		}

		/// <summary>
		/// Each code 53 starts a new pattern line. Its lines collection stays null until a code 79
		/// with a positive dash count creates it.
		/// </summary>
		internal HatchPatternData AddPattern(CADHatch leg)
		{
			HatchPatternData hatchPatternData = new HatchPatternData();
			hatchPatternData.lines = null;
			leg.HatchPatternData.Add(hatchPatternData);
			return hatchPatternData;
		}

		/// <summary>
		/// Code 63 gives an indexed color, and code 421 gives a packed integer whose alpha is
		/// dropped; any other code leaves the value white. For example, 421 with 0x00102030 gives
		/// an opaque color with R 0x10, G 0x20 and B 0x30. If GradientTint is not Color.Empty, only
		/// the tint changes. Otherwise the value becomes the hatch color and the tint is set to
		/// black, so a second color record goes to the tint.
		/// </summary>
		private void ApplyColor(GroupCode ckj, CADHatch leg)
		{
			Color white = Color.White;
			switch (ckj.Code)
			{
			case 63:
				white = CADConverter.IntToColor(ckj.IntValue);
				break;
			case 421:
			{
				Color color = Color.FromArgb(ckj.IntValue);
				int red = color.R;
				int green = color.G;
				int blue = color.B;
				white = Color.FromArgb(red, green, blue);
				break;
			}
			}
			if (leg.GradientTint != Color.Empty)
			{
				leg.GradientTint = white;
			}
			else
			{
				leg.Color = white;
				leg.GradientTint = Color.Black;
			}
		}

		/// <summary>
		/// Returns the last edge of the last boundary list, or null when there are no lists or the
		/// last list is empty. ReadRecord fetches it before handling each record, so coordinates
		/// and parameters land on the most recent edge.
		/// </summary>
		private CAD2DCurve GetLastCurve(CADHatch leg)
		{
			int index = 0;
			if (leg.BoundaryData != null)
			{
				index = leg.BoundaryData.Last;
			}
			if (leg.BoundaryData.Count > 0 && leg.BoundaryData[index].Count > 0)
			{
				int index2 = leg.BoundaryData[index].Last;
				return leg.BoundaryData[index][index2];
			}
			return null;
		}

		private double ToDegrees(double dPt)
		{
			return dPt * (180.0 / Math.PI);
		}

		/// <summary>
		/// The cases below read dlr, dls and dlt only after the base reader has handled the record.
		/// Any exception raised while handling a record is caught and ignored, so reading continues
		/// and the hatch may be left partly built.
		/// </summary>
		internal override void ReadRecord(GroupCode ckj)
		{
			try
			{
				CADHatch memb = (CADHatch)dlp;
				CAD2DCurve cAD2DCurve = GetLastCurve(memb);
				base.ReadRecord(ckj);
				switch (ckj.Code)
				{
				case 421:
					ApplyColor(ckj, memb);
					break;
				case 450:
					UsesSolidGradient = (ckj.IntValue == 0);
					break;
				case 460:
					// Code 460 is converted from radians to degrees, so, for example, pi/2 becomes
					// 90.
					memb.GradientValue = ToDegrees(ckj.FloatValue);
					break;
				case 461:
					// GradientFlag is true only when the code 461 value is within CADMath.accuracy
					// of zero.
					memb.GradientFlag = (Math.Abs(ckj.FloatValue) < CADMath.accuracy);
					break;
				case 470:
					if (UsesSolidGradient)
					{
						memb.GradientName = "";
					}
					else
					{
						memb.GradientName = ckj.Value;
					}
					break;
				case 91:
					BoundaryPathCount = ckj.IntValue;
					break;
				case 92:
					BoundaryPathFlags = ckj.IntValue;
					currentBoundary = null;
					break;
				case 93:
					EdgeCount = ckj.IntValue;
					break;
				case 63:
				case 94:
					// Code 94 sets the degree of a spline edge. Otherwise it, like code 63, is a
					// fill color: hatch and gradient entities go through ApplyColor, and MPolygons
					// get an indexed FillColor.
					if (ckj.Code == 94 && CanEditEdge(cAD2DCurve, memb) && cAD2DCurve is CAD2DSpline)
					{
						((CAD2DSpline)cAD2DCurve).Degree = ckj.IntValue;
					}
					else
					{
						switch (memb.EntType)
						{
						case EntityType.Hatch:
						case EntityType.GradientPolygon:
							ApplyColor(ckj, memb);
							break;
						case EntityType.MPolygon:
							((CADMPolygon)memb).FillColor = CADConverter.IntToColor(ckj.IntValue);
							break;
						}
					}
					break;
				case 97:
					if (PendingEdgeType == -1)
					{
						PendingEdgeType = ckj.IntValue;
					}
					else
					{
						currentBoundary = null;
					}
					break;
				case 72:
				{
					// The first edge after a code 92, or after a code 97 cleared the boundary,
					// creates a new boundary list stamped with the current path flags.
					if (currentBoundary == null)
					{
						currentBoundary = new CAD2DBoundaryList();
						currentBoundary.boundaryFlags = BoundaryPathFlags;
						memb.BoundaryData.Add(currentBoundary);
					}
					if (!memb.FlipFlag)
					{
						PendingEdgeType = -2;
						// The code 72 value picks the edge kind: 0 is a polyline, 1 a line (a
						// polyline when bit 2 of the path flags is set), 2 an arc, 3 an ellipse
						// and 4 a spline; any other value adds no edge.
						switch (ckj.IntValue)
						{
						case 0:
							cAD2DCurve = new CAD2DPolyline();
							break;
						case 1:
							if ((BoundaryPathFlags & 2) == 0)
							{
								cAD2DCurve = new CAD2DLine();
							}
							else
							{
								cAD2DCurve = new CAD2DPolyline();
							}
							break;
						case 2:
							cAD2DCurve = new CAD2DArc();
							break;
						case 3:
							cAD2DCurve = new CAD2DEllipse();
							break;
						case 4:
							cAD2DCurve = new CAD2DSpline();
							if (ckj.dkw.headerVars.Version >= 9)
							{
								PendingEdgeType = -1;
							}
							break;
						default:
							cAD2DCurve = null;
							break;
						}
					}
					else
					{
						// In FlipFlag mode every code 72 starts a closed polyline, whatever its
						// value.
						cAD2DCurve = new CAD2DPolyline();
						((CAD2DPolyline)cAD2DCurve).Closed = true;
					}
					if (cAD2DCurve != null)
					{
						int index = 0;
						if (memb.BoundaryData != null)
						{
							index = memb.BoundaryData.Last;
						}
						memb.BoundaryData[index].Add(cAD2DCurve);
					}
					break;
				}
				// Codes 11 and 21 set the X and the Y of a line's end point or an ellipse's
				// major-axis end separately, and each keeps the other coordinate.
				case 11:
					if (!memb.FlipFlag)
					{
						switch (cAD2DCurve.EdgeType)
						{
						case 1:
							((CAD2DLine)cAD2DCurve).EndPoint = new CAD2DPoint(((DPoint)dlr[1]).X, ((CAD2DLine)cAD2DCurve).EndPoint.Y);
							break;
						case 3:
							((CAD2DEllipse)cAD2DCurve).majorAxisEnd = new CAD2DPoint(((DPoint)dlr[1]).X, ((CAD2DEllipse)cAD2DCurve).majorAxisEnd.Y);
							break;
						}
					}
					break;
				case 21:
					if (!memb.FlipFlag)
					{
						switch (cAD2DCurve.EdgeType)
						{
						case 1:
							((CAD2DLine)cAD2DCurve).EndPoint = new CAD2DPoint(((CAD2DLine)cAD2DCurve).EndPoint.X, ((DPoint)dlr[1]).Y);
							break;
						case 3:
							((CAD2DEllipse)cAD2DCurve).majorAxisEnd = new CAD2DPoint(((CAD2DEllipse)cAD2DCurve).majorAxisEnd.X, ((DPoint)dlr[1]).Y);
							break;
						}
					}
					break;
				case 73:
					// Code 73 reads dlt[13] == 1 as a flag: closed for polylines,
					// counter-clockwise for arcs and ellipses, rational for splines.
					if (CanEditEdge(cAD2DCurve, memb))
					{
						switch (cAD2DCurve.EdgeType)
						{
						case 0:
							((CAD2DPolyline)cAD2DCurve).Closed = (dlt[13] == 1);
							break;
						case 2:
						case 3:
							((CAD2DArc)cAD2DCurve).CounterClockWise = (dlt[13] == 1);
							break;
						case 4:
							((CAD2DSpline)cAD2DCurve).Rational = (dlt[13] == 1);
							break;
						}
					}
					break;
				case 42:
					// Code 42 is a bulge on a polyline edge or a weight on a spline edge.
					switch (cAD2DCurve.EdgeType)
					{
					case 0:
						((CAD2DPolyline)cAD2DCurve).AddBulge((float)dls[2]);
						break;
					case 4:
						((CAD2DSpline)cAD2DCurve).AddWeight((float)dls[2]);
						break;
					}
					break;
				case 40:
					// Code 40 is the radius for arcs and ellipses and a knot for splines.
					switch (cAD2DCurve.EdgeType)
					{
					case 2:
					case 3:
						((CAD2DArc)cAD2DCurve).Radius = dls[0];
						break;
					case 4:
						((CAD2DSpline)cAD2DCurve).AddKnot((float)dls[0]);
						break;
					}
					break;
				case 50:
					((CAD2DArc)cAD2DCurve).StartParam = dls[10];
					break;
				case 51:
					((CAD2DArc)cAD2DCurve).EndParam = dls[11];
					break;
				case 53:
				{
					HatchPatternData memb2 = AddPattern(memb);
					memb2.lineAngle = (float)dls[13];
					break;
				}
				case 43:
					GetCurrentPattern(memb).baseP.X = dls[3];
					break;
				case 44:
					GetCurrentPattern(memb).baseP.Y = dls[4];
					break;
				case 45:
					GetCurrentPattern(memb).offset.X = dls[5];
					break;
				case 46:
					GetCurrentPattern(memb).offset.Y = dls[6];
					break;
				case 49:
					GetCurrentPattern(memb).lines.Add(dls[9]);
					break;
				case 79:
					GetCurrentPattern(memb).dashNum = dlt[19];
					GetCurrentPattern(memb).isDash = (dlt[19] > 0);
					if (dlt[19] > 0)
					{
						GetCurrentPattern(memb).lines = new CADCollection<double>();
					}
					break;
				case 10:
				case 20:
				case 30:
					// While no boundary path count has been read, these codes set the hatch
					// elevation from dlr[0]. After that, coordinates that arrive with no open
					// boundary are dropped.
					if (BoundaryPathCount == 0)
					{
						memb.Elevation = new DPoint(dlr[0].X, dlr[0].Y, dlr[0].Z);
					}
					else
					{
						if (currentBoundary == null)
						{
							return;
						}
						switch (ckj.Code)
						{
						case 10:
							// Code 10 adds a point whose Y is zero, and the following code 20
							// replaces that Y on the same point, so X must come before Y. For
							// example, 10=3.0 then 20=4.0 gives vertex (3, 4) on a polyline edge.
							// Code 30 changes nothing here.
							switch (cAD2DCurve.EdgeType)
							{
							case 0:
								((CAD2DPolyline)cAD2DCurve).AddVertex(new CAD2DPoint(((DPoint)dlr[0]).X, 0.0));
								break;
							case 1:
								((CAD2DLine)cAD2DCurve).StartPoint = new CAD2DPoint(((DPoint)dlr[0]).X, 0.0);
								break;
							case 2:
							case 3:
								((CAD2DArc)cAD2DCurve).CenterPoint = new CAD2DPoint(((DPoint)dlr[0]).X, 0.0);
								break;
							case 4:
								((CAD2DSpline)cAD2DCurve).AddControl(new CAD2DPoint(((DPoint)dlr[0]).X, 0.0));
								break;
							}
							break;
						case 20:
							switch (cAD2DCurve.EdgeType)
							{
							case 0:
								((CAD2DPolyline)cAD2DCurve).LastVertex = new CAD2DPoint(((CAD2DPolyline)cAD2DCurve).LastVertex.X, ((DPoint)dlr[0]).Y);
								break;
							case 1:
								((CAD2DLine)cAD2DCurve).StartPoint = new CAD2DPoint(((CAD2DLine)cAD2DCurve).StartPoint.X, ((DPoint)dlr[0]).Y);
								break;
							case 2:
							case 3:
								((CAD2DArc)cAD2DCurve).CenterPoint = new CAD2DPoint(((CAD2DArc)cAD2DCurve).CenterPoint.X, ((DPoint)dlr[0]).Y);
								break;
							case 4:
								((CAD2DSpline)cAD2DCurve).LastVertex = new CAD2DPoint(((CAD2DSpline)cAD2DCurve).LastVertex.X, ((DPoint)dlr[0]).Y);
								break;
							}
							break;
						}
					}
					break;
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
