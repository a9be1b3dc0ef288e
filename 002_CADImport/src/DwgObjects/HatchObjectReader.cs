/*
 * Decodes a hatch entity from a DWG stream into the entity's curve polygon and, while it stays a
 * hatch, its CADHatch pattern data. ReadEntityFields is the entry point and reads fields strictly
 * in stream order. It reads the gradient block, name, elevation and extrusion, then a bit that may
 * turn the hatch into a plain polygon or MPolygon. It then reads the boundary paths, the pattern
 * lines and a trailing point list. Boundary helpers share the Reader position and counter fields,
 * and append curves to the last list in Polygon.BoundaryData. Subclasses change the stream layout
 * through the three virtual hooks.
 */
using System;
using System.Drawing;
using CADImport;
using G = DwgObjects.DwgReader;

namespace DwgObjects
{
	[Serializable()]
	class HatchObjectReader : EntityObject
	{
		protected CADCurvePolygon Polygon;
		CADHatch cadhatch;
		/// <summary>
		/// num_of_paths, num_of_edges and i are scratch counters shared by several methods and
		/// reused for unrelated counts, so their values mean nothing between calls.
		/// </summary>
		long num_of_paths;
		long num_of_edges;
		int i;
		int edge_type;
		int dwFlag;
		HatchPatternData pattern;
		/// <summary>
		/// Set from ReadBoundaryData's return value; when true, one extra double is consumed after
		/// the pattern data.
		/// </summary>
		bool hasbulges = false;
		bool hasbulge = false;

		protected G Reader;

		/// <summary>
		/// Advances the read position by one without decoding, skipping one value that this reader
		/// does not use; MPolygonObjectReader overrides it to skip nothing.
		/// </summary>
		protected virtual void ReadAssociative()
		{
			Reader.pointer++;
		}

		protected virtual void ReadFillColorAndOffset()
		{
		}

		/// <summary>
		/// Reads every boundary path into a new CAD2DBoundaryList and returns true when any path's
		/// flag has bit 4 set. For example, flag 6 marks a polyline path with bulges, while flag 1
		/// leads to an edge list. The local hasbulges hides the field; the caller stores the result
		/// in the field.
		/// </summary>
		protected virtual bool ReadBoundaryData()
		{
			CAD2DCurve bcurve;
			CAD2DBoundaryList blist;

			bool hasbulges = false;
			num_of_paths = Reader.ReadBL(ref Reader.pointer);
			for(i = 0 ; i < num_of_paths; i++) 
			{
				dwFlag = Reader.ReadBL(ref Reader.pointer);
				
				Polygon.BoundaryData.Add(new CAD2DBoundaryList());
				blist = Polygon.BoundaryData[Polygon.BoundaryData.Count - 1];
				// Only the low byte of the flag is kept on the list.
				blist.boundaryFlags = (byte)dwFlag;
				hasbulges = hasbulges || ((dwFlag & 4) != 0);

				// Bit 2 clear means the path is a count of typed edges; bit 2 set means a single
				// polyline.
				if ((dwFlag & 2) == 0) 
				{
					num_of_edges = Reader.ReadBL(ref Reader.pointer);
					for(int j = 0 ; j < num_of_edges ; j++) 
					{
						edge_type = Reader.ReadRC(ref Reader.pointer);

						switch (edge_type) 
						{
							case 1:
								bcurve = _line();
								break;
							case 2:
								bcurve = _arc(true); //circle
								break;
							case 3:
								bcurve = _arc(false); //ellipse
								break;
							case 4:
								bcurve = _spline();
								break;
							// No data is read for other edge types, and the null curve is dropped
							// by AddCurveToPath.
							default:
								bcurve = null;
								break;
						}

						AddCurveToPath(blist, bcurve);
					}
				} 
				else 
				{
					AddCurveToPath(blist, _polyline());
				}

				// One long follows each path and is read only to move past it.
				Reader.ReadBL(ref Reader.pointer);
			}
			// Two shorts close the boundary section and are discarded.
			Reader.ReadBS(ref Reader.pointer);
			Reader.ReadBS(ref Reader.pointer);
			return hasbulges;
		}

		/// <summary>
		/// Both forms read a center and then turn the stored radian angles into degrees; for
		/// example, a start of π/2 becomes 90. The ellipse also reads a major-axis endpoint before
		/// its third double, which is stored in radiusLength.
		/// </summary>
		CAD2DCurve _arc(bool circle)
		{
			if(circle)
			{
				return new CAD2DArc 
					{
						CenterPoint = Read2RD(),				
						radiusLength = Reader.ReadBD(ref Reader.pointer),
						StartParam = Reader.ReadBD(ref Reader.pointer) * (180 / Math.PI), // we love degrees :)
						EndParam = Reader.ReadBD(ref Reader.pointer) * (180 / Math.PI),
						CounterClockWise = Reader.ReadBit(ref Reader.pointer) != 0};
			}
			else
			{
				return new CAD2DEllipse 
				{
					CenterPoint = Read2RD(),
					majorAxisEnd = Read2RD(),
					IsAngleInParam = false,
					radiusLength = Reader.ReadBD(ref Reader.pointer),
					StartParam = Reader.ReadBD(ref Reader.pointer) * (180 / Math.PI),
					EndParam = Reader.ReadBD(ref Reader.pointer) * (180 / Math.PI),
					CounterClockWise = Reader.ReadBit(ref Reader.pointer) != 0};
			}
		}

		/// <summary>
		/// The order of the closed and bulge bits depends on Polygon.FlipFlag. A bulge follows each
		/// vertex only when the bulge bit is set, and it is narrowed to float. This writes the
		/// shared num_of_edges and hasbulge fields.
		/// </summary>
		CAD2DCurve _polyline()
		{
			CAD2DPolyline polyline;
			polyline = new CAD2DPolyline();

			if(Polygon.FlipFlag)
			{
				polyline.Closed = Reader.ReadBit(ref Reader.pointer) != 0;
				hasbulge = Reader.ReadBit(ref Reader.pointer) != 0;
			}
			else
			{
				hasbulge = Reader.ReadBit(ref Reader.pointer) != 0;
				polyline.Closed = Reader.ReadBit(ref Reader.pointer) != 0;
			}

			num_of_edges = Reader.ReadBL(ref Reader.pointer);
			for(long j = 0 ; j < num_of_edges ; j++) 
			{
				polyline.AddVertex(Read2RD());

				if(hasbulge)
					polyline.AddBulge((float)Reader.ReadBD(ref Reader.pointer));
			}
			return polyline;
		}

		/// <summary>
		/// Caches the reader, then views the same entity both as a curve polygon and as a hatch;
		/// cadhatch is null when the entity is not a CADHatch.
		/// </summary>
		internal override void ReadEntityFields(G r_r)
		{
			Reader = r_r;

			Polygon = Entity as CADCurvePolygon;
			cadhatch = Entity as CADHatch;
			
			if(Version >= DWGVersion.AC1018) 
			{
				bool tempB;
				// A nonzero first long later decides whether the entity color is emptied or the
				// gradient name is cleared.
				tempB = Reader.ReadBL(ref Reader.pointer) != 0;
				Reader.ReadBL(ref Reader.pointer);
				Polygon.GradientValue = Reader.ReadBD(ref Reader.pointer) * 180 / Math.PI; // rads ->deg
				// GradientFlag is true when this double is below CADMath.accuracy.
				Polygon.GradientFlag = Reader.ReadBD(ref Reader.pointer) < CADMath.accuracy;
				Reader.ReadBL(ref Reader.pointer);
				Reader.ReadBD(ref Reader.pointer);
				// The field i holds the gradient color count. Each color is preceded by a double
				// that is discarded. The first two colors become Color and GradientColor, and any
				// further ones are read and dropped.
				i = Reader.ReadBL(ref Reader.pointer);
				for (int j = 1; j < i + 1; j++)
				{
					Reader.ReadBD(ref Reader.pointer); 
					switch(j)
					{
						case 1:
							{
								Polygon.Color = Reader.ReadRGB(this);
								break;
							}
						case 2:
							{
								Polygon.GradientColor = Reader.ReadRGB(this);
								break;
							}
						default:
							{
								Reader.ReadRGB(this);
								break;
							}
					}
				}

				Polygon.GradientName = Reader.ReadText(this, ref Reader.pointer);
				if (tempB)
					entityColor = CADColor.Empty();
				else
					Polygon.GradientName = "";

			}

			// From AC1021 the hatch name comes before elevation; older versions read it after the
			// extrusion.
			if(Version >= DWGVersion.AC1021)
			{
				cadhatch.HatchName = Reader.ReadText(this, ref Reader.pointer);
			}

			Polygon.Elevation = new DPoint(0, 0, Reader.ReadBD(ref Reader.pointer));
			Polygon.Extrusion = Reader.Read3D(ref Reader.pointer);

			if (Version < DWGVersion.AC1021)
			{
				cadhatch.HatchName = Reader.ReadText(this, ref Reader.pointer);
			}
			// When this bit is set, the hatch is replaced by a polygon entity and cadhatch becomes
			// null, so the pattern block below is skipped.
			if (Reader.ReadBit(ref Reader.pointer) != 0)
			{
				HatchToMPolygon();
			}
			ReadAssociative();
			
			//boundary data here
			hasbulges = ReadBoundaryData();
			//end boundary
			
			if(cadhatch != null) 
			{
				cadhatch.HatchStyle = CADHatchStyle.PatternData;
				Reader.Read2D(ref Reader.pointer);
				Reader.pointer++;
				num_of_paths = Reader.ReadBS(ref Reader.pointer);

				for(int n_pat = 0 ; n_pat < num_of_paths ; n_pat++) 
				{
					pattern = new HatchPatternData();
					cadhatch.HatchPatternData.Add(pattern);

					pattern.isDash = false;
					pattern.lines = null;
					pattern.lineAngle = (float)((Reader.ReadBD(ref Reader.pointer) * 180)/ Math.PI);
					pattern.baseP = Reader.Read2D(ref Reader.pointer); 
					pattern.offset = Reader.Read2D(ref Reader.pointer); 
					num_of_edges = Reader.ReadBS(ref Reader.pointer);
					pattern.dashNum = (int)num_of_edges;
					if(num_of_edges != 0) 
					{
						pattern.isDash = true;
						pattern.lines = new CADCollection<double>();
						for(long n_line = 0 ; n_line < num_of_edges ; n_line++) 
						{
							pattern.lines.Add(Reader.ReadBD(ref Reader.pointer));
						}
					}
				}
			}

			if(hasbulges) 
			{
				Reader.ReadBD(ref Reader.pointer);	
			}

			ReadFillColorAndOffset();            
			
			// A trailing list of 2D points is read only to move the reader past it.
			num_of_paths = Reader.ReadBL(ref Reader.pointer);
			for(i = 0 ; i < num_of_paths ; i++) 
			{
				Reader.Read2RD(ref Reader.pointer);
			}
		}

		/// <summary>
		/// Drops null curves, so unknown edge types leave no entry in the list.
		/// </summary>
		void AddCurveToPath(CAD2DBoundaryList l, CAD2DCurve curve)
		{
			if (curve != null)
				l.Add(curve); 
		}


		CAD2DCurve _line()
		{
			CAD2DLine line;
			line = new CAD2DLine();
			line.StartPoint = Read2RD();
			line.EndPoint = Read2RD();

			return line;
		}

		CAD2DSpline _spline()
		{
			long knots, control;
			bool weight;
			int fit_data;
			CAD2DSpline spline;

			fit_data = 0;
			spline = new CAD2DSpline();
			spline.Degree = Reader.ReadBL(ref Reader.pointer);
			weight = Reader.ReadBit(ref Reader.pointer) != 0;
			Reader.pointer++;
			knots = Reader.ReadBL(ref Reader.pointer);
			control = Reader.ReadBL(ref Reader.pointer);

			for(int n_knot = 0; n_knot < knots ; n_knot++) 
			{
				spline.AddKnot(Reader.ReadBD(ref Reader.pointer));
			}

			for(int n_control = 0 ; n_control < control ; n_control++) 
			{
				spline.AddControl(Read2RD());
				if(weight)
					Reader.ReadBD(ref Reader.pointer);  // control weights
			}

			if(Version > DWGVersion.AC1021) 
			{
				fit_data = Reader.ReadBL(ref Reader.pointer);

				if (fit_data > 0)
				{
					for (int n_fit = 0; n_fit < fit_data; n_fit++)
					{
						Reader.ReadRD(ref Reader.pointer);
						Reader.ReadRD(ref Reader.pointer);
					}
					Reader.Read2RD(ref Reader.pointer);
					Reader.Read2RD(ref Reader.pointer);
				}
			}

			return spline;
		}

		/// <summary>
		/// Repeats _polyline's decoding but appends through the one-argument AddCurveToPath, which
		/// targets the last boundary list; MPolygonObjectReader adds that list before each call.
		/// </summary>
		protected void ReadPolylineBoundary()
		{
			CAD2DPolyline polyline;
			polyline = new CAD2DPolyline();

			if(Polygon.FlipFlag)
			{
				polyline.Closed = Reader.ReadBit(ref Reader.pointer) != 0;
				hasbulge = Reader.ReadBit(ref Reader.pointer) != 0;
			}
			else
			{
				hasbulge = Reader.ReadBit(ref Reader.pointer) != 0;
				polyline.Closed = Reader.ReadBit(ref Reader.pointer) != 0;
			}

			num_of_edges = Reader.ReadBL(ref Reader.pointer);
			for(long j = 0 ; j < num_of_edges ; j++) 
			{
				polyline.AddVertex(Read2RD());
				if(hasbulge)
					polyline.AddBulge((float)Reader.ReadBD(ref Reader.pointer));
			}
			AddCurveToPath(polyline);			
		}

		/// <summary>
		/// Skips the curve when dwFlag has bit 32 set. dwFlag holds whatever value was last stored,
		/// and is 0 if no hatch path has been read.
		/// </summary>
		private void AddCurveToPath(CAD2DCurve curve)
		{
			if ((dwFlag & 32) != 0)
			{
				return;
			}
			Polygon.BoundaryData[Polygon.BoundaryData.Count - 1].Add(curve);
		}
		
		/// <summary>
		/// Reads two raw doubles, X then Y.
		/// </summary>
		private CAD2DPoint Read2RD()
		{
            double X = Reader.ReadRD(ref Reader.pointer);
            double Y = Reader.ReadRD(ref Reader.pointer);
			return new CAD2DPoint(X, Y);
		}

		#region Hatch <-> MPolygon

		/// <summary>
		/// Builds a CADMPolygon when the hatch's FlipFlag is set, otherwise a CADCurvePolygon, then
		/// clones the hatch into it and copies ahs. Entity is swapped and the converter's OnCreate
		/// receives the new object. Clearing cadhatch turns off the hatch-only pattern reading.
		/// </summary>
		private void HatchToMPolygon()
		{
			Polygon = new CADCurvePolygon();
			if (cadhatch.FlipFlag)
			{
				Polygon = new CADMPolygon();
			}
			Polygon.Clone(cadhatch);
			Polygon.ahs = cadhatch.ahs;
			cadhatch = null;
			Entity = Polygon;
			Reader.Converter.OnCreate(Polygon);
		}

		#endregion	
	}

}
