/*
 * Turns mouse clicks and drags on a parent control into new drawing entities in a CADImage.
 * EnableCreator arms the creator for one CreatorType. Parent mouse events then drive BeginEntity,
 * ParentMouseMove and EndEntity. These fill two parallel lists: newPoints holds screen pixels and
 * newRealPoints holds drawing coordinates, and each preview is drawn by XOR. A Finish method turns
 * the collected points into real coordinates through GetEntityCtrlPoint, builds the entity and
 * hands it to AddEntityToCollect. EndNewEntity and Disable then drop the lists, so each entity
 * needs a fresh EnableCreator. Colour, text, hatch and image settings come from the shared
 * EditorOptions form.
 */
namespace CADImport.Professional
{
	using System;
	using System.Drawing;
	using System.Collections;
	using CADImport.Professional;
	using System.Windows.Forms;
	using CADImport.FaceModule;
	using CADImport.CADImportForms;

	/// <summary>
	/// Provides visual creation of new entities.
	/// </summary>
	public class EntitiesCreator
	{
		#region CreateNewCADImageEvent
		/// <summary>
		/// Raised through OnCreateNewCADImage whenever an entity is about to be finished while no
		/// image or converter exists, so a handler can supply one first.
		/// </summary>
		public event CreateNewObjectEventHandler CreateNewCADImageEvent = null;
		/// <summary>
		/// Raised only from Disable, always with false.
		/// </summary>
		public event ChangeOptionsEventHandler EndEntityDraw;
		#endregion

		#region GetRealPointEvent
		public event GetRealPointEvent GetRealPointEvent;
		/// <summary>
		/// Converts a pixel position to drawing coordinates through the GetRealPointEvent handler,
		/// passing false as the third argument; with no handler every caller gets DPoint.Empty.
		/// </summary>
		public  DPoint OnGetRealPoint(int x, int y)    
		{
			if(this.GetRealPointEvent!=null)
				return this.GetRealPointEvent.Invoke(x, y, false);
			else
				return DPoint.Empty;
		}
		#endregion

		#region ------------ On CreateNewCADImage ---------------
		public void OnCreateNewCADImage()    
		{
			if (CreateNewCADImageEvent != null)    
			{
				CreateNewCADImageEvent();
			}
		}
		#endregion

		/// <summary>
		/// These option properties read and write the EditorOptions instance directly, so a null
		/// OptionsForm makes them throw NullReferenceException.
		/// </summary>
		public bool SolidHatch
		{
			get {return optionsForm.SolidHatch;}
			set {optionsForm.SolidHatch = value;}
		}
		public string HatchName
		{
			get {return optionsForm.HatchName;}
			set {optionsForm.HatchName = value;}
		}
		public Color ColorEntity
		{
			get {return optionsForm.ColorEntity;}
			set {optionsForm.ColorEntity = value;}
		}
		public float TextHeight
		{
			get {return optionsForm.TextHeight;}
			set {optionsForm.TextHeight = value;}
		}
		public float TextRotation
		{
			get {return optionsForm.TextRotation;}
			set {optionsForm.TextRotation = value;}
		}

		/// <summary>
		/// Only StartMText reads this flag; when false the MText dialog is skipped and the form's
		/// current contents are used, while StartText always shows its dialog.
		/// </summary>
		private bool showOptionsForm = true;
		public bool ShowOptionsForm
		{
			get {return showOptionsForm;}
			set {showOptionsForm = value;}
		}

		private EditorOptions optionsForm;
		public CADImport.CADImportForms.EditorOptions OptionsForm
		{
			get {return optionsForm;}
			set {optionsForm = value;}
		}

		public void OnEndEntityDraw(bool val)    
		{
			if (EndEntityDraw != null)    
			{
				EndEntityDraw(val);
			}
		}

		#region create entity
		/// <summary>
		/// Appends one point, creating both lists on first use. With snap on, the snapped real and
		/// screen points are used and i, j are ignored. Otherwise i, j are grid corrected and only
		/// newPoints grows, which leaves newRealPoints shorter so GetEntityCtrlPoint later converts
		/// the screen points instead.
		/// </summary>
		private void NewEntity(int i, int j)
		{
			if (newPoints == null)
			{
				newPoints = new ArrayList();
				newRealPoints = new ArrayList();
			}
			if (Image != null)
			{
				if (Image.EnableSnap)
				{
					newRealPoints.Add(Image.SnapRealPoint);
					// For the first point on a grid, the screen point is recomputed from the
					// snapped real point so both lists describe the same position.
					if(Image.grid != null && newPoints.Count == 0)
						newPoints.Add(Image.GetPoint(Image.SnapRealPoint));
					else
					newPoints.Add(Image.SnapScreenPoint);
					return;
				}
				else
				{
					if(Image.grid != null)
						Image.CorrectByGrid(ref i, ref j);
				}
			}
			newPoints.Add(new Point(i, j));
		}

		/// <summary>
		/// Replaces the point at index i; ParentMouseMove only passes 1, the rubber-band end. Both
		/// lists must already hold index i when snap is on.
		/// </summary>
		private void New_Entity(int i, int j, int k)
		{
			if (Image != null)
			{
				if (Image.EnableSnap)
				{
					newPoints[i] = Image.SnapScreenPoint;
					newRealPoints[i] = Image.SnapRealPoint;
					return;
				}
				else
				{
					if(Image.grid != null)
						Image.CorrectByGrid(ref j, ref k);
				}
			}
			newPoints[i] = new Point(j, k);
		}

		/// <summary>
		/// Inserts at index i; StartPolyLine passes 0 so the newest polyline vertex is kept at the
		/// front of the list.
		/// </summary>
		private void NewEntity_Insert(int i, int j, int k)
		{
			if (Image != null)
			{
				if (Image.EnableSnap)
				{
					newPoints.Insert(i, Image.SnapScreenPoint);
					newRealPoints.Insert(i, Image.SnapRealPoint);
					return;
				}
				else
				{
					if(Image.grid != null)
						Image.CorrectByGrid(ref j, ref k);
				}
			}
			newPoints.Insert(i, new Point(j, k));
		}
		
		private void NewEntity(Point Pt)
		{
			NewEntity(Pt.X, Pt.Y);
		}
		#endregion
		#region Fields
		#region internal
        /// <summary>
        /// Drawing that receives new entities; Finish methods dereference it, so they call
        /// CreateImageIfNeeded first.
        /// </summary>
        private CADImage image = null;

		/// <summary>
		/// False while a polyline is being collected, and set true again by FinishPolyLine.
		/// </summary>
		private bool endPoly = true;
		#endregion

		#region private
		private Control parent = null;
		private bool enabled = false;
		/// <summary>
		/// Recomputed on every BeginEntity call and read by StartPolyLine to choose its branch.
		/// </summary>
		private bool noSnap = false;
		/// <summary>
		/// True from the first click until the entity is finished; mouse moves are ignored while
		/// false.
		/// </summary>
		private bool isMove = false;
		/// <summary>
		/// Screen points, or null when nothing is in progress; for two-point shapes index 0 is the
		/// anchor and index 1 the end that follows the mouse.
		/// </summary>
		private ArrayList newPoints = null;
		private ArrayList newRealPoints = null;
        private CreatorType entityType;
        /// <summary>
        /// True when ortho is on and snap is off; while set, GetEntityCtrlPoint ignores
        /// newRealPoints because ortho correction changes only screen points.
        /// </summary>
        private bool _isLockEnd = false;
		/// <summary>
		/// The delegates are kept so Dispose can detach exactly the instances attached in the
		/// constructor.
		/// </summary>
		private MouseEventHandler _mouseDownHandler;
		private MouseEventHandler _mouseUpHandler;
		private MouseEventHandler _mouseMoveHandler;
		private EventHandler _lostFocusHandler;
		#endregion
		#endregion

		#region Properties

		public CADImage Image
		{
			get	{	return image;	}
			set	{	image = value;	}
		}
		/// <summary>
		/// Last polyline was Closed
		/// </summary>
		public bool EndPoly
		{
			get {return endPoly;;}
			set {endPoly = value;}
		}

		/// <summary>
		/// Gets or sets a list of points defining a new entity
		/// </summary>
		public ArrayList Points
		{
			get	{	return newPoints;	}
			set	{	newPoints = value;	}
		}
		
		/// <summary>
		/// Gets or sets a list of real points defining a new entity
		/// </summary>
		public ArrayList RealPoints
		{
			get	{	return newRealPoints;	}
			set	{	newRealPoints = value;	}
		}
		/// <summary>
		/// Gets or sets a new entity type
		/// </summary>
		public CreatorType Type
		{
			get	{	return entityType	;	}
			set {	entityType = value;		}
		}
		public bool Enabled
		{
			get {return enabled;}
		}
		#endregion


		#region Methods
		#region Constructors
        /// <summary>
        /// Subscribes to the parent's mouse and focus events, so aParent must not be null. The
        /// creator starts disabled, and Dispose must be called to detach it. aColor is not used
        /// here.
        /// </summary>
        public EntitiesCreator(Control aParent, Color aColor)
		{
			showOptionsForm = true;
			optionsForm = new EditorOptions();
			parent = aParent;
			enabled = false;
			_mouseDownHandler = new MouseEventHandler(ParentMouseDown);
			_mouseUpHandler = new MouseEventHandler(ParentMouseUp);
			_mouseMoveHandler = new MouseEventHandler(ParentMouseMove);
			_lostFocusHandler = new EventHandler(ParentLostFocus);

			parent.MouseDown += _mouseDownHandler;
			parent.MouseUp += _mouseUpHandler;
			parent.MouseMove += _mouseMoveHandler;
			parent.LostFocus += _lostFocusHandler;
            this.endPoly = true;
		}
		#endregion
		#region Utill
		/// <summary>
		/// True when there is no image or its snap mode is None.
		/// </summary>
		internal bool NoSnap()
		{
			return image == null || image.snapModule.snapTypeMode == CADImport.FaceModule.SnapModule.SnapMode.None;
		}
		/// <summary>
		/// Returns true only when the parent is a CADPictureBox with Ortho set; BeginEntity
		/// combines this result with NoSnap to set _isLockEnd.
		/// </summary>
		internal bool NoOrtho()
		{
			if (!(parent is CADPictureBox)) return false;
			return (parent as CADPictureBox).Ortho;
		}
		#endregion

		#region enable\disable creator
		/// <summary>
		/// Leaves the creator disabled when ExpiratedLicense reports true or there is no parent;
		/// the point lists are not reset here.
		/// </summary>
		public void EnableCreator(CreatorType entityType)
		{
			if(CADImage.ExpiratedLicense()) return;
			if (parent == null) return;
			this.entityType = entityType;
			this.enabled = true;
			this.isMove = false;
		}
		#endregion

		#region Drawing new entities
        private void RefreshParent()    
        {
            parent.Invalidate();
        }

		/// <summary>
		/// XOR-draws the preview between points 0 and 1, so calling it twice with the same points
		/// erases the preview again. Arc and ellipse preview as a plain line, rectangle and image
		/// as a normalized box, and point draws nothing.
		/// </summary>
		public void DrawNewEntityCreator()
		{
			if (newPoints == null || !enabled) return;
			if (newPoints.Count < 2)	return;
			Point p1 = (Point)newPoints[0];
			Point p2 = (Point)newPoints[1];
			switch (entityType)
			{
                case CreatorType.Line :
                case CreatorType.Leader :
                    PenXorDrawing.DrawXORLine(p1.X, p1.Y, p2.X, p2.Y, parent, true);
					break;
				case CreatorType.Arc:
					PenXorDrawing.DrawXORLine(p1.X, p1.Y, p2.X, p2.Y, parent, true);
					break;
				case CreatorType.Circle :
					PenXorDrawing.DrawXORCircle(p1.X, p1.Y, p2.X, p2.Y, parent, true);
					break;
				case CreatorType.Ellipse :
                    Rectangle rect = CADConst.SetNewRect(p1, p2);
                    PenXorDrawing.DrawXORLine(p1.X, p1.Y, p2.X, p2.Y, parent, true);
                    break;
                case CreatorType.Image:
                case CreatorType.Rectangle :
                    rect = CADConst.SetNewRect(p1, p2);
                    PenXorDrawing.DrawXORRectangle(rect.Left, rect.Top, rect.Right, rect.Bottom, false, true, parent, false);
					break;
                case CreatorType.Polyline:
                case CreatorType.Pen:
                case CreatorType.Cloud:
                    PenXorDrawing.DrawXORLine(p1.X, p1.Y, p2.X, p2.Y, parent, true);
                    break;
                case CreatorType.Point :
					break;
			}
		}
		/// <summary>
		/// Repaints the parent so XOR preview lines do not stay on screen after focus is lost.
		/// </summary>
		private void ParentLostFocus(object sender, EventArgs e)    
		{
			RefreshParent();
		}
		#endregion

		#region enable\disable entities creator
		/// <summary>
		/// Disable entity creation
		/// </summary>
		public void Disable()
		{
			if (parent == null) return;
			if (!enabled) return;
            this.isMove = false;
			enabled = false;
			OnEndEntityDraw(false);
			if (newPoints != null)	
			{
				newPoints.Clear();
				newRealPoints.Clear();
			}
			newPoints = null;
			newRealPoints = null;
			isMove = false;
        }

		/// <summary>
		/// Detaches the four handlers attached in the constructor; parent must still be set.
		/// </summary>
		public virtual void Dispose()
		{
			parent.MouseDown -= _mouseDownHandler;
			parent.MouseUp -= _mouseUpHandler;
			parent.MouseMove -= _mouseMoveHandler;
			parent.LostFocus -= _lostFocusHandler;
		}
		#endregion

		#region ------ mouse handlers -------

		/// <summary>
		/// Pen and Cloud append a point on every move and XOR only the newest segment, so their
		/// lists grow continuously. Other types move point 1 and redraw the preview.
		/// </summary>
		private void ParentMouseMove(object sender, MouseEventArgs e)
		{
			if (!isMove || !enabled) return;
            if (entityType == CreatorType.Pen || entityType == CreatorType.Cloud)
            {
                NewEntity(e.X, e.Y);
                DrawLine(newPoints.Count);
            }
            else	DrawNewEntity(e.X, e.Y);
        }
        /// <summary>
        /// Erase, move, redraw: the first XOR call removes the old preview and the second draws it
        /// at the new end point.
        /// </summary>
        private void DrawNewEntity(int i, int j)
        {
            DrawNewEntityCreator();
            New_Entity(1, i, j);
            DrawNewEntityCreator();
        }
        /// <summary>
        /// i is the point count; it needs at least two points, which DrawEntity provides by seeding
        /// two copies.
        /// </summary>
        private void DrawLine(int i)
        {
            Point p1 = (Point)newPoints[i - 2];
            Point p2 = (Point)newPoints[i - 1];
            PenXorDrawing.DrawXORLine(p1.X, p1.Y, p2.X, p2.Y, parent, true);
        }

		#region pen
		private void DrawXOR_Line(Point OldEntP, Point NewEntP)
		{
			int x, y, x1, y1;
			if (NewEntP.X > OldEntP.X)
			{
				x = OldEntP.X;
				x1 = NewEntP.X;
			}
			else
			{
				x = NewEntP.X;
				x1 = OldEntP.X;
			}
			if (NewEntP.Y > OldEntP.Y)
			{
				y = OldEntP.Y;
				y1 = NewEntP.Y;
			}
			else
			{
				y = NewEntP.Y;
				y1 = OldEntP.Y;
			}
			parent.Invalidate(new Rectangle(x, y, x1, y1));
		}
		#endregion
        /// <summary>
        /// Aligns the second point orthogonally to the first one in Ortho mode
        /// </summary>
        private void CorrectByOrtho()
        {
            if (newPoints == null || newPoints.Count < 2 || !_isLockEnd) return;

            Point p = (Point)newPoints[0];
            Point p1 = (Point)newPoints[1];
            CADConst.GetBestOrtho(ref p1, p);
            newPoints[1] = p1;
        }
		/// <summary>
		/// BeginEntity itself does not check enabled, so this gate only covers mouse input.
		/// </summary>
		private void ParentMouseDown(object sender, MouseEventArgs args)
		{
			if (!enabled) return;
			BeginEntity(args.Button, args.X, args.Y);
		}
		/// <summary>
		/// Only the left button counts, and snap and ortho state are re-read on every click. Text,
		/// MText, Point and Hatch finish in one click, and Polyline adds a vertex. Two-point shapes
		/// finish on a click once point 1 differs from point 0. Example: click (10,10) seeds
		/// [(10,10),(10,10)], moves set index 1 to (50,30), and the next click finishes. A click
		/// without moving keeps the points equal, so DrawEntity restarts at that point.
		/// </summary>
		public void BeginEntity(MouseButtons bt, int x, int y)
		{
            if (bt != MouseButtons.Left) return;

			noSnap = NoSnap();
			_isLockEnd = NoOrtho() && noSnap;
			
			#region switch
			switch (entityType)
			{
				// Clearing pending points first makes GetEntityCtrlPoint(1) in StartText read the
				// point added for this click.
				case CreatorType.Text :
                    EndNewEntity();
                    StartText(x, y);
					return;
				case CreatorType.MText:
                    EndNewEntity();
                    // The point is added here and again inside StartMText; only index 0 is read.
                    NewEntity(x, y);
                    StartMText(x, y);
					return;
                case CreatorType.Point:
                    NewEntity(x, y);
                    FinishPoint();
                    return;
				// The click position is not used; the boundary comes from the currently selected
				// entities.
				case CreatorType.Hatch:
                    FinishShapeEntity(SolidHatch, HatchName);
					return;
                case CreatorType.Polyline:
                    StartPolyLine(x, y);
                    return;
				case CreatorType.Line:
				case CreatorType.Leader:
				case CreatorType.Circle:
				case CreatorType.Ellipse:
                case CreatorType.Arc:
                    CorrectByOrtho();
                    if (TryToFinish()) return;
					break;
                case CreatorType.Image:
                case CreatorType.Rectangle:
                    if (TryToFinish()) return;
                    break;
			}
			#endregion

            DrawEntity(new Point(x, y));
            isMove = true;
        }

        /// <summary>
        /// Each click inserts the new vertex at index 0, index 1 is the rubber-band end, and
        /// FinishPolyLine reads from index 2 on, so the vertices come out newest first. In the snap
        /// and ortho branches index 2 is then overwritten with the new vertex. Example: after the
        /// first click at P and a move to M the list is [P,M,P]; a click at Q gives [Q,P,M,P] and
        /// then [Q,P,Q,P]. In the plain branch nothing is overwritten, so the shifted rubber-band
        /// position at index 2 becomes the vertex.
        /// </summary>
        private void StartPolyLine(int i, int j)
        {
            Point Pt = new Point(i, j);
            if (newPoints == null)
            {
                this.endPoly = false;
                DrawEntity(Pt);
            }
            if (!noSnap)
            {
                Pt = image.GetPoint(this.image.snapModule.RealPoint);
                this.newRealPoints.Insert(0, this.image.snapModule.RealPoint);
                this.newRealPoints[2] = this.newRealPoints[0];
                this.newPoints.Insert(0, Pt);
                this.newPoints[2] = this.newPoints[0];
            }
            else if (_isLockEnd)
            {
                if (this.image != null)
                {
                    if (this.image.grid != null)
                        this.image.CorrectByGrid(ref i, ref j);
                }
                Pt = new Point(i, j);
                CADConst.GetBestOrtho(ref Pt, (Point)this.newPoints[0]);
                this.newPoints.Insert(0, Pt);
                this.newPoints[2] = this.newPoints[0];
                if (this.image != null)
                {
                    DPoint realPt = OnGetRealPoint(Pt.X, Pt.Y);
                    newRealPoints.Insert(0, realPt);
                    newRealPoints[2] = newRealPoints[0];
                }
            }
            else
                this.NewEntity_Insert(0, Pt.X, Pt.Y);
            //******** draw line for polyline creation
            if (this.newPoints.Count > 3)
            {
                Point p1 = (Point)this.newPoints[2];
                Point p2 = (Point)this.newPoints[3];
                PenXorDrawing.DrawXORLine(p1.X, p1.Y, p2.X, p2.Y, parent, _isLockEnd);
            }
            this.isMove = true;
        }
        /// <summary>
        /// Finishes a two-point shape only when its two points differ; on success it clears the
        /// lists and disables the creator, and it returns false otherwise so BeginEntity restarts
        /// the shape.
        /// </summary>
        private bool TryToFinish()
        {
            if (newPoints != null && newPoints.Count > 1)
            {
                Point Pt = (Point)newPoints[0];
                Point p1 = (Point)newPoints[1];
                if (Pt != p1)
                {
                    // Ensures an image with a converter exists before any Finish method calls
                    // AddEntityToCollect.
                    CreateImageIfNeeded();
                    switch (entityType)
                    {
                        case CreatorType.Line :
                            FinishLine();
                            break;
                        case CreatorType.Arc:
                            FinishArc();
                            break;
                        case CreatorType.Leader :
                            FinishLeader();
                            break;
                        case CreatorType.Circle :
                            FinishCircle();
                            break;
                        case CreatorType.Ellipse :
                            FinishEllipse();
                            break;
                        case CreatorType.Rectangle :
                            FinishRectangle();
                            break;
                        case CreatorType.Image:
                            FinishImage();
                            break;
                    }
                    isMove = false;
                    EndNewEntity();
                    Disable();
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Starts a shape with two copies of the same point: index 0 stays as the anchor and index
		/// 1 follows the mouse.
		/// </summary>
		private void DrawEntity(Point pt)
		{
			newPoints = new ArrayList();
			newRealPoints = new ArrayList();
			NewEntity(pt);
			NewEntity(pt);
		}
		/// <summary>
		/// Polyline finishes only on right-button release; for other types EndEntity acts only on
		/// Pen and Cloud, so those finish on release of any button.
		/// </summary>
		private void ParentMouseUp(object sender, MouseEventArgs args)
		{
			if (!enabled) return;
			if (entityType == CreatorType.Polyline && args.Button != MouseButtons.Right) return;
			EndEntity();
		}
		#endregion

		public void EndEntity()
		{
			switch (entityType)
			{
				case CreatorType.Polyline:
				case CreatorType.Pen:
                case CreatorType.Cloud:
					EndDrawPolyline();
					return;
			}
		}
		/// <summary>
		/// Start index 2 skips the first two entries: the two seed copies for Pen and Cloud, or the
		/// newest-vertex copy and the rubber-band end for Polyline.
		/// </summary>
		public void EndDrawPolyline()
		{
			FinishPolyLine(false, 2);
            EndNewEntity();
            Disable();
        }
		/// <summary>
		/// Leaves enabled unchanged; callers that finish an entity also call Disable.
		/// </summary>
		private void EndNewEntity()
		{
			isMove = false;
			if (newPoints == null)	return;
			newPoints.Clear();
			newRealPoints.Clear();
			newPoints = null;
			newRealPoints = null;
		}
		#region finish methods
		#region Line
		private void FinishLine()
		{
			DPoint[] dPt = GetEntityCtrlPoint(2);
			CADLine line = new CADLine();
			line.Point = dPt[0];
			line.Point1 = dPt[1];
            AddEntityToCollect(line);
		}
		#endregion
		#region Arc
		/// <summary>
		/// Builds a half circle whose diameter is the dragged chord. The centre is the midpoint and
		/// the radius is half the distance, and the end parameter is the start plus 180. Example:
		/// (0,0) and (10,0) give centre (5,0) and radius 5.
		/// </summary>
		private void FinishArc()
		{
			DPoint[] dPt = GetEntityCtrlPoint(2);
			CADArc arc = new CADArc();
			arc.Point = DPoint.Middle(dPt[0], dPt[1]);
			arc.Radius = DPoint.Distance(dPt[0], arc.Point);
			arc.StartParamValue = DPoint.GetAngle(dPt[0], dPt[1]);
            arc.EndParamValue = arc.StartParamValue + 180d;
            AddEntityToCollect(arc);
		}
		/// <summary>
		/// Sets layer, colour and a 0.1 line weight, loads the entity through the converter, adds
		/// it to the current layout, assigns a handle and raises OnCreate. It then replaces the
		/// selection with the new entity and records it for undo.
		/// </summary>
		private void AddEntityToCollect(CADEntity ent)
		{
			ent.Layer	= image.CurrentLayer;
			ent.Color = this.ColorEntity;
			ent.LineWeight = 0.1;
			image.Converter.Loads(ent);
			image.CurrentLayout.Entities.Add(ent);
			image.Converter.SetHandle(ent);
			image.Converter.OnCreate(ent);
			image.Selector.UndoSelect();
			image.Selector.Markers.Clear();
			image.Selector.SelectEntityExt(ent);
			image.AddToUndoList(ent);
		}
		#endregion
		#region Point
		/// <summary>
		/// Reads index 0 only, then disables the creator so every point needs a new EnableCreator.
		/// </summary>
		private void FinishPoint()
		{
			CreateImageIfNeeded();
			DPoint[] dPt = GetEntityCtrlPoint(1);
			CADPoint cadPoint = new CADPoint();
			cadPoint.Point = new DPoint(dPt[0].X, dPt[0].Y, dPt[0].Z);
			AddEntityToCollect(cadPoint);
			Disable();
		}
		#endregion

        /// <summary>
        /// Uses newRealPoints directly when it holds at least count entries and ortho lock is off.
        /// Otherwise it converts each screen point through OnGetRealPoint and grid-corrects it in
        /// drawing space. Example: a line drawn without snap leaves newRealPoints empty, so both
        /// points are converted; with snap it holds two points, which are returned as they are.
        /// </summary>
        private DPoint[] GetEntityCtrlPoint(int count)
        {
            DPoint[] dPt = new DPoint[count];
            if (newRealPoints == null || newRealPoints.Count < count || _isLockEnd)
            {
                Point Pt;
                for (int i = 0; i < count; i++)
                {
                    Pt = (Point)newPoints[i];
                    dPt[i] = this.OnGetRealPoint(Pt.X, Pt.Y);
                    image.CorrectByGrid(ref dPt[i]);
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                    dPt[i] = (DPoint)this.newRealPoints[i];
            }

            return dPt;
        }

        /// <summary>
        /// Raises CreateNewCADImageEvent when the image or its converter is missing.
        /// </summary>
        private void CreateImageIfNeeded()
        {
            if (image == null || image.Converter == null) OnCreateNewCADImage();
        }

        #region Leader
        private void FinishLeader()
        {
            CADLeader leader = new CADLeader();
            leader.ArrowSize = 2.5f;
            leader.Arrowhead = true;
            leader.ArrowScale = 1;
            DPoint[] dPt = GetEntityCtrlPoint(2);
            leader.Controls.Add(dPt[0]);
            leader.Controls.Add(dPt[1]);

            AddEntityToCollect(leader);
        }
        #endregion
		#region Circle
		/// <summary>
		/// Centre is point 0 and radius is its distance to point 1; for example (0,0) and (3,4)
		/// give radius 5.
		/// </summary>
		private void FinishCircle()
		{
			DPoint[] dPt = GetEntityCtrlPoint(2);
			CADCircle circle = new CADCircle();
			circle.Point = dPt[0];
			circle.Radius = DPoint.Distance(dPt[0], dPt[1]);

            AddEntityToCollect(circle);
		}
		#endregion
		#region Ellipse
		/// <summary>
		/// Point 1 minus point 0 becomes the major-axis vector, with a fixed 0.4 ratio; for example
		/// (0,0) to (10,0) gives a major axis of (10,0) and a minor half-axis of 4.
		/// </summary>
		private void FinishEllipse()
		{
			DPoint[] dPt = GetEntityCtrlPoint(2);
			CADEllipse ellipse = new CADEllipse();
			ellipse.Point = dPt[0];
			ellipse.RadPt = dPt[1] - dPt[0];
			ellipse.Ratio = 0.4;
			ellipse.StartParam = 360;
			ellipse.EndParam = 0;

            AddEntityToCollect(ellipse);
		}
		#endregion
		#region Polyline (with pen)
		/// <summary>
		/// Builds vertices from index i onward. Pen keeps even indices only, and Cloud keeps
		/// indices divisible by 8 with a -0.3 bulge and is always closed. Example: Pen indices 2 to
		/// 9 keep 2, 4, 6, 8, while Cloud indices 2 to 20 keep only 8 and 16.
		/// </summary>
		private void FinishPolyLine(bool closed, int i)
		{
			if (newPoints == null)	return;
			#region close cycle
			CreateImageIfNeeded();
			// Clearing the lock lets GetEntityCtrlPoint use the real points when the list is long
			// enough.
			_isLockEnd = false;
			#endregion
			#region create polyline
			CADPolyLine poly = new CADPolyLine();
			CADVertex vert;
			// Converts every point, including those the Pen and Cloud filtering skips, so the
			// array indices match newPoints.
			DPoint[] dPtArray = GetEntityCtrlPoint(newPoints.Count);
			for (int ii = i; ii < newPoints.Count; ii++)
			{
				vert = new CADVertex();
                switch (this.entityType)
                { 
                    case CreatorType.Pen:
                        if (ii % 2 != 0) continue;
                        break;
                    case CreatorType.Cloud:
                        vert.Bulge = -0.3;
                        if (ii % 8 != 0) continue;
                        break;
                }
                vert.Point = dPtArray[ii];
				poly.Entities.Add(vert);
			}
            if (entityType == CreatorType.Cloud)
                poly.Closed = true;
            else
			    poly.Closed = closed;
            AddEntityToCollect(poly);
			//redraw parent
			image.Selector.InvalidateSelectEntity(parent, 1);
			//delete 
			newPoints.Clear();
            // Only the contents are cleared here; EndNewEntity later sets both lists to null.
            this.endPoly = true;
			#endregion
        }
        #endregion
        #region Text
        /// <summary>
        /// Shows the text tab of the options form; cancel or whitespace-only text returns before
        /// any point is added. The insertion point is shifted left by 0.2 times the height and down
        /// by height divided by 1.2, and newlines are removed. Example: height 12 shifts X by 2.4
        /// and Y by 10.
        /// </summary>
        private void StartText(int i, int j)
        {
            this.optionsForm.SelectTextTab();
            if (optionsForm.ShowDialog() != DialogResult.OK) return;
            string tmp = optionsForm.TextEntText;
            if (tmp.Trim() == String.Empty) return;
            bool wasCreate = false;
            if (image == null || image.Converter == null)
            {
                wasCreate = true;
                NewEntity(i, j);
                this.OnCreateNewCADImage();
            }
            else
            {
                NewEntity(i, j);
            }

            DPoint[] dPt = GetEntityCtrlPoint(1);
            CADText cadText = new CADText();
            cadText.Point = new DPoint(dPt[0].X - this.TextHeight * 0.2f, dPt[0].Y - this.TextHeight / 1.2f, dPt[0].Z);
            cadText.Point1 = cadText.Point;
            cadText.Height = this.TextHeight;
            cadText.Rotation = this.TextRotation;
            cadText.Text = tmp.Replace("\n", "");

            AddEntityToCollect(cadText);
            if (!wasCreate) parent.Invalidate();
        }
        /// <summary>
        /// Concatenates one formatted string per MTexts entry with the matching MTextPages entry
        /// and returns if the result is empty. Setting ColorEntity to clNone writes into the shared
        /// options form, so later entities keep that colour.
        /// </summary>
        private void StartMText(int i, int j)
        {
            this.optionsForm.SelectMTextTab();
            if (showOptionsForm)
            {
                if (this.optionsForm.ShowDialog() != DialogResult.OK) return;
            }
            CADImportForms.MTextProp mtextProp;
            string tmp = String.Empty;
            for (int k = 0; k < optionsForm.MTexts.Count; k++)
            {
                mtextProp = optionsForm.MTexts[k];
                tmp += EditorOptions.AddNewMTextString(this.optionsForm.MTextPages[k], mtextProp.fontName, mtextProp.font, mtextProp.intColor);
            }
            if (tmp == String.Empty) return;
            bool wasCreate = false;
            if (image == null || image.Converter == null)
            {
                wasCreate = true;
                NewEntity(i, j);
                OnCreateNewCADImage();
            }
            else
            {
                NewEntity(i, j);
            }

            this.ColorEntity = CADConst.clNone;
            DPoint[] dPt = GetEntityCtrlPoint(1);
            CADMText cadText = new CADMText();
            cadText.Point = new DPoint(dPt[0].X, dPt[0].Y, dPt[0].Z);
            cadText.Text = tmp.Replace("\n", "");
            cadText.Angle = optionsForm.MTextRotation;
            cadText.LineSpacingFactor = optionsForm.LineSpacing;

            AddEntityToCollect(cadText);
            if (!wasCreate) parent.Invalidate();
        }
        /// <summary>
        /// Rewrites the two screen corners into four in the order p0, (p1.X,p0.Y), p1, (p0.X,p1.Y);
        /// for example (0,0),(10,5) becomes (0,0),(10,0),(10,5),(0,5). With two real points it
        /// inserts (r0.X,r1.Y) after r0 and appends (r1.X,r0.Y), giving four real points so
        /// GetEntityCtrlPoint uses them. Both added real corners take Z from the midpoint.
        /// </summary>
        private void FinishRectangle()
        {
            Point pt0 = (Point)newPoints[0], pt1 = (Point)newPoints[1];
            newPoints.Clear();

            newPoints.Add(pt0);
            newPoints.Add(new Point(pt1.X, pt0.Y));
            newPoints.Add(pt1);
            newPoints.Add(new Point(pt0.X, pt1.Y));

            if (newRealPoints.Count > 1)
            {
                DPoint realPt0 = (DPoint)newRealPoints[0], realPt1 = (DPoint)newRealPoints[1];
                DPoint dummyPt = DPoint.Middle(realPt0, realPt1);

                newRealPoints.Insert(1, new DPoint(realPt0.X, realPt1.Y, dummyPt.Z));
                newRealPoints.Add(new DPoint(realPt1.X, realPt0.Y, dummyPt.Z));
            }
            FinishPolyLine(true, 0);
        }
        /// <summary>
        /// Places the image inside the dragged box. The file is opened as a Bitmap only to check it
        /// loads; a missing or unreadable file returns without adding anything.
        /// </summary>
        private void FinishImage()
        {
            Rectangle rect = CADConst.SetNewRect((Point)newPoints[0], (Point)newPoints[1]);
            DPoint pt0 = OnGetRealPoint(rect.X, rect.Y);
            DPoint pt1 = OnGetRealPoint(rect.Right, rect.Bottom);
            DRect rctImage = new DRect(pt0.X, pt0.Y, pt1.X, pt1.Y);
        	CADImageEnt imageEnt = new CADImageEnt();
            string fileName = optionsForm.FileName;
            if (CADConst.IsWebPath(fileName))
            {
                try
                {
                    System.IO.Stream stream = CADConst.LoadDataFromWeb(fileName);
                    Bitmap bitmap = new Bitmap(stream);
                    stream.Close();
                }
                catch
                {
                    return;
                }
            }
            else
            {
                if (!System.IO.File.Exists(fileName)) return;
                try
                {
                    Bitmap bitmap = new Bitmap(fileName);
                }
                catch
                {
                    return;
                }
            }
            CADImageDef imageDef = new CADImageDef();
            imageDef.FileName = fileName;
            image.Converter.Loads(imageDef);
            imageEnt.ImageDef = imageDef;
            // corKoef compares picture and box aspect ratios to fit the picture inside the box.
            // Example: a 200x100 picture in a 10x10 box gives 100*10/(200*10) = 0.5, so the size
            // is 10 by 5; above 1 the width is reduced instead.
            double corKoef = imageDef.Picture.Height * rctImage.Width / (imageDef.Picture.Width * rctImage.Height);
            if (corKoef > 1)
                imageEnt.Size = new DPoint(rctImage.Width / corKoef, rctImage.Height, 0);
            else
                imageEnt.Size = new DPoint(rctImage.Width, rctImage.Height * corKoef, 0);
            imageEnt.Point = new DPoint(pt0.X, pt0.Y - imageEnt.Height, 0);
            image.Converter.ImageDefs.Add(imageEnt.ImageDef);
            
            AddEntityToCollect(imageEnt);
        }
        #endregion

		#region Poly in Hatch or FilledEntity
		/// <summary>
		/// Builds the fill from the current selection: isPattern true yields a CADCurvePolygon,
		/// otherwise a CADHatch. Each selected non-line entity starts its own boundary list, while
		/// consecutive lines share one list. Unsupported types call Disable but the loop continues.
		/// The hatch form gets the name USER and one pattern line.
		/// </summary>
		private void FinishShapeEntity(bool isPattern, string name)
		{
			CreateImageIfNeeded();
			
			CADCurvePolygon CADPolygon;
			if (isPattern) CADPolygon = new CADCurvePolygon();
			else CADPolygon = new CADHatch();
            CAD2DBoundaryList bdLst = null;
			for(int k = 0; k < this.image.Selector.SelectedEntities.Count; k++) 
			{
                CADEntity line = this.image.Selector.SelectedEntities[k] as CADEntity;
                if (!(line is CADLine))
                {
                    bdLst = new CAD2DBoundaryList();
                    CADPolygon.BoundaryData.Add(bdLst);
                }
                switch (line.EntType)
                { 
                    case EntityType.Polyline:
                    case EntityType.LWPolyline :
                        Add2DPolyline(line as CADPolyLine, bdLst);
                        break;
                    case EntityType.Line:
                        if (bdLst == null)
                        {
                            bdLst = new CAD2DBoundaryList();
                            CADPolygon.BoundaryData.Add(bdLst);
                        }
                        Add2DLine(line as CADLine, bdLst);
                        break;
                    case EntityType.Arc:
                        Add2DArc(line as CADArc, bdLst);
                        break;
                    case EntityType.Circle:
                        Add2DCircle(line as CADCircle, bdLst);
                        break;
                    case EntityType.Ellipse:
                        Add2DEllipse(line as CADEllipse, bdLst);
                        break;
                    case EntityType.Spline:
                        Add2DSpline(line as CADSpline, bdLst);
                        break;
                    default :
				        this.Disable();
				        break;
                }
			}
			
			if(!isPattern) 
			{
                ((CADHatch)CADPolygon).HatchName = "USER";
                HatchPatternData polygon = new HatchPatternData();
                polygon.baseP = new DPoint(0.0, 0.0, 0.0);
                polygon.offset = new DPoint(1.0, 1.0, 0.0);
                polygon.lineAngle = 10;
                polygon.isDash = false;
                polygon.lines = null;
                polygon.dashNum = 1;
                ((CADHatch)CADPolygon).HatchPatternData.Add(polygon);	
			}

            AddEntityToCollect(CADPolygon);
            this.Disable();
		}
        /// <summary>
        /// Boundary type 7 is used for polylines and 1 for all other curves. Vertices equal to the
        /// current end point are skipped. Closed is false when the first and last points match and
        /// true otherwise; for example a square listed with its first corner repeated at the end
        /// gets Closed false.
        /// </summary>
        private void Add2DPolyline(CADPolyLine ent, CAD2DBoundaryList LstBound)
        {
	        CAD2DPolyline PolyCurv = new CAD2DPolyline();
            LstBound.BoundaryType = 7;
	        int iCount = ent.Count;
            CADVertex entVertex;
            CAD2DPoint Pt = new CAD2DPoint();
            PolyCurv.Bulges=new CADCollection<float>();
	        for(int j = 0; j < iCount; j++) 
	        {
                entVertex = ent.Entities[j] as CADVertex;
		        Pt.X = entVertex.Point.X;
		        Pt.Y= entVertex.Point.Y;
		        if(j> 0 && Pt == PolyCurv.EndPoint) continue;
		        PolyCurv.AddVertex(Pt);
	        }
	        if(PolyCurv.StartPoint==PolyCurv.EndPoint) PolyCurv.Closed = false;
	        else PolyCurv.Closed = true;
            LstBound.Add(PolyCurv);
        }
        private void Add2DLine(CADLine ent, CAD2DBoundaryList LstBound)
        {
	        CAD2DLine LineCurv = new CAD2DLine();
            LstBound.BoundaryType = 1;
	        LineCurv.StartPoint = new CAD2DPoint(ent.Point.X, ent.Point.Y);
	        LineCurv.EndPoint = new CAD2DPoint(ent.Point1.X, ent.Point1.Y);
            LstBound.Add(LineCurv);
        }
        /// <summary>
        /// Copies the arc's centre, radius and parameters into a counter-clockwise 2D arc.
        /// </summary>
        private void Add2DArc(CADArc ent, CAD2DBoundaryList LstBound)
        {
            LstBound.BoundaryType = 1;
	        CAD2DArc ArcCurv = new CAD2DArc();
	        ArcCurv.CenterPoint = new CAD2DPoint(ent.Point.X, ent.Point.Y);
	        ArcCurv.Radius = ent.Radius;
	        ArcCurv.StartParam = ent.StartParam;
	        ArcCurv.EndParam = ent.EndParam;
	        ArcCurv.CounterClockWise = true;
            LstBound.Add(ArcCurv);
        }
        /// <summary>
        /// A circle becomes a full counter-clockwise 2D arc from 0 to 360.
        /// </summary>
        private void Add2DCircle(CADCircle ent, CAD2DBoundaryList LstBound)
        {
            LstBound.BoundaryType = 1;
	        CAD2DArc ArcCurv = new CAD2DArc();
	        ArcCurv.CenterPoint = new CAD2DPoint(ent.Point.X, ent.Point.Y);
	        ArcCurv.Radius = ent.Radius;
	        ArcCurv.StartParam = 0;
	        ArcCurv.EndParam = 360;
	        ArcCurv.CounterClockWise = true;
            LstBound.Add(ArcCurv);
        }
        /// <summary>
        /// The ellipse ratio is stored in Radius and the major-axis vector in MajorPoint, with
        /// IsAngleInParam false.
        /// </summary>
        private void Add2DEllipse(CADEllipse ent, CAD2DBoundaryList LstBound)
        {
            LstBound.BoundaryType = 1;
	        CAD2DEllipse EllipsetCurv = new CAD2DEllipse();
	        EllipsetCurv.CenterPoint = new CAD2DPoint(ent.Point.X, ent.Point.Y);
	        EllipsetCurv.MajorPoint = new CAD2DPoint(ent.RadPt.X,ent.RadPt.Y);
	        EllipsetCurv.Radius = ent.Ratio;
	        EllipsetCurv.StartParam = ent.StartParam;
	        EllipsetCurv.EndParam = ent.EndParam;
	        EllipsetCurv.IsAngleInParam = false;
	        EllipsetCurv.CounterClockWise = true;
            LstBound.Add(EllipsetCurv);
        }
        /// <summary>
        /// Copies control points as X,Y pairs and converts every knot to single precision.
        /// </summary>
        private void Add2DSpline(CADSpline ent, CAD2DBoundaryList LstBound)
        {
	        CAD2DSpline SplineCurv = new CAD2DSpline();
            LstBound.BoundaryType = 1;
	        int jCount = ent.Controls.Count, iCount = 0;
	        DPoint dPt;
	        for(int j=0; j<jCount; j++) 
	        {
                dPt = ent.Controls[j];
		        SplineCurv.AddControl(new CAD2DPoint(dPt.X,dPt.Y));
	        }
	        iCount = ent.Knots.Count;
	        for(int i = 0;  i < iCount; i++) 
	        {
		        SplineCurv.AddKnot(Convert.ToSingle(ent.Knots[i]));
	        }
            LstBound.Add(SplineCurv);
        }
        #endregion
		#endregion

		#endregion
	}
}
