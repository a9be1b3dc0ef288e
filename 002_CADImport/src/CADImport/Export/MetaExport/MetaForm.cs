/*
 * Turns a Windows metafile into DXF drawing entities, and can also record into a new metafile and
 * paint it on a WinForms control. A constructor creates the metafile, backed by either a memory
 * stream or a named file, together with a Graphics for drawing into it. The ConvertToDXF and
 * SplitingToStream entry points call Convert_EMF_Records, which makes a fresh DXFExport and
 * enumerates every record through Form_PlayEmfRecord. That callback updates shared playback state
 * (pen, brush, font, mapping mode, origins, world offset and transform, the last path and image)
 * and emits entities through helpers. The helpers reuse one DXFData buffer, flip Y against Height
 * and add worldOffset when a translation is active.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO;
using CADImport.Export.SimpleCADtoDXF;
using System.Collections;
using MetaRecords;
using MetafileHeader = MetaRecords.MetafileHeader;

namespace CADImport.Export.MetaExport
{
	/// <summary>
	/// Plays metafile records and converts them into DXF entities.
	/// </summary>
	public class MetaForm : IDisposable
	{
		// Visual
		static Bitmap GraphicHelper = new Bitmap( 1, 1 );

		/// <summary>
		/// Built once in each constructor, so the same delegate instance is both added and removed
		/// by the OnPaint methods; a new delegate would not unsubscribe the old one.
		/// </summary>
		PaintEventHandler PaintEventHandler;
		/// <summary>
		/// The metafile that is recorded into, painted and converted. Free and Dispose release it,
		/// and the ConvertToDXF overloads that clone it need it to be non-null.
		/// </summary>
		internal Metafile metafile;
		Graphics graphics;
		string emfName;

		/// <summary>
		/// Set only by the parameterless constructor. The file-based constructor leaves it null,
		/// which makes SaveFromStream return false.
		/// </summary>
		public MemoryStream mfStream;
		/// <summary>
		/// Recreated by Convert_EMF_Records on every conversion, so entities from an earlier run
		/// are not carried into the next file.
		/// </summary>
		internal DXFExport dxfExport;
		/// <summary>
		/// A single scratch buffer that every helper clears, fills and hands to dxfExport. It holds
		/// no state between entities, and a helper must set every field it needs after calling
		/// Clear.
		/// </summary>
		internal DXFData dxfData;

		/// <summary>
		/// Taken from the last EMF+ pen object record (a float at offset 16) and copied into
		/// dxfData.thickness for lines, rectangles, arcs and ellipses.
		/// </summary>
		internal float penWidth;
		int Width;
		/// <summary>
		/// DXF Y grows upward while metafile Y grows downward, so each helper maps y to -y +
		/// Height; with Height 100, y 30 becomes 70.
		/// </summary>
		internal int Height;
		byte PenStyle;
		/// <summary>
		/// Set by a TranslateWorldTransform record and cleared by ResetWorldTransform. While it is
		/// true, the helpers add worldOffset to every emitted coordinate.
		/// </summary>
		bool TransByWorldTransform;
		/// <summary>
		/// Rotation in degrees from the last EMF+ RotateWorldTransform record, cleared at
		/// EndContainer. Only Set_DrawString uses it, to rotate the text anchor and the text angle.
		/// </summary>
		float RotateWorldTransform;
		int containerStackIndex;
		/// <summary>
		/// Recomputed from the flags of each record before dispatch, so a reader only sees the
		/// value that belongs to the record being played.
		/// </summary>
		bool flag_16bit;
		int brushType;
		/// <summary>
		/// Filled by an EMF+ Object record of type Path and consumed by the next FillPath or
		/// DrawPath record, which names no path of its own here.
		/// </summary>
		PathObject pathRecord;
		/// <summary>
		/// Reused for every image. It is disposed before each new image object is split into it,
		/// and disposed once more in Dispose.
		/// </summary>
		DrawImageRecord imageRecord = new DrawImageRecord();

		/// <summary>
		/// Source and destination rectangles from the last BeginContainer record; they are stored
		/// for the record helper classes and are not used by the drawing code in this class.
		/// </summary>
		internal float containerSrcX;
		internal float containerDestX;
		internal float containerSrcY;
		internal float containerDestY;
		internal float containerSrcWidth;
		internal float containerDestWidth;
		internal float containerSrcHeight;
		internal float containerDestHeight;
		/// <summary>
		/// Last EMF SetROP2 mode; it is stored only and does not affect how entities are emitted
		/// here.
		/// </summary>
		Rop2Mode currRop2Mode;
		/// <summary>
		/// Viewport extent from SetViewportExtEx. It is the numerator for the isotropic and
		/// anisotropic scaling in ScaleWidthToDxf and ScaleHeightToDxf, and the denominator in
		/// UnscaleX and UnscaleY.
		/// </summary>
		Point viewportExtEx;

		/// <summary>
		/// These GDI-style fields are internal so the record helper classes that receive this
		/// object can read them; the EMF branches of Form_PlayEmfRecord update them.
		/// </summary>
		internal int backgroundMode;
		internal Point windowExtent;
		internal Point currentPosition;
		internal int textColor;
		internal Point viewportOrigin;
		internal Point windowOrigin;
		internal int mapMode;
		internal int textAlign;
		internal int stretchBltMode;
		internal PointF worldOffset = PointF.Empty;

		/// <summary>
		/// Replaced by the Header record. Its bounds and DPI feed every coordinate conversion, so
		/// records played before it use the defaults of a new MetafileHeader.
		/// </summary>
		internal MetafileHeader metafileHeader = new MetafileHeader();
		/// <summary>
		/// Objects created by EMF records, keyed by their Id; the first object with a given Id is
		/// kept and later ones are ignored.
		/// </summary>
		internal SortedList objectTable = new SortedList();
		internal FontInfo currentFont = RecordReader.MonospaceFont;
		internal BrushInfo currentBrush = new BrushInfo();
		internal PenInfo currentPen = new PenInfo();
		/// <summary>
		/// Six-element affine transform. Elements 0 and 3 scale X and Y, and elements 4 and 5
		/// translate, in the conversion methods.
		/// </summary>
		internal TransformData worldTransform = new TransformData();

		/// <summary>
		/// Free native resources
		/// </summary>
		public void Dispose()
		{
			// Each resource is disposed only if present, so Dispose can follow Free or a
			// constructor that left mfStream null.
			if( mfStream != null ) mfStream.Dispose();
			if( graphics != null ) graphics.Dispose();
			if( metafile != null ) metafile.Dispose();
			if( imageRecord != null ) imageRecord.Dispose();
		}

		public DXFExport Exporter => dxfExport;

        /// <summary>
        /// Returns the cached Graphics, creating one from the metafile only when none exists and a
        /// metafile is still present; after Dispose the disposed instance is still returned.
        /// </summary>
        public Graphics Graphics
		{
			get
			{
				if( graphics == null && metafile != null ) graphics = System.Drawing.Graphics.FromImage( metafile );
				return graphics;
			}
		}

		public string FileName => emfName;

        /// <summary>
        /// The default recording type is EmfPlusOnly.
        /// </summary>
        public MetaForm() : this ( EmfType.EmfPlusOnly )
		{

		}

		/// <summary>
		/// Records into an in-memory stream. A device context borrowed from a 1x1 bitmap gives the
		/// metafile its reference device and is released before that bitmap's Graphics is disposed,
		/// as GetHdc requires.
		/// </summary>
		public MetaForm( EmfType mfType)
		{
			// -1 falls to the default branch of SetHatchStyle, which gives hatch style 0 until a
			// brush record sets another value.
			currentPen.fij = -1;
			mfStream = new MemoryStream();
			Graphics gr = Graphics.FromImage( GraphicHelper );
			IntPtr Graph = gr.GetHdc();
			metafile = new Metafile( mfStream, Graph, mfType );
			gr.ReleaseHdc( Graph );
			gr.Dispose();
			// A separate Graphics on the metafile is what callers draw with to fill the recording.
			graphics = System.Drawing.Graphics.FromImage( metafile );
			emfName = string.Empty;
			PaintEventHandler = new PaintEventHandler( Form_OnPaint );
		}

		/// <summary>
		/// Same as the four-argument form with EmfPlusOnly.
		/// </summary>
		public MetaForm( string name, int width, int height ) : this ( name, width, height, EmfType.EmfPlusOnly)
		{
		}

		public MetaForm( string name, int width, int height, EmfType emfType)
		{
			currentPen.fij = -1;
			Graphics gr = Graphics.FromImage( GraphicHelper );
			IntPtr Graph = gr.GetHdc();
			// Records straight to the file at name, with a frame of width by height pixels;
			// mfStream stays null, so SaveFromStream is unavailable for this instance.
			metafile = new Metafile( name, Graph, new Rectangle( 0, 0, width, height ), MetafileFrameUnit.Pixel, emfType);
			gr.ReleaseHdc( Graph );
			gr.Dispose();
			graphics = System.Drawing.Graphics.FromImage( metafile );
			emfName = name;
			PaintEventHandler = new PaintEventHandler( Form_OnPaint );
		}

		/// <summary>
		/// Removing the handler and invalidating makes the control repaint at once without the
		/// metafile.
		/// </summary>
		public void RemoveDrawMetaFormToOnPaint(System.Windows.Forms.Control control)
		{
			control.Paint -= PaintEventHandler;
			control.Invalidate();
		}

		/// <summary>
		/// Form derives from Control; this overload behaves exactly like the Control one.
		/// </summary>
		public void RemoveDrawMetaFormToOnPaint(System.Windows.Forms.Form control)
		{
			control.Paint -= PaintEventHandler;
			control.Invalidate();
		}
		
		/// <summary>
		/// Subscribes the shared handler and forces a repaint so the metafile appears at once.
		/// Adding twice subscribes twice.
		/// </summary>
		public void AddDrawMetaFormToOnPaint(System.Windows.Forms.Control control)
		{
			control.Paint += PaintEventHandler;
			control.Invalidate();
		}

		public void AddDrawMetaFormToOnPaint(System.Windows.Forms.Form control)
		{
			control.Paint += PaintEventHandler;
			control.Invalidate();
		}

		/// <summary>
		/// Drops the metafile and all stored objects but keeps graphics and mfStream; later
		/// conversions that clone metafile must not follow this.
		/// </summary>
		public void Free()
		{
			if(metafile != null)
				metafile.Dispose();
			metafile = null;
			objectTable.Clear();
		}

		/// <summary>
		/// Draws the metafile at the control's origin at its own size, and does nothing once Free
		/// has cleared it.
		/// </summary>
		private void Form_OnPaint( object sender, PaintEventArgs e )
		{
			if( metafile == null )
				return;
			e.Graphics.DrawImage( metafile, 0, 0 );
		}

		#region Set Records
		/// <summary>
		/// The three setters swap the current object references; they are used by record helpers
		/// such as RecordUtils.GetSelectObject.
		/// </summary>
		internal void SetFontRecord(FontInfo font)
		{
            currentFont = font;
		}

		internal void SetBrushRecord(BrushInfo brush)
		{
            currentBrush = brush;
		}

		internal void SetPenRecord(PenInfo pen)
		{
            currentPen = pen;
		}
		#endregion

		/// <summary>
		/// Callback for each enumerated record. It copies the unmanaged record bytes into a managed
		/// array, dispatches on the record type and returns true on every path, so enumeration runs
		/// to the end. Any exception from a malformed record is swallowed and that record is
		/// skipped.
		/// </summary>
		bool Form_PlayEmfRecord(EmfPlusRecordType recordType, int flags, int recordDataSize, IntPtr recordData, PlayRecordCallback callbackData)
		{
			TypeObject typeObject;
			try
			{
  				byte[] data = new byte[recordDataSize];
				// When recordData is IntPtr.Zero the array stays all zeros of recordDataSize
				// length, so readers see zeros rather than failing on the copy.
				if( recordData !=  IntPtr.Zero ) System.Runtime.InteropServices.Marshal.Copy( recordData, data, 0, recordDataSize );
				// Only the top four flag bits are compared; the values 4 and 12 select the 16-bit
				// integer coordinate layout used by the flag_16bit branches of the drawing
				// helpers.
				if( flags >> 12 == 4 || flags >> 12 == 12 ) flag_16bit = true;
				else flag_16bit = false;
				switch( recordType )
				{
					case EmfPlusRecordType.Object:
						// The object kind comes from the flags, decoded by GetTypeObject with the
						// argument 8; the record body is then read by the matching reader.
						typeObject = RecordDataReader.GetTypeObject( flags, 8 );
						switch( typeObject )
						{
							case TypeObject.Font:
								currentFont = FontRecordReader.ReadRecord( data, EmfTypeRecords.EmfPlus );
								break;
							case TypeObject.Brush:
								// The brush type is read at offset 4. Type 0 stores a colour and
								// clears fii; type 1 also stores the style integer read at offset
								// 8 into fij and fii, and reads its colour at offset 12.
								brushType = RecordDataReader.GetInt32Value( data, 4 );
								switch( brushType )
								{
									case 0:
										currentPen.fik = RecordUtils.ReadColor( data, EmfTypeRecords.EmfPlus, 8 );
										currentPen.fii = -1;
										break;
									case 1:
										currentPen.fij = RecordDataReader.GetInt32Value( data, 8 );
										currentPen.fii = currentPen.fij;
										currentPen.fik = RecordUtils.ReadColor( data, EmfTypeRecords.EmfPlus, 12 );
										break;
								}
								break;
							case TypeObject.Pen:
								// Pen width is read at offset 16. SplitPenData starts from the
								// integer at offset 8 and returns where the embedded brush begins,
								// and the brush colour found there becomes currentBrush.fin.
								penWidth = RecordDataReader.GetSingleValue( data, 16 );
                                int brushOffset = RecordDataReader.SplitPenData( data, RecordDataReader.GetInt32Value( data, 8) );
								currentBrush.fin = RecordDataReader.SplitBrushData( data, brushOffset );
								break;
							case TypeObject.Path:
								Set_Path( data );
 								break;
							case TypeObject.Image:
								// Releases the previous image's resources before the shared record
								// is refilled.
								imageRecord.Dispose();
								imageRecord.SplitImageData( data );
 								break;
						}
						break;
					case EmfPlusRecordType.TranslateWorldTransform:
						Set_TranslateWorldTransform( data );
						break;
					case EmfPlusRecordType.RotateWorldTransform:
						RotateWorldTransform = BitConverter.ToSingle( data, 0 );
						break;
					case EmfPlusRecordType.BeginContainer:
						Set_Container( data );
						break;
					case EmfPlusRecordType.EndContainer:
						// Ending a container also cancels any rotation, so text after it is drawn
						// unrotated.
						RotateWorldTransform = 0;
						End_Container( data );
						break;
					case EmfPlusRecordType.ResetWorldTransform:
						TransByWorldTransform = false;
						break;
					case EmfPlusRecordType.DrawArc:
						Set_DrawArc( data );
						break;
					case EmfPlusRecordType.FillEllipse:
						// Fill records carry a brush or colour in their first 4 bytes, so the
						// rectangle starts at offset 4. fij is reset afterwards so a hatch style
						// does not carry into the next fill.
						Set_DrawEllipse( data, 4, true, flags );
						currentPen.fij = -1;
						break;
					case EmfPlusRecordType.DrawEllipse:
						Set_DrawEllipse( data, 0, false, flags );
						break;
					case EmfPlusRecordType.FillRects:
						// After FillRects, FillPolygon and FillEllipse, fij returns to -1 for the
						// same reason.
						Set_FillRectangles( data, true, flags );
						currentPen.fij = -1;
						break;
					case EmfPlusRecordType.DrawLines:
						Set_PolyLine( data );
						break;
					case EmfPlusRecordType.DrawRects:
						Set_FillRectangles( data, false, flags );
						break;
					case EmfPlusRecordType.DrawString:
						Set_DrawString( data );
						break;
					case EmfPlusRecordType.FillPolygon:
						Set_PolyPolygon( data, true, flags );
						currentPen.fij = -1;
						break;
					case EmfPlusRecordType.DrawBeziers:
						Set_PolyBezier( data, false );
						break;
					case EmfPlusRecordType.FillPath:
						// FillPath and DrawPath use the path from the last Path object record.
						// With none yet, pathRecord is null, the helper throws and the catch skips
						// the record.
						Set_FillPath( pathRecord );
						break;
					case EmfPlusRecordType.DrawPath:
						SplitPath( pathRecord );
						break;
					case EmfPlusRecordType.Clear:
						// The Clear colour is stored in currentPen.fik; no entity is emitted for
						// it.
						currentPen.fik = RecordUtils.ReadColor( data, EmfTypeRecords.EmfPlus, 0 );
						break;
					case EmfPlusRecordType.DrawImage:
						imageRecord.AddToDXF( data, EmfTypeRecords.EmfPlus );
						break;
					case EmfPlusRecordType.EmfSelectObject:
						// Selecting an object is handed to RecordUtils, which receives this
						// instance and can change the current pen, brush or font through the
						// setters.
						RecordUtils.GetSelectObject( data, this, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfSetROP2:
						currRop2Mode = RecordUtils.GetRop2Mode(data);
						break;
					case EmfPlusRecordType.EmfSetBkMode:
						backgroundMode = RecordReader.ReadInt16( data, 0 );
						break;
					case EmfPlusRecordType.Header:
						// Read from the embedded EMF header. Its bounds offset and DPI are used by
						// every later coordinate conversion.
						metafileHeader = RecordUtils.GetHeader( data, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfSetWindowOrgEx:
						windowOrigin = RecordUtils.GetWindowOrgRecord( data, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfSetWindowExtEx:
						windowExtent = RecordUtils.GetWindowExtentRecord( data, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfSetViewportExtEx:
						viewportExtEx = RecordUtils.GetViewportExtEx( data );
						break;
					case EmfPlusRecordType.EmfSetViewportOrgEx:
						viewportOrigin = RecordUtils.GetViewportExtEx( data );
						break;
					case EmfPlusRecordType.EmfMoveToEx:
						currentPosition = PointRecordReader.ReadRecord( data, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfLineTo:
						// LineTo draws from the stored current position and then moves that
						// position to the end point, so consecutive LineTo records join into a
						// chain.
						Point toR = PointRecordHelper.ReadRecord( data, EmfTypeRecords.Emf );
						AddLineSegment( currentPosition, toR );
						currentPosition = toR;
						break;
					case EmfPlusRecordType.EmfCreatePen:
						// Created objects are stored by Id in objectTable through AddRecordObject;
						// a duplicate Id is not replaced.
						BrushInfo penRecord = DxfRecordReader.ReadRecord( data, this, EmfTypeRecords.Emf );
						AddRecordObject( penRecord );
						break;
					case EmfPlusRecordType.EmfCreateBrushIndirect:
						PenInfo brushRecord = ShapeRecordReader.ReadRecord( data, this, EmfTypeRecords.Emf );
						AddRecordObject( brushRecord );
						break;
					case EmfPlusRecordType.EmfPolyline:
						// Each EMF geometry record is decoded and emitted by its own record class;
						// the boolean argument selects the 16-bit point layout.
						PointListRecord psr = new PointListRecord( false );
						psr.AddToDXF( this, data, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfPolyline16:
						PointListRecord psrB = new PointListRecord( true );
						psrB.AddToDXF( this, data, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfPolyBezierTo16:
						// The two booleans pick the 16-bit layout and the "To" form that starts
						// from the current position.
						PolyBezierRecord psrS = new PolyBezierRecord( true, true );
						psrS.AddToDXF( this, data, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfPolyBezier:
						PolyBezierRecord psrN = new PolyBezierRecord( false, false );
						psrN.AddToDXF( this, data, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfPolyBezier16:
						PolyBezierRecord psrE = new PolyBezierRecord( true, false );
						psrE.AddToDXF( this, data, EmfTypeRecords.Emf );
						break;
						case EmfPlusRecordType.EmfPolyBezierTo:
						PolyBezierRecord psrG = new PolyBezierRecord( false, true );
						psrG.AddToDXF( this, data, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfExtTextOutW:
						TextRecord psrU = new TextRecord( true );
						psrU.AddToDXF( this, data, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfPolyTextOutA:
						TextRecord psrA = new TextRecord( false );
						psrA.AddToDXF( this, data, EmfTypeRecords.Emf );
						break;
						case EmfPlusRecordType.EmfPolyLineTo:
						PolyLineRecord psrL = new PolyLineRecord( false );
						psrL.AddToDXF( this, data, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfPolylineTo16:
						PolyLineRecord psrI = new PolyLineRecord( true );
						psrI.AddToDXF( this, data, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfPolyPolyline:
						PolyPolygonRecord psrP = new PolyPolygonRecord( false );
						psrP.AddToDXF( this, data, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfPolyPolyline16:
						PolyPolygonRecord psrPs = new PolyPolygonRecord( true );
						psrPs.AddToDXF( this, data, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfPolygon:
						HatchRecord psrPg = new HatchRecord( false );
						psrPg.AddToDXF( this, data, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfPolygon16:
						HatchRecord psrPm = new HatchRecord( true );
						psrPm.AddToDXF( this, data, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfSetTextColor:
						textColor = RecordUtils.ReadColor( data, EmfTypeRecords.Emf, 0 );
						break;
					case EmfPlusRecordType.EmfSetMapMode:
						mapMode = RecordReader.ReadInt16( data, 0 );
						break;
					case EmfPlusRecordType.EmfExtCreateFontIndirect:
						FontInfo fontRecord = FontRecordReader.ReadRecord( data, EmfTypeRecords.Emf );
						AddRecordObject( fontRecord );
						break;
					case EmfPlusRecordType.EmfSetTextAlign:
						textAlign = RecordUtils.GetTextAligment( data, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfModifyWorldTransform:
                        worldTransform = TransformRecordReader.ReadRecord(data, EmfTypeRecords.Emf);
						break;
					case EmfPlusRecordType.EmfSetWorldTransform:
						worldTransform = TransformRecordReader.ReadRecord(data, EmfTypeRecords.Emf);
						break;
					case EmfPlusRecordType.EmfSetStretchBltMode:
						stretchBltMode = RecordUtils.GetStretchBltMode( data, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfPolyDraw:
						PolyBezierRecord2 psrD = new PolyBezierRecord2( false );
						psrD.AddToDXF( data, this, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfPolyDraw16:
						PolyBezierRecord2 psrDe = new PolyBezierRecord2( true );
						psrDe.AddToDXF( data, this, EmfTypeRecords.Emf );
						break;
					case EmfPlusRecordType.EmfRectangle:
						RectangleRecord psrRec = new RectangleRecord();
						psrRec.AddToDXF( data, this, EmfTypeRecords.Emf );
						break;
					// Deleted objects stay in objectTable; the record is accepted without changes.
					case EmfPlusRecordType.EmfDeleteObject:
						break;
					default:
						// Unhandled record types return at once without touching state.
						return true;
				}
			}
			catch
			{
			}
			return true;
		}

		#region Addition Records
		/// <summary>
		/// Returns false for a null record or an Id already present, so the first object with a
		/// given Id wins.
		/// </summary>
		bool AddRecordObject( ObjectRecord record )
		{
			if(record == null) return false;
			if( objectTable.ContainsKey( record.Id ) ) return false;
			objectTable.Add( record.Id, record );
			return true;
		}
		#endregion

		#region Convert worldspace point to deviceSpace point
		/// <summary>
		/// Maps a logical X to DXF space: subtract the window origin, scale by map mode and
		/// transform, then add the transform translation and the viewport origin and subtract the
		/// header bounds. In pixel mode with identity scale, window origin 100, translation 10,
		/// viewport origin 5 and bounds X 20, input 150 gives 50, 60, 65 and then 45.
		/// </summary>
		internal int ToDocumentX( int oldY )
		{
			int newY = oldY;
			newY -= windowOrigin.X;
			newY = ScaleWidthToDxf( newY );
			newY += (int)worldTransform.xform[ 4 ];
			newY += viewportOrigin.X;
			newY -= metafileHeader.m_bounds.X;
			return newY;
		}
		
		/// <summary>
		/// Same pipeline on the Y axis, using xform[5], the Y origins and the header bounds Y.
		/// </summary>
		internal int ToDocumentY( int oldY )
		{
			int newY = oldY;
			newY -= windowOrigin.Y;
			newY = ScaleHeightToDxf( newY );
			newY += (int)worldTransform.xform[ 5 ];
			newY += viewportOrigin.Y;
			newY -= metafileHeader.m_bounds.Y;
			return newY;
		}

		/// <summary>
		/// Integer arithmetic that multiplies before dividing, so precision is kept but large
		/// inputs can overflow. In LoEnglish at 96 DPI, 250 becomes 250*96/100 = 240. The result is
		/// then scaled by xform[0] and truncated.
		/// </summary>
		internal int ScaleWidthToDxf( int oldX )
		{
			int newX = oldX;

			switch( mapMode )
			{
				case 4: // LoEnglish
					newX = newX * metafileHeader.m_dpiX / 100;
					break;
				case 5: // hiEnglish
					newX = newX * metafileHeader.m_dpiX / 1000;
					break;
				case 2: // LoMetric
					newX = newX * metafileHeader.m_dpiX / 254;
					break;
				case 3: // hiMetric
					newX = newX * metafileHeader.m_dpiX / 2540;
					break;
				case 6: // Twips
					newX = newX * metafileHeader.m_dpiX / 1440;
					break;
				case 8: // ANISOTROPIC 
					// The anisotropic case divides in float and then truncates; the isotropic case
					// below divides in integers. A window extent of 0 makes the integer form
					// throw.
					newX = (int)((float)(newX * viewportExtEx.X) / windowExtent.X) ;
					break;
				case 7: // ISOTROPIC
					newX = newX * viewportExtEx.X / windowExtent.X;
					break;
				default: // case 1: // Text - similar with Pixel
					break;
			}

			return (int)( newX * worldTransform.xform[0] );
		}

		/// <summary>
		/// The metric and English modes negate the product, flipping Y for these modes. In LoMetric
		/// at 96 DPI, 127 becomes -(127*96)/254 = -48, and the result is then scaled by xform[3].
		/// </summary>
		internal int ScaleHeightToDxf( int oldY )
		{
			int newY = oldY;

			switch( mapMode )
			{
				case 4: // LoEnglish
					newY = -(newY * metafileHeader.m_dpiY) / 100;
					break;
				case 5: // hiEnglish
					newY = -(newY * metafileHeader.m_dpiY) / 1000;
					break;
				case 2: // LoMetric
					newY = -(newY * metafileHeader.m_dpiY) / 254;
					break;
				case 3: // hiMetric
					newY = -(newY * metafileHeader.m_dpiY) / 2540;
					break;
				case 6: // Twips
					newY = -(newY * metafileHeader.m_dpiY) / 1440;
					break;
				case 8: // ANISOTROPIC
					newY = newY * viewportExtEx.Y / windowExtent.Y;
					break;
				case 7: // ISOTROPIC
					newY = newY * viewportExtEx.X / windowExtent.X;
					break;
				default: // case 1: // Text - similar with Pixel
					break;
			}

			return (int)( newY * worldTransform.xform[3] );
		}

		#endregion

		#region Convert devicespace point to worldSpace point

		internal int UnscaleX( int oldX )
		{
			int newX = oldX;
			newX += metafileHeader.m_bounds.X;
			newX -= viewportOrigin.X;
			switch( mapMode )
			{
				case 4: // LoEnglish
					newX = newX * 100 / metafileHeader.m_dpiX;
					break;
				case 5: // hiEnglish
					newX = newX * 1000 / metafileHeader.m_dpiX;
					break;
				case 2: // LoMetric
					newX = newX * 254 / metafileHeader.m_dpiX;
					break;
				case 3: // hiMetric
					newX = newX * 2540 / metafileHeader.m_dpiX;
					break;
				case 6: // Twips
					newX = newX * 1440 / metafileHeader.m_dpiX;
					break;
				case 8: // ANISOTROPIC 
					newX = newX * windowExtent.X / viewportExtEx.X;
					break;
				case 7: // ISOTROPIC
					newX = newX * windowExtent.X / viewportExtEx.X;
					break;
				default: // case 1: // Text - similar with Pixel
					break;
			}
			return (int)( newX / worldTransform.xform[0] ) + windowOrigin.X;
		}

		/// <summary>
		/// Y counterpart of UnscaleX, dividing by xform[3]. The metric and English cases here do
		/// not negate.
		/// </summary>
		internal int UnscaleY( int oldY )
		{
			int newY = oldY;
			newY += metafileHeader.m_bounds.Y;
			newY -= viewportOrigin.Y;
			switch( mapMode )
			{
				case 4: // LoEnglish
					newY = newY * 100 / metafileHeader.m_dpiY;
					break;
				case 5: // hiEnglish
					newY = newY * 1000 / metafileHeader.m_dpiY;
					break;
				case 2: // LoMetric
					newY = newY * 254 / metafileHeader.m_dpiY;
					break;
				case 3: // hiMetric
					newY = newY * 2540 / metafileHeader.m_dpiY;
					break;
				case 6: // Twips
					newY = newY * 1440 / metafileHeader.m_dpiY;
					break;
				case 8: // ANISOTROPIC
					newY = newY * windowExtent.Y / viewportExtEx.Y;
					break;
				case 7: // ISOTROPIC
					newY = newY * windowExtent.X / viewportExtEx.X;
					break;
				default: // case 1: // Text - similar with Pixel
					break;
			}
			return (int)( newY / worldTransform.xform[3] ) + windowOrigin.Y;
		}

		#endregion

		#region Container sets
		/// <summary>
		/// Mode 1 resets to identity, and modes 2 and 3 pre- or post-multiply by xForm; any other
		/// mode leaves the transform unchanged.
		/// </summary>
		internal void SetWorldTransform( int mode, float[] xForm )
		{
			switch( mode )
			{
				case 0x00000001: //MWT_IDENTITY
					worldTransform.xform = new float[] { 1,0,0,1,0,0};
 					break;
				case 0x00000002: //MWT_LEFTMULTIPLY:
					worldTransform.xform = MultiplyTransform( xForm, worldTransform.xform );
					break;
				case 0x00000003: //MWT_RIGHTMULTIPLY
					worldTransform.xform = MultiplyTransform( worldTransform.xform, xForm );
					break;
			}
		}

		/// <summary>
		/// Multiplies two affine transforms held as [m11, m12, m21, m22, dx, dy], dest first and
		/// then t. Translation (5,0) times a uniform scale of 2 gives [2,0,0,2,10,0], since the
		/// translation is scaled too.
		/// </summary>
		float[] MultiplyTransform( float[] dest, float[] t )
		{
			float[] resTransform = new float[] { dest[0] * t[0] + dest[1] * t[2], 0,
												 dest[2] * t[0] + dest[3] * t[2], 0,
												 dest[4] * t[0] + dest[5] * t[2] + 1 * t[4], 0 };
			resTransform[1] = dest[0] * t[1] + dest[1] * t[3];
			resTransform[3] = dest[2] * t[1] + dest[3] * t[3];
			resTransform[5] = dest[4] * t[1] + dest[5] * t[3] + 1 * t[5];
			return resTransform;
		}
		#endregion

		#region  Set Functions for Records
		/// <summary>
		/// Reads eight floats (the source and destination rectangles) and then the stack index at
		/// offset 32, so the record needs at least 36 bytes.
		/// </summary>
		private void Set_Container( byte[] data )
        {
            containerSrcX = RecordDataReader.GetSingleValue(data, 0);
            containerSrcY = RecordDataReader.GetSingleValue(data, 4);
            containerSrcWidth = RecordDataReader.GetSingleValue(data, 8);
            containerSrcHeight = RecordDataReader.GetSingleValue(data, 12);
            containerDestX = RecordDataReader.GetSingleValue(data, 16);
            containerDestY = RecordDataReader.GetSingleValue(data, 20);
            containerDestWidth = RecordDataReader.GetSingleValue(data, 24);
            containerDestHeight = RecordDataReader.GetSingleValue(data, 28);
            containerStackIndex = RecordDataReader.GetInt32Value(data, 32);
    }

        private void End_Container( byte[] data )
        {
			// Only the stack index is taken; no earlier transform or offset is restored here.
			containerStackIndex = BitConverter.ToInt32( data, 0 );
		}

		/// <summary>
		/// The translation replaces the previous offset instead of adding to it.
		/// </summary>
		private void Set_TranslateWorldTransform( byte[] data )
		{
			TransByWorldTransform = true;
			worldOffset.X = RecordDataReader.GetSingleValue( data, 0 );
			worldOffset.Y = RecordDataReader.GetSingleValue( data, 4 );
		}

		/// <summary>
		/// Reads the point count at offset 4 and derives the point format from the flags at offset
		/// 8. Type 4 means 16-bit points of 4 bytes, and any other type means float pairs of 8
		/// bytes. Points start at offset 12, and the type bytes follow the last point. With 3 float
		/// points they sit at 12, 20 and 28, the loop ends at 36, and the types are read from 36 to
		/// 38.
		/// </summary>
		private void Set_Path( byte[] data )
		{
			int Count = RecordDataReader.GetInt32Value( data, 4 );

			int recType = RecordDataReader.GetTypeObjectInt( RecordDataReader.GetInt32Value( data, 8 ), 12 );
			bool Compressed = false;
			switch( recType )
			{
				case 2:
					break;
				case 4:
					Compressed = true;
					break;
				default:
					break;
			}
			int Offset;
			if( Compressed ) Offset = 4;
			else Offset = 8;

			pathRecord = new PathObject();
			float X, Y;
			int i;
			if( Compressed )
			{
				for( i = 12; i < Count * Offset + 12; i += 4 )
				{
					// Stops when the buffer runs short. i then marks where reading stopped, and
					// the type bytes are read from there.
					if( i + 2 >= data.Length ) break;
					X = RecordDataReader.GetInt16Value( data, i );
					Y = RecordDataReader.GetInt16Value( data, i + 2 );
					pathRecord.points.Add( new PointF( X, Y ) );
				}
			}
			else
			{
				for( i = 12; i < Count * Offset + 12; i += 8 )
				{
					if( i + 4 >= data.Length ) break;
					X = RecordDataReader.GetSingleValue( data, i );
					Y = RecordDataReader.GetSingleValue( data, i + 4 );
					pathRecord.points.Add( new PointF( X, Y ) );
				}
			}

			// The types array is indexed in step with points. SplitPath reads one type per point,
			// so both must have Count entries.
			pathRecord.pathTypes = new byte[Count];
			for( int j = 0; j < Count; j++ )
				pathRecord.pathTypes[ j ] = data[ i + j ];
		}

		/// <summary>
		/// Splits the path into subpaths: type 0 starts one, and each point joins the current one.
		/// The last line, Bezier or close type seen sets the subpath's kind. Types [0,1,1,129] give
		/// one four-point closed polyline. A path whose first type is not 0 leaves curData null,
		/// and the exception is absorbed by the record callback.
		/// </summary>
		private void SplitPath( PathObject Data )
		{
			if( Data.pathTypes.Length == 0 ) return;
			ArrayList res = new ArrayList();
			PathObject curData = null;
			for( int i = 0; i < Data.pathTypes.Length; i++ )
			{
				if( Data.pathTypes[ i ] == 0 )
				{
					if( curData != null ) res.Add( curData );
					curData = new PathObject();
					curData.points = new ArrayList();
				}

				curData.points.Add( Data.points[ i ] );

				if( Data.pathTypes[ i ] == 1 ) // LineType
					curData.type = ObjTypeRecord.objLine;
				else if( Data.pathTypes[ i ] == 3 ) // BezierType
					curData.type = ObjTypeRecord.objBezier;
				else if( Data.pathTypes[ i ] == 129 || Data.pathTypes[ i ] == 161 ) // CloseLineType
					curData.type = ObjTypeRecord.objCloseLine;
				else if( Data.pathTypes[ i ] == (0x3 | 0x80) || Data.pathTypes[ i ] == (0x3 | 0xA0) ) // CloseBezierType
					curData.type = ObjTypeRecord.objCloseBezier;

			}
			// Adds the last subpath, which no following type 0 closes.
			if( curData != null ) res.Add( curData );
			Set_DrawPath( res );
		}

        /// <summary>
        /// Emits each subpath. Lines become chained segments, Beziers go to BezierToDXF, and closed
        /// kinds add a closing segment from the last point. When compobj is not -1, the loop walks
        /// back through earlier subpaths while their compobj is not -1 and closes to the first
        /// point of the subpath index it last read.
        /// </summary>
        private void Set_DrawPath(ArrayList Data)
        {
            int curpoint, i;
            for (int count = 0; count < Data.Count; count++)
            {
                ObjTypeRecord type = ((PathObject)Data[count]).type;
                switch (type)
                {
                    case ObjTypeRecord.objCloseLine:
                        curpoint = ((PathObject)Data[count]).points.Count - 1;
                        for (i = 0; i <= curpoint; i++)
                        {
                            if (i < curpoint)
                                AddLineSegment((PointF)((PathObject)Data[count]).points[i], (PointF)((PathObject)Data[count]).points[i + 1]);
                        }
                        // After the loop i equals curpoint + 1, so this steps back to the last
                        // point, which starts the closing segment.
                        i--;
                        if (((PathObject)Data[count]).compobj != -1)
                        {
                            int firPOINT = ((PathObject)Data[count]).compobj;
                            int ind = count;
                            while (((PathObject)Data[ind]).compobj != -1)
                            {
                                firPOINT = ((PathObject)Data[ind]).compobj;
                                ind--;
                                if (ind < 0)
                                    break;
                            }
                            if (i <= curpoint)
                                AddLineSegment((PointF)((PathObject)Data[count]).points[i], (PointF)((PathObject)Data[firPOINT]).points[0]);
                        }
                        else
                            if (i <= curpoint)
                                AddLineSegment((PointF)((PathObject)Data[count]).points[i], (PointF)((PathObject)Data[count]).points[0]);
                        break;
                    case ObjTypeRecord.objLine:
                        curpoint = ((PathObject)Data[count]).points.Count - 1;
                        for (i = 0; i <= curpoint; i++)
                        {
                            if (i < curpoint)
                                AddLineSegment((PointF)((PathObject)Data[count]).points[i], (PointF)((PathObject)Data[count]).points[i + 1]);
                        }
                        break;
                    case ObjTypeRecord.objCloseBezier:
                        BezierToDXF(((PathObject)Data[count]).points);
                        curpoint = ((PathObject)Data[count]).points.Count - 1;
                        if (((PathObject)Data[count]).compobj != -1)
                        {
                            int firPOINT = ((PathObject)Data[count]).compobj;
                            int ind = count;
                            while (((PathObject)Data[ind]).compobj != -1)
                            {
                                firPOINT = ((PathObject)Data[ind]).compobj;
                                ind--;
                                if (ind < 0)
                                    break;
                            }
                            AddLineSegment((PointF)((PathObject)Data[count]).points[curpoint], (PointF)((PathObject)Data[firPOINT]).points[0]);
                        }
                        else
                            AddLineSegment((PointF)((PathObject)Data[count]).points[curpoint], (PointF)((PathObject)Data[count]).points[0]);
                        break;
                    case ObjTypeRecord.objBezier:
                        BezierToDXF(((PathObject)Data[count]).points);
                        break;
                }
            }
        }

        /// <summary>
        /// Single-subpath form of the same emission; closed kinds always close back to this
        /// subpath's own first point.
        /// </summary>
        private void Set_DrawPath( PathObject Data )
		{
			int curpoint, i;
			switch( Data.type )
			{
				case ObjTypeRecord.objCloseLine:
					curpoint = Data.points.Count - 1;
					for( i = 0; i <= curpoint; i++ )
					{
						if( i < curpoint )
							AddLineSegment( (PointF)Data.points[ i ], (PointF)Data.points[ i + 1 ] );
					}
					i--;
					if( i <= curpoint )
						AddLineSegment( (PointF)Data.points[ i ], (PointF)Data.points[ 0 ] );
					break;
				case ObjTypeRecord.objLine:
					curpoint = Data.points.Count - 1;
					for( i = 0; i <= curpoint; i++ )
					{
						if( i < curpoint )
							AddLineSegment( (PointF)Data.points[ i ], (PointF)Data.points[ i + 1 ] );
					}
					break;
				case ObjTypeRecord.objCloseBezier:
					BezierToDXF( Data.points );
					curpoint = Data.points.Count - 1;
					AddLineSegment( (PointF)Data.points[ curpoint ], (PointF)Data.points[ 0 ] );
					break;
				case ObjTypeRecord.objBezier:
					BezierToDXF( Data.points );
					break;
			}
		}

		/// <summary>
		/// Builds one hatch boundary from the path points, skipping a point equal to the one before
		/// it. Points (0,0),(0,0),(5,0) give two boundary vertices. The fill colour is the current
		/// brush, and SetHatchStyle(-1) gives style 0.
		/// </summary>
		private void Set_FillPath( PathObject Path )
		{
			dxfData.Clear();
			dxfData.count = 1;
			dxfData.points.Add( new ArrayList() );
			PointF pt, prevPT;
			prevPT = new PointF();
			for( int i = 0; i < Path.points.Count; i ++ )
			{
				pt = ( PointF ) Path.points[ i ];

				if( i > 0 && pt == prevPT )
				{
					continue;
				}
				prevPT = pt;

				DXFPoint p = new DXFPoint();
				p.X = pt.X;
				p.Y = -pt.Y + Height;
				p.Z = 0;
				if( TransByWorldTransform )
				{
					p.X += worldOffset.X;
					p.Y += worldOffset.Y;
				}
				( ( ArrayList ) dxfData.points[ 0 ] ).Add( p );
			}
			dxfData.color = currentBrush.fin;
			SetHatchStyle( -1 );
			dxfData.selfType = 0;
			dxfExport.AddHatch( dxfData );
		}
		
		/// <summary>
		/// Sends one Bezier control-point list with the brush colour. points is replaced with a new
		/// list so only these points are emitted, and count is set to the number of control points.
		/// </summary>
		private void BezierToDXF( ArrayList p )
		{
			dxfData.Clear();
			dxfData.count = p.Count;
			dxfData.color = currentBrush.fin;
			dxfData.points = new ArrayList();
			dxfData.points.Add( new ArrayList() );
			foreach( PointF pt in p )
			{
                DXFPoint p1 = new DXFPoint();
				p1.X = pt.X;
				p1.Y = -pt.Y + Height;
				p1.Z = 0;
				if( TransByWorldTransform )
				{
					p1.X += worldOffset.X;
					p1.Y += worldOffset.Y;
				}
				( ( ArrayList ) dxfData.points[ 0 ] ).Add( p1 );
			}
			dxfExport.AddPolyBezier( dxfData, 0 );
		}

		/// <summary>
		/// Flips Y and then adds the offset, so the offset acts in DXF space. With Height 100 and
		/// offset (5,5), From (10,30) becomes (15,75).
		/// </summary>
		internal void AddLineSegment( PointF From, PointF To )
		{
			dxfData.Clear();
			dxfData.color = currentBrush.fin;
			dxfData.point1.X = From.X;
			dxfData.point1.Y = -From.Y + Height;
			dxfData.point.X = To.X;
			dxfData.point.Y = -To.Y + Height;
			if( TransByWorldTransform )
			{
				dxfData.point1.X += worldOffset.X;
				dxfData.point1.Y += worldOffset.Y;
				dxfData.point.X += worldOffset.X;
				dxfData.point.Y += worldOffset.Y;
			}
			dxfExport.AddLine( dxfData );
		}

		/// <summary>
		/// Same as AddLineSegment but takes raw coordinates; Set_PolyLine uses it.
		/// </summary>
		void AddLineToDXF( float X1, float Y1, float X2, float Y2 )
		{
			dxfData.Clear();
			dxfData.color = currentBrush.fin;

			dxfData.point1.X = X1;
			dxfData.point1.Y = -Y1 + Height;
			dxfData.point.X = X2;
			dxfData.point.Y = -Y2 + Height;
			if( TransByWorldTransform )
			{
				dxfData.point1.X += worldOffset.X;
				dxfData.point1.Y += worldOffset.Y;
				dxfData.point.X += worldOffset.X;
				dxfData.point.Y += worldOffset.Y;
			}
			dxfExport.AddLine( dxfData );
		}

        /// <summary>
        /// Registers the line types that SetPathStyle names. In each pattern a positive value is a
        /// dash length and a negative one a gap, so _DASHDOT is dash 5, gap 2, dash 2, gap 2.
        /// </summary>
        private void SetLTNames()
        {
			dxfExport.fOffset = 50;
            dxfExport.AddLType("_SOLID", new float[] { 5, 0f });
            dxfExport.AddLType("_DASH", new float[] { 5, -2f });
            dxfExport.AddLType("_DOT", new float[] { 2, -2f });
            dxfExport.AddLType("_DASHDOT", new float[] { 5, -2f, 2f, -2f });
            dxfExport.AddLType("_DASHDOTDOT", new float[] { 5, -2f, 2f, -2f, 2f, -2f });

        }

		/// <summary>
		/// Replaces dxfData and places a red text entity near the drawing centre, sized a tenth of
		/// Height. With Width 800 and Height 600 the height is 60, X = 400 - 540 = -140 and Y = 300
		/// + 30 = 330.
		/// </summary>
		private void ShowWarning( String caption )
		{
			dxfData = new DXFData();
			dxfData.height = Height / 10;
			dxfData.rotation = 0;
			dxfData.point.X = Width / 2 - dxfData.height * 9;
			dxfData.point.Y = Height / 2 + dxfData.height/2;
			dxfData.color = 1;
			dxfData.text = caption;
			dxfExport.AddText( dxfData );
		}
		#endregion

		#region Record Set Functions for EMF
		/// <summary>
		/// The using block disposes the metafile it receives, which is why callers pass a clone or
		/// a freshly opened file. Width and Height must be set before enumeration because every Y
		/// flip uses Height.
		/// </summary>
		private void Convert_EMF_Records( Metafile metafile )
		{
			// 0. prepare DXF for generation
            dxfExport = new DXFExport();
			dxfData = new DXFData();
			SetLTNames();

			using( Metafile tempFile = metafile )
			{
				Width = tempFile.Width;
				Height = tempFile.Height;
				// A registration level below 1 adds one warning text to the drawing; otherwise an
				// empty ProductLevel adds a different one.
				if( Protection.registrationLevel < 1 )
				{
					ShowWarning( "CAD Import .NET - evaluation only" );
				}
				else if( Protection.ProductLevel == string.Empty )
				{
					ShowWarning("Enterprise license is required");
				}
				using( Graphics helper = Graphics.FromImage( GraphicHelper ) )
				{
					// Plays every record into a throwaway Graphics over the full Width by Height
					// pixel rectangle; the callback does the conversion, and the drawing target is
					// not used.
					MetafileRecords.EnumerateMetafile( helper, tempFile, new Point( 0, 0 ),
						new Rectangle( 0, 0, Width, Height ),
						GraphicsUnit.Pixel,
						new Graphics.EnumerateMetafileProc( Form_PlayEmfRecord ) );
				}
			}
		}

		/// <summary>
		/// Copies the recorded bytes to fName, creating or overwriting the file. It returns false
		/// when there is no memory stream (file-based constructor) or after Free.
		/// </summary>
		public bool SaveFromStream( string fName )
		{
			if( mfStream == null || metafile == null ) return false;
			FileStream fs = new FileStream( fName, FileMode.Create );
			mfStream.WriteTo( fs );
			fs.Close();
			return true;
		}

		/// <summary>
		/// A temporary in-memory instance serves only as the converter for an existing file and is
		/// disposed afterwards.
		/// </summary>
		public static bool Splitting( String inputFile, String outFileName )
		{
			using( MetaForm emfe = new MetaForm( ) )
			{
				return emfe.ConvertToDXF( inputFile, outFileName );
			}
		}

		public bool SplitingToStream( StringWriter stream )
		{
			// The clone is converted because Convert_EMF_Records disposes what it receives;
			// converting metafile itself would leave this instance unusable.
			Convert_EMF_Records( (Metafile)metafile.Clone() );
			dxfExport.SaveToStream( stream );
			return true;
		}

		public bool SplitingToStream( StringWriter stream, float unitSize )
		{
			Convert_EMF_Records( (Metafile)metafile.Clone() );
			// The unit size is set after conversion and before saving, so it applies to the
			// written output.
			dxfExport.UnitSize = unitSize;
			dxfExport.SaveToStream( stream );
			return true;
		}

		public bool ConvertToDXF()
		{
			// Saves through DXFExport.Save, which has no destination argument here.
			Convert_EMF_Records( (Metafile)metafile.Clone() );
			dxfExport.Save();
			return true;
		}

		public bool ConvertToDXF( String FileName )
		{
			Convert_EMF_Records( (Metafile)metafile.Clone() );
			dxfExport.SaveToFile( FileName );
			return true;
		}

		public bool ConvertToDXF( String FileName, float unitSize)
		{
			Convert_EMF_Records( (Metafile)metafile.Clone() );
			dxfExport.UnitSize = unitSize;
			dxfExport.SaveToFile( FileName );
			return true;
		}


		public bool ConvertToDXF( String fromFile, String outFileName )
		{
			// The default unit size is 1.
			return ConvertToDXF( fromFile, outFileName, 1 );
		}
		public bool ConvertToDXF(String fromFile, String outFileName, float unitSize)
		{
            dxfExport = new DXFExport();
			dxfData = new DXFData();
			SetLTNames();

			// The opened file is disposed inside Convert_EMF_Records, which also replaces the
			// exporter and data created just above.
			Convert_EMF_Records( MetafileRecords.Open( fromFile ) );
			if( outFileName == string.Empty )
			{
				// An empty output name reuses the input path with a .dxf extension, so in.emf
				// becomes in.dxf next to it.
				outFileName = Path.ChangeExtension( fromFile, ".dxf" );
			}
			dxfExport.UnitSize = unitSize;
			dxfExport.SaveToFile( outFileName );
			return true;
		}

		/// <summary>
		/// Reads two points at the given offset, 16-bit or float per the record flag. Here the
		/// offset is added in metafile space before the Y flip, so a positive worldOffset.Y moves
		/// the line down in DXF.
		/// </summary>
		private void Set_PointOffSet( byte[] data, byte offset )
		{
            float X1, Y1, X2, Y2;
			if( flag_16bit )
			{
				X1 = RecordDataReader.GetInt16Value( data, offset );
				Y1 = RecordDataReader.GetInt16Value( data, offset + 2 );
				X2 = RecordDataReader.GetInt16Value( data, offset + 4 );
				Y2 = RecordDataReader.GetInt16Value( data, offset + 6 );
			}
			else
			{
				X1 = RecordDataReader.GetSingleValue( data, offset );
				Y1 = RecordDataReader.GetSingleValue( data, offset + 4 );
				X2 = RecordDataReader.GetSingleValue( data, offset + 8 );
				Y2 = RecordDataReader.GetSingleValue( data, offset + 12 );
			}

			if( TransByWorldTransform )
			{
				X1 += worldOffset.X;
				Y1 += worldOffset.Y;
				X2 += worldOffset.X;
				Y2 += worldOffset.Y;
			}

			dxfData.Clear();
			dxfData.color = currentBrush.fin;
			SetPathStyle( PenStyle );
			dxfData.thickness = penWidth;
			dxfData.point1.X = X1;
			dxfData.point1.Y = -Y1 + Height;
			dxfData.point.X = X2;
			dxfData.point.Y = -Y2 + Height;
			dxfExport.AddLine( dxfData );
		}

		/// <summary>
		/// Fill records with top flag bits 8, 10 or 12 carry their colour at offset 0, and their
		/// rectangles start at offset 8; draw records start at offset 4. The loops run to the end
		/// of the buffer rather than to the stored count, stepping 8 bytes per 16-bit rectangle or
		/// 16 per float one.
		/// </summary>
		private void Set_FillRectangles(byte[] data, bool FillRect, int flags)
		{
			int offsetData = 4;
			if( FillRect )
			{
				switch( flags >> 12 )
				{
					case 8:
					case 12:
					case 10:
						currentBrush.fin = RecordUtils.ReadColor( data, EmfTypeRecords.EmfPlus, 0 );
						break;
				}
				offsetData = 8;
			}

			float x, y, w, h;
			if( flag_16bit )
			{
				for( int i = offsetData; i < data.Length; i += 8 )
				{
					x = RecordDataReader.GetInt16Value( data, i );
					y = RecordDataReader.GetInt16Value( data, i + 2 );
					w = RecordDataReader.GetInt16Value( data, i + 4 );
					h = RecordDataReader.GetInt16Value( data, i + 6 );
					if( TransByWorldTransform )
					{
						x += worldOffset.X;
						y += worldOffset.Y;
					}
					AddRectangle( x, y, w, h, FillRect );
				}
			}
			else
			{
				for( int i = offsetData; i < data.Length; i += 16 )
				{
					x = RecordDataReader.GetSingleValue( data, i );
					y = RecordDataReader.GetSingleValue( data, i + 4 );
					w = RecordDataReader.GetSingleValue( data, i + 8 );
					h = RecordDataReader.GetSingleValue( data, i + 12 );
					if( TransByWorldTransform )
					{
						x += worldOffset.X;
						y += worldOffset.Y;
					}
					AddRectangle( x, y, w, h, FillRect );
				}
			}
		}

		/// <summary>
		/// point is the top-left corner after the flip and point1 the opposite corner; x 10, y 20,
		/// w 30, h 40 and Height 100 give (10,80) and (40,40). A fill becomes a four-corner hatch
		/// boundary traced (10,80), (40,80), (40,40), (10,40).
		/// </summary>
		internal void AddRectangle( float x, float y, float w, float h, bool Filled )
		{
			dxfData.Clear();
			dxfData.color = currentBrush.fin;
			SetPathStyle( PenStyle );
			dxfData.thickness = penWidth;
			dxfData.point.X = x;
			dxfData.point.Y = -y + Height;
			dxfData.point1.X = w + x;
			dxfData.point1.Y = -h - y + Height;

			if( !Filled )
			{
				dxfExport.AddRectangle( dxfData );
			}
			else
			{
				dxfData.count = 1;
				dxfData.points.Add( new ArrayList() );
				DXFPoint p = new DXFPoint();
				p.X = dxfData.point.X;
				p.Y = dxfData.point.Y;
				p.Z = 0;
				( ( ArrayList ) dxfData.points[ 0 ] ).Add( p );
				p = new DXFPoint();
				p.X = dxfData.point1.X;
				p.Y = dxfData.point.Y;
				p.Z = 0;
				( ( ArrayList ) dxfData.points[ 0 ] ).Add( p );
				p = new DXFPoint();
				p.X = dxfData.point1.X;
				p.Y = dxfData.point1.Y;
				p.Z = 0;
				( ( ArrayList ) dxfData.points[ 0 ] ).Add( p );
				p = new DXFPoint();
				p.X = dxfData.point.X;
				p.Y = dxfData.point1.Y;
				p.Z = 0;
				( ( ArrayList ) dxfData.points[ 0 ] ).Add( p );
				SetHatchStyle( currentPen.fij );
				dxfData.selfType = 0;
				dxfExport.AddHatch( dxfData );
			}
		}

		/// <summary>
		/// Reads the colour at offset 0, the anchor floats at 12 and 16, and the character count
		/// from the single byte at 8, then reads that many UTF-16 units from offset 28. Character
		/// code 198 is written as the DXF sequence %%c.
		/// </summary>
		private void Set_DrawString(byte[] data)
		{
			float pX, pY;
			string text = "";
			currentBrush.fin = RecordUtils.ReadColor( data, EmfTypeRecords.EmfPlus, 0 );
			pX = RecordDataReader.GetSingleValue( data, 12 );
			pY = RecordDataReader.GetSingleValue( data, 16 );
			char symbol;
			int sInx = (int)data[ 8 ] * 2;
			for( int i = 0; i < sInx; i += 2 )
			{
				symbol = Convert.ToChar( RecordDataReader.GetInt16Value( data, 28 + i ) );
				if( symbol == 198 )
				{
					text += "%%c";
					continue;
				}
				text += symbol.ToString();
			}

			dxfData.Clear();
			// The rotation is negated because DXF angles and metafile angles turn in opposite
			// directions once Y is flipped. The anchor is rotated when there is a rotation.
			dxfData.rotation = -RotateWorldTransform;
			if( RotateWorldTransform == 0 )
			{
				dxfData.point.X = pX;
				dxfData.point.Y = pY;
			}
			else
			{
				DPoint pp = DPoint.Rotate( new DPoint( pX, pY, 0 ), RotateWorldTransform );
				dxfData.point = new DXFPoint( ( float ) pp.X, ( float ) pp.Y, ( float ) pp.Z );
			}
			if( TransByWorldTransform )
			{
				dxfData.point.X += worldOffset.X;
				dxfData.point.Y += worldOffset.Y;
			}
			dxfData.color = currentBrush.fin;
			dxfData.height = currentFont.text_size * 0.9f; 
			dxfData.text = text;
			ApplyTextStyle( currentFont.text_style );
			// Y is flipped last, after the rotation and the offset are applied in metafile space.
			dxfData.point.Y = -dxfData.point.Y + Height;
			dxfExport.AddMText( dxfData );
		}

		
		/// <summary>
		/// Wraps the text in MText codes. Style 1 sets bold and style 2 italic, and style 4 adds \L
		/// underline before the text. Font Arial, style 1 and text AB give {\fArial|i0|b1;AB}: the
		/// italic code comes first because it is prepended last.
		/// </summary>
		internal void ApplyTextStyle( int Style )
		{
			string fontName = currentFont.fontName.Replace( RecordReader.EmptyString, "" );

			string StyleText = dxfData.text;
			if( Style == 4 )
				StyleText = @"\L" + StyleText;
			StyleText = ";" + StyleText;
			if( Style == 1 ) StyleText = @"|b1" + StyleText;
			else StyleText = @"|b0" + StyleText;
			if( Style == 2 ) StyleText = @"|i1" + StyleText;
			else StyleText = @"|i0" + StyleText;
			StyleText = @"{\f" + fontName + @StyleText + "}";
			dxfData.text = StyleText;
		}

		/// <summary>
		/// Circular arc: the centre comes from the bounding box with radius width/2. X 10, Y 20,
		/// size 40 and Height 100 give centre (30,60) and radius 20. Angles are negated and swapped
		/// if needed, so start 0 and sweep 90 become -90 to 0 degrees.
		/// </summary>
		private void Set_DrawEllipse( float X, float Y, float width, float height, float startAngle, float sweepAngle )
		{
			dxfData.Clear();
			SetPathStyle( PenStyle );
			dxfData.thickness = penWidth;
			dxfData.color = currentBrush.fin;
			dxfData.point.X = X;
			dxfData.point.Y = -Y + Height;
			dxfData.point1.X = width + X;
			dxfData.point1.Y = -height - Y + Height;
			dxfData.radius = ( dxfData.point1.X - dxfData.point.X ) / 2;

			dxfData.point.Y -= dxfData.radius;
			dxfData.point1.Y -= dxfData.radius;
			dxfData.point.X += dxfData.radius;
			dxfData.point1.X += dxfData.radius;
			dxfData.endAngle = -startAngle;
			dxfData.startAngle = -sweepAngle - startAngle;
			if( dxfData.startAngle > dxfData.endAngle )
			{
				float t = dxfData.startAngle;
				dxfData.startAngle = dxfData.endAngle;
				dxfData.endAngle = t;
			}
			dxfData.selfType = 0;
			dxfExport.AddArc( dxfData );
		}

		/// <summary>
		/// Subtracts 360 until the value is no longer positive; 450 becomes 90 and then -270.
		/// </summary>
		public float Conversion_Angle( float Val )
		{
			while( Val > 0 )
			{
				Val = Val - 360;
			}
			return Val;
		}

		/// <summary>
		/// Start and sweep angles sit at offsets 0 and 4, and the rectangle follows. An equal width
		/// and height gives a circular arc; any other shape becomes an elliptical arc with selfType
		/// 1 and angles in radians.
		/// </summary>
		private void Set_DrawArc(byte[] data)
		{
			float ang1, ang2, X, Y, width, height;
			ang1 = RecordDataReader.GetSingleValue( data, 0 );
			ang2 = RecordDataReader.GetSingleValue( data, 4 );
			if( flag_16bit )
			{
				X = RecordDataReader.GetInt16Value( data, 8 );
				Y = RecordDataReader.GetInt16Value( data, 10 );
				width = RecordDataReader.GetInt16Value( data, 12 );
				height = RecordDataReader.GetInt16Value( data, 14 );
			}
			else
			{
				X = RecordDataReader.GetSingleValue( data, 8 );
				Y = RecordDataReader.GetSingleValue( data, 12 );
				width = RecordDataReader.GetSingleValue( data, 16 );
				height = RecordDataReader.GetSingleValue( data, 20 );
			}

			if( TransByWorldTransform )
			{
				X += worldOffset.X;
				Y += worldOffset.Y;
			}

			if( width == height )
			{
				Set_DrawEllipse( X, Y, width, height, ang1, ang2 );
			}
			else
			{
				dxfData.Clear();
				SetPathStyle( PenStyle );
				dxfData.color = currentBrush.fin;
				dxfData.thickness = penWidth;
				dxfData.point.X = X;
				dxfData.point.Y = -Y + Height;
				dxfData.point1.X = width + X;
				dxfData.point1.Y = -height - Y + Height;
				dxfData.radius = ( dxfData.point1.X - dxfData.point.X ) / 2;
				dxfData.point.Y -= dxfData.radius;
				dxfData.point1.Y -= dxfData.radius;
				dxfData.point.X += dxfData.radius;
				dxfData.point1.X += dxfData.radius;
				if( width > height )
				{
					dxfData.point.Y += ( width - height ) / 2;
					dxfData.point1.Y += ( width - height ) / 2;
				}
				else
				{
					dxfData.point.Y -= ( height - width ) / 2;
					dxfData.point1.Y -= ( height - width ) / 2;
				}

				// For positive sizes this leaves the centre in point, point1 = (width/2, 0) and
				// radius = -height/width. A 40 by 20 box gives (20,0) and -0.5.
				dxfData.point1.X = ( dxfData.point1.X - dxfData.point.X ) / 2;
				dxfData.point1.Y = ( dxfData.point1.Y - dxfData.point.Y ) / 2;

				if( dxfData.radius < dxfData.point1.Y )
				{
					dxfData.radius = dxfData.point1.Y;
				}
                dxfData.point1.X = dxfData.point1.X / dxfData.radius;
                dxfData.point1.Y = dxfData.point1.Y / dxfData.radius;
                
				if( dxfData.point1.X > dxfData.point1.Y )
				{
                    dxfData.point1.X = dxfData.radius;
					dxfData.radius = dxfData.point1.Y;
                    dxfData.point1.Y = 0;
				}
				else
				{
                    dxfData.point1.Y = dxfData.radius;
					dxfData.radius = dxfData.point1.X;
                    dxfData.point1.X = 0;
				}

				dxfData.selfType = 1;
				// Degrees are converted to radians, and the end angle is start plus sweep; unlike
				// the circular case they are not negated.
				dxfData.startAngle = ang1 * 0.017453292f;
				dxfData.endAngle = (ang2 + ang1) * 0.017453292f;
				dxfExport.AddArc( dxfData );
			}
		}

		/// <summary>
		/// Circle form: the radius is half the width. A fill becomes a hatch with selfType 1 over 0
		/// to 360 degrees, and an outline becomes a circle entity.
		/// </summary>
		private void Set_DrawEllipse(byte[] data, byte offset, bool Filled)
		{
			float X, Y, width, height;
			if( flag_16bit )
			{
				X = RecordDataReader.GetInt16Value( data, offset );
				Y = RecordDataReader.GetInt16Value( data, offset + 2 );
				width = RecordDataReader.GetInt16Value( data, offset + 4 );
				height = RecordDataReader.GetInt16Value( data, offset + 6 );
			}
			else
			{
				X = RecordDataReader.GetSingleValue( data, offset );
				Y = RecordDataReader.GetSingleValue( data, offset + 4 );
				width = RecordDataReader.GetSingleValue( data, offset + 8 );
				height = RecordDataReader.GetSingleValue( data, offset + 12 );
			}
			if( TransByWorldTransform )
			{
				X += worldOffset.X;
				Y += worldOffset.Y;
			}
			dxfData.Clear();
			dxfData.color = currentBrush.fin; 
			dxfData.thickness = penWidth;
			dxfData.point.X = X;
			dxfData.point.Y = -Y + Height;
			dxfData.point1.X = width + X;
			dxfData.point1.Y = -height - Y + Height;
			dxfData.radius = ( dxfData.point1.X - dxfData.point.X ) / 2;
			dxfData.point.Y -= dxfData.radius;
			dxfData.point1.Y -= dxfData.radius;
			dxfData.point.X += dxfData.radius;
			dxfData.point1.X += dxfData.radius;
			SetPathStyle( PenStyle );
			if( !Filled )
			{
				dxfExport.AddCircle( dxfData );
			}
			else
			{
				dxfData.startAngle = 0;
				dxfData.endAngle = 360;
				SetHatchStyle( currentPen.fij );
				dxfData.selfType = 1;
				dxfExport.AddHatch( dxfData );
			}
		}

		/// <summary>
		/// Elliptical form used for both EMF+ ellipse records. Fill records with top flag bits 8 or
		/// 12 take their colour from offset 0. The centre and axis come out as in Set_DrawArc. A
		/// fill becomes a hatch with selfType 2 over 0 to 2π radians.
		/// </summary>
		private void Set_DrawEllipse(byte[] data, byte offset, bool Filled, int flags)
		{
			float X, Y, width, height;
			if( Filled )
			{
				int procFlags = flags >> 12;
				if( procFlags == 8 || procFlags == 12 )
				{
					currentBrush.fin = RecordUtils.ReadColor( data, EmfTypeRecords.EmfPlus, 0 );
				}
			}
			
			if( flag_16bit )
			{
				X = RecordDataReader.GetInt16Value( data, offset );
				Y = RecordDataReader.GetInt16Value( data, offset + 2 );
				width = RecordDataReader.GetInt16Value( data, offset + 4 );
				height = RecordDataReader.GetInt16Value( data, offset + 6 );
			}
			else
			{
				X = RecordDataReader.GetSingleValue( data, offset );
				Y = RecordDataReader.GetSingleValue( data, offset + 4 );
				width = RecordDataReader.GetSingleValue( data, offset + 8 );
				height = RecordDataReader.GetSingleValue( data, offset + 12 );
			}
			if( TransByWorldTransform )
			{
				X += worldOffset.X;
				Y += worldOffset.Y;
			}
			dxfData.Clear();
			SetPathStyle( PenStyle );
			dxfData.color = currentBrush.fin; 
			dxfData.thickness = penWidth;
			dxfData.point.X = X;
			dxfData.point.Y = -Y + Height;
			dxfData.point1.X = width + X;
			dxfData.point1.Y = -height - Y + Height;
			dxfData.radius = ( dxfData.point1.X - dxfData.point.X ) / 2;
			dxfData.point.Y -= dxfData.radius;
			dxfData.point1.Y -= dxfData.radius;
			dxfData.point.X += dxfData.radius;
			dxfData.point1.X += dxfData.radius;
			{
				if( width > height )
				{
					dxfData.point.Y += ( width - height ) / 2;
					dxfData.point1.Y += ( width - height ) / 2;
				}
				else
				{
					dxfData.point.Y -= ( height - width ) / 2;
					dxfData.point1.Y -= ( height - width ) / 2;
				}
				dxfData.point1.X = ( dxfData.point1.X - dxfData.point.X ) / 2;
				dxfData.point1.Y = ( dxfData.point1.Y - dxfData.point.Y ) / 2;

				if( dxfData.radius < dxfData.point1.Y )
				{
					dxfData.radius = dxfData.point1.Y;
				}
                dxfData.point1.X = dxfData.point1.X / dxfData.radius;
                dxfData.point1.Y = dxfData.point1.Y / dxfData.radius;

				if( dxfData.point1.X > dxfData.point1.Y )
				{
                    dxfData.point1.X = dxfData.radius;
					dxfData.radius = dxfData.point1.Y;
                    dxfData.point1.Y = 0;
				}
				else
				{
                    dxfData.point1.Y = dxfData.radius;
					dxfData.radius = dxfData.point1.X;
                    dxfData.point1.X = 0;
				}
			}
			if( !Filled )
			{
				dxfExport.AddEllipse( dxfData );
			}
			else
			{
				dxfData.startAngle = 0;
				dxfData.endAngle = 6.283185f;
				SetHatchStyle( currentPen.fij );
				dxfData.selfType = 2;
				dxfExport.AddHatch( dxfData );
			}
		}

		/// <summary>
		/// Maps a style index from 0 to 4 to a line-type name registered by SetLTNames, stored in
		/// dxfData.text; other values leave text as it was.
		/// </summary>
		internal void SetPathStyle( int width )
		{
			switch( width )
			{
				case 0:
					dxfData.text = "_SOLID";
					break;
				case 1:
					dxfData.text = "_DASH";
					break;
				case 2:
					dxfData.text = "_DOT";
					break;
				case 3:
					dxfData.text = "_DASHDOT";
					break;
				case 4:
					dxfData.text = "_DASHDOTDOT";
					break;
            }

		}

		/// <summary>
		/// Hatch styles 0 to 5 become DXF styles 2 to 7, and every other value, including -1,
		/// becomes 0.
		/// </summary>
		internal void SetHatchStyle( int fillMode )
		{

			switch( fillMode )
			{
				case 0: dxfData.style = 2; break;
				case 1: dxfData.style = 3; break;
				case 2: dxfData.style = 4; break;
				case 3: dxfData.style = 5; break;
				case 4: dxfData.style = 6; break;
				case 5: dxfData.style = 7; break;
				default: dxfData.style = 0; break;
			}
		}

		/// <summary>
		/// Points start at offset 4, after the count. TOX and TOY are seeded with the first point,
		/// which the loop also reads first, and each segment runs from the point just read back to
		/// the previous one.
		/// </summary>
		private void Set_PolyLine(byte[] data)
		{
            int Offset;
			if( flag_16bit )
				Offset = 2;
			else
				Offset = 4;

			float TOX, TOY;
			if( flag_16bit )
			{
				TOX = (float) RecordDataReader.GetInt16Value( data, 4 );
				TOY = (float) RecordDataReader.GetInt16Value( data, 4 + Offset );
				for( int i = 4; i < data.Length; i += 4 )
				{
					float X1 = (float) RecordDataReader.GetInt16Value( data, i );
					float Y1 = (float) RecordDataReader.GetInt16Value( data, i + 2 );
					AddLineToDXF( X1, Y1, TOX, TOY );
					TOX = X1;
					TOY = Y1;
				}
			}
			else
			{
				TOX = RecordDataReader.GetSingleValue( data, 4 );
				TOY = RecordDataReader.GetSingleValue( data, 4 + Offset );
				for( int i = 4; i < data.Length; i += 8 )
				{
					float X1 = RecordDataReader.GetSingleValue( data, i );
					float Y1 = RecordDataReader.GetSingleValue( data, i + 4 );
					AddLineToDXF( X1, Y1, TOX, TOY );
					TOX = X1;
					TOY = Y1;
				}					
			}
		}

        /// <summary>
        /// The count sits at offset 0 and the points follow at offset 4. Y is flipped before the
        /// offset is added. flgBez false emits a polybezier; true emits a hatch over the same
        /// points.
        /// </summary>
        private void Set_PolyBezier(byte[] data, bool flgBez)
		{
			int NumberOfPoints1 = RecordDataReader.GetInt32Value( data, 0 );

			dxfData.Clear();
			dxfData.color = currentBrush.fin;
			SetPathStyle( PenStyle );
			dxfData.thickness = penWidth;
			dxfData.points.Add( new ArrayList( ) );
			dxfData.count = NumberOfPoints1;

			float X1, Y1;
			if( flag_16bit )
			{
				for( int i = 4; i < data.Length; i += 4 )
				{
					X1 = RecordDataReader.GetInt16Value( data, i );
					Y1 = -RecordDataReader.GetInt16Value( data, i + 2 ) + Height;
					if( TransByWorldTransform )
					{
						X1 += worldOffset.X;
						Y1 += worldOffset.Y;
					}
					( ( ArrayList ) dxfData.points[ 0 ] ).Add( new DXFPoint( X1, Y1, 0 ) );
				}
			}
			else
			{
				for( int i = 4; i < data.Length; i += 8 )
				{
					X1 = RecordDataReader.GetSingleValue( data, i );
					Y1 = -RecordDataReader.GetSingleValue( data, i + 4 ) + Height;
					if( TransByWorldTransform )
					{
						X1 += worldOffset.X;
						Y1 += worldOffset.Y;
					}
					( ( ArrayList ) dxfData.points[ 0 ] ).Add( new DXFPoint( X1, Y1, 0 ) );
				}
			}

			if( !flgBez )
			{
				dxfExport.AddPolyBezier( dxfData, 0 );
			}
			else
			{
				SetHatchStyle( currentPen.fij );
				dxfData.selfType = 0;
				dxfExport.AddHatch( dxfData );
			}
		}

		/// <summary>
		/// Colour comes from offset 0 for top flag bits 8, 10 or 12, the count from offset 4, and
		/// the points from offset 8 to the end of the buffer. flgPoly true, used by FillPolygon,
		/// emits a hatch; false emits a polyline.
		/// </summary>
		private void Set_PolyPolygon(byte[] data, bool flgPoly, int flags)
		{
			int procFlags = flags >> 12;
			switch( procFlags )
			{
				case 8:
				case 12:
				case 10:
					currentBrush.fin = RecordUtils.ReadColor( data, EmfTypeRecords.EmfPlus, 0 );
					break;
				default:
					break;
			}

			int NumberOfPoints = RecordDataReader.GetInt32Value( data, 4 );
			dxfData.Clear();
			dxfData.color = currentBrush.fin;
			SetPathStyle( PenStyle );
			dxfData.thickness = penWidth;
			dxfData.points.Add( new ArrayList( ) );
			dxfData.count = NumberOfPoints;

			float X1, Y1;
			if( flag_16bit )
			{
				for( int i = 8; i < data.Length; i += 4 )
				{
					X1 = RecordDataReader.GetInt16Value( data, i );
					Y1 = -RecordDataReader.GetInt16Value( data, i + 2 ) + Height;
					if( TransByWorldTransform )
					{
						X1 += worldOffset.X;
						Y1 += worldOffset.Y;
					}
					( ( ArrayList ) dxfData.points[ 0 ] ).Add( new DXFPoint( X1, Y1, 0 ) );
				}
			}
			else
			{
				for( int i = 8; i < data.Length; i += 8 )
				{
					X1 = RecordDataReader.GetSingleValue( data, i );
					Y1 = -RecordDataReader.GetSingleValue( data, i + 4 ) + Height ;
					if( TransByWorldTransform )
					{
						X1 += worldOffset.X;
						Y1 += worldOffset.Y;
					}
					( ( ArrayList ) dxfData.points[ 0 ] ).Add( new DXFPoint( X1, Y1, 0 ) );
				}
			}

			if( !flgPoly )
			{
				dxfExport.AddPolyLine( dxfData, 0 );
			}
			else
			{
				SetHatchStyle( currentPen.fij );
				dxfData.selfType = 0;
				dxfExport.AddHatch( dxfData );
			}
		}
		#endregion
	}
}
