/*
 * Shows a print document as a scrollable, zoomable grid of page images and lets the user click
 * pages to toggle them in a deselected list. Pages are produced lazily: the first paint that finds
 * no page list posts ComputePreview, which runs the document through a temporary preview
 * controller, stores one bitmap per page, then invalidates so the next paint lays them out. Layout
 * state (zoom, physicalSize, virtualSize, position) is recomputed by ComputeSize whenever
 * invalidPreview is false, and the mouse handler repeats the same geometry so clicks land on the
 * drawn pages. Scrolling and keyboard paging arrive as raw window messages in WndProc.
 */
namespace CADImport.Printing {
    using CADImport.Extensions.WinApiModule;
    using CADImport.FaceModule;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Drawing.Printing;
    using System.Drawing.Text;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using c;


    [DefaultProperty("Document")]
    public class PrintPreviewControlEx : Control {

        /// <summary>
        /// Pages previewed in the orientation they print: Mono's PreviewPrintController gives every page the paper's
        /// portrait size, so each page is drawn here on a bitmap of the paper turned for landscape
        /// </summary>
        private class OrientedPreviewController : PreviewPrintController {
            /// <summary>
            /// Filled in print order, one entry per page started; GeneratePreview copies it out
            /// after Print returns.
            /// </summary>
            internal readonly System.Collections.Generic.List<PreviewPageInfo> Pages = new System.Collections.Generic.List<PreviewPageInfo>();

            /// <summary>
            /// Called once per page; the bitmap takes the paper size with width and height swapped
            /// for landscape, e.g. 850x1100 paper in landscape yields an 1100x850 page, and that
            /// size is also recorded as the page's physical size that ComputeSize uses for zoom.
            /// </summary>
            public override Graphics OnStartPage(PrintDocument document, PrintPageEventArgs e) {
                PaperSize paper = e.PageSettings.PaperSize;
                Size size = e.PageSettings.Landscape ? new Size(paper.Height, paper.Width) : new Size(paper.Width, paper.Height);
                Pages.Add(new PreviewPageInfo(new Bitmap(size.Width, size.Height), size));
                Graphics graphics = Graphics.FromImage(Pages[Pages.Count - 1].Image);
                // Clearing to white gives the page a paper background before the document draws on
                // it.
                graphics.Clear(Color.White);
                return graphics;
            }
        }

        private int columns;
        private bool ctlAntiAlias;
        /// <summary>
        /// Top-left origin of the page grid in client pixels, after centering and subtracting the
        /// scroll position; written by OnPaint and HandleMouseDown and compared in OnResize.
        /// </summary>
        private Point pagesOffset;
        /// <summary>
        /// When true, ComputeSize recalculates zoom to fit the grid into the client area; setting
        /// Zoom turns it off.
        /// </summary>
        private bool doZoomToWidth;
        private static readonly object EVENT_STARTPAGECHANGED;
        /// <summary>
        /// False means the layout must be recomputed: OnPaint calls ComputeSize while it is false,
        /// and ComputeSize sets it back to true.
        /// </summary>
        private bool invalidPreview;
        private Size physicalSize;
        /// <summary>
        /// Per-axis factors read from the device context by SetPhysicalSize and used as percentages
        /// by getScaledValue and getCurrentValue to convert between layout units and client pixels.
        /// </summary>
        private Point physicalOffsetRTL;
        /// <summary>
        /// Set when printing the preview throws; OnPaint then shows an error text instead of
        /// scheduling another attempt, until InvalidatePreview clears it.
        /// </summary>
        private bool printError;
        private PrintDocument printDoc;
        /// <summary>
        /// Null means not generated yet; an empty array means there is no document or it produced
        /// no pages.
        /// </summary>
        private PreviewPageInfo[] pageInfo;
        /// <summary>
        /// Re-entrance guard for ComputePreview, so a computation requested while one is running
        /// does nothing.
        /// </summary>
        private bool pageInfoLock;
        private Point position;
        private int rows;
        /// <summary>
        /// Raw requested start page; the StartPage getter clamps it to the pages available.
        /// </summary>
        private int startPage;
        /// <summary>
        /// Used as the default gap between pages and as the small scroll step in
        /// ComputeNewPosition.
        /// </summary>
        private const int TABBING_MARGIN = 5;
        /// <summary>
        /// Large scroll step used by ComputeNewPosition.
        /// </summary>
        private const int TABBING_MARGIN_L1 = 50;
        private const int SIF_RANGE_PAGE = 3;
        /// <summary>
        /// Scrollable extent of the page grid in client pixels; set through UpdateScrollRange and
        /// used to clamp position.
        /// </summary>
        private Size virtualSize;
        internal Rectangle xorRect;
        /// <summary>
        /// Supplies the printable offsets and page pixel dimensions that OnPaint uses to draw the
        /// margin bands; must be assigned before pages are painted.
        /// </summary>
        internal PrintingForm printingForm;


        // Methods
        static PrintPreviewControlEx() {
            // Key under which StartPageChanged handlers are stored in the control's Events list.
            EVENT_STARTPAGECHANGED = new object();
            
            // Overlay for deselected pages: gray crosses over an empty background so the page
            // image shows through.
            PRIMARY_BRUSH = new HatchBrush(HatchStyle.DiagonalCross, Color.Gray, Color.Empty);
            // Fills the non-printable margin bands around each page image.
            SECONDARY_BRUSH = new HatchBrush(HatchStyle.Divot, Color.Gray, Color.White);
        }
        
        private int pageSpace = TABBING_MARGIN;
        private double zoom = 1.0;
        private readonly Pen outlinePen = new Pen(Brushes.Black, 0.1f);
        private ArrayList _deselectedPages = new ArrayList();

        public PrintPreviewControlEx() {
            virtualSize = new Size(1, 1);
            position = new Point(0, 0);
            startPage = 0;
            rows = 1;
            columns = 1;
            doZoomToWidth = true;
            invalidPreview = false;
            physicalSize = Size.Empty;
            physicalOffsetRTL = Point.Empty;
            // Overrides the field initializer; with auto zoom on, ComputeSize replaces this value
            // on the first layout anyway.
            zoom = 0.3;
            pageInfoLock = false;
            printError = false;
            ResetBackColor();
            ResetForeColor();
            Size = new Size(100, 100);
            // Resizing does not repaint everything by itself; OnResize decides whether the layout
            // or only the view needs invalidating.
            SetStyle(ControlStyles.ResizeRedraw, false);
            // OnPaint fills the whole background itself, so the system background erase is
            // skipped; with double buffering this avoids flicker.
            SetStyle(ControlStyles.Opaque, true);
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | 
            ControlStyles.DoubleBuffer, true);
            xorRect = new Rectangle();
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            Focus(); //Added this as the rendering control does not gain focus when clicked
            // A left click toggles the page under the pointer; right clicks are consumed here
            // without reaching base, so no MouseDown event is raised for them.
            switch (e.Button) {
                case MouseButtons.Left:
                this.HandleMouseDown(e.X, e.Y);
                return;

                case MouseButtons.Right:
                return;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            // Right-button releases likewise stop here and raise no MouseUp event.
            if (e.Button == MouseButtons.Right) {
                return;
            }
            base.OnMouseUp(e);
        }
        
        private void HandleMouseDown(int posX, int posY) {
            int hitPageNumber = 0;
            // Repeats OnPaint's geometry (scaled page size, centering, scroll offset and gaps) so
            // the rectangle tested here matches the one drawn.
            Size pageOffset = new Size(PrintPreviewControlEx.getScaledValue(new Point(this.physicalSize), this.physicalOffsetRTL));
            Point virtualSize = new Point(VirtualSize);
            // Centers the grid when it is smaller than the control and pins it to the left or top
            // edge otherwise; the scroll position then shifts it.
            Point point3 = new Point(Math.Max(0, (base.Size.Width - virtualSize.X) / 2), Math.Max(0, (base.Size.Height - virtualSize.Y) / 2));
            point3.X -= Position.X;
            point3.Y -= Position.Y;
            this.pagesOffset = point3;
            int num3 = PrintPreviewControlEx.getScaledValue(this.pageSpace, this.physicalOffsetRTL.X);
            int num4 = PrintPreviewControlEx.getScaledValue(this.pageSpace, this.physicalOffsetRTL.Y);

            Rectangle[] rectangleArray = new Rectangle[this.rows * this.columns];
            for (int j = 0; j < this.rows; j++) {
                for (int k = 0; k < this.columns; k++) {
                    // Cells are filled row by row from the start page, e.g. with 3 columns and
                    // start page 2, row 1 column 0 shows page 5.
                    int pageNumber = this.StartPage + k + (j * this.columns);
                    if (pageNumber < this.pageInfo.Length) {
                        // Each cell is preceded by one gap, so with gap 5 and page width 200,
                        // column 0 starts at offset 5 and column 1 at 210.
                        int num5 = point3.X + (num3 * (k + 1)) + (pageOffset.Width * k);
                        int num6 = point3.Y + (num4 * (j + 1)) + (pageOffset.Height * j);

                        hitPageNumber = pageNumber - this.StartPage;

                        rectangleArray[hitPageNumber] = new Rectangle(num5, num6, pageOffset.Width, pageOffset.Height);
                        if (checkWindow(rectangleArray[pageNumber - this.StartPage], posX, posY)) {
                            // Membership toggles: a page already in the list is restored, any
                            // other page is added; the stored value is the absolute page index,
                            // not the cell index.
                            if (_deselectedPages.IndexOf(pageNumber) != -1) {
                                _deselectedPages.Remove(pageNumber);
                                // Only the clicked page's rectangle is repainted, so the overlay
                                // appears or disappears without a full redraw.
                                Invalidate(rectangleArray[hitPageNumber]);
                            } else {
                                _deselectedPages.Add(pageNumber);
                                Invalidate(rectangleArray[hitPageNumber]);
                            }
                            
                            // Ends the scan of this row once a page is hit.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check if mouse click was within a window or not.
        /// </summary>
        private bool checkWindow(Rectangle window, int mouseX, int mouseY) {
            // Unlike Rectangle.Contains, all four edges count as inside, so a click exactly on the
            // right or bottom border still hits the page.
            if (window.Left <= mouseX && window.Right >= mouseX && window.Top <= mouseY && window.Bottom >= mouseY) {
                return true;
            } else
                return false;
        }

        private void DrawZoomRect() {
            // Draws the current xorRect on this control through PenXorDrawing.
            PenXorDrawing.DrawXORRectangle(this.xorRect.X, this.xorRect.Y, this.xorRect.Width, this.xorRect.Height, false, true, this, false);
        }

        internal static int GetLowWord(int n) {
            // Takes bits 0 to 15 of a packed value; for 0x00030004 this gives 4.
            return (n & 0xffff);
        }

        internal static int GetHighWord(int n) {
            // Takes bits 16 to 31; for 0x00030004 this gives 3.
            return ((n >> 0x10) & 0xffff);
        }
        
        private int ComputeNewPosition(Message m, int pos, int max) {
            // The low word of WParam picks the step: codes 0 and 1 move back or forward by the
            // small step, 2 and 3 by the large step, clamped to 0 or max, and 4 and 5 take the
            // position from the high word. Example: pos 30 with code 2 becomes 0, pos 120 with
            // code 2 becomes 70; other codes keep pos.
            switch (GetLowWord((int) m.WParam)) {
                case 0:
                if (pos <= TABBING_MARGIN) {
                    return 0;
                }
                pos -= TABBING_MARGIN;
                return pos;

                case 1:
                if (pos >= (max - TABBING_MARGIN)) {
                    return max;
                }
                pos += TABBING_MARGIN;
                return pos;

                case 2:
                if (pos <= TABBING_MARGIN_L1) {
                    return 0;
                }
                pos -= TABBING_MARGIN_L1;
                return pos;

                case 3:
                if (pos >= (max - TABBING_MARGIN_L1)) {
                    return max;
                }
                pos += TABBING_MARGIN_L1;
                return pos;

                case 4:
                case 5:
                pos = GetHighWord((int) m.WParam);
                return pos;
            }
            return pos;
        }

        private void ComputePreview() {
            // Runs only when no computation is in progress and no page list exists, so calls
            // posted after a success do nothing.
            if (!this.pageInfoLock) {
                this.pageInfoLock = true;
                try {
                    if (this.pageInfo == null) {
                        try {
                            this.GeneratePreview();
                        } catch (Exception) {
                            // The finally blocks still run, so the control is repainted and the
                            // lock released; GeneratePreview records its own failure in
                            // printError.
                            return;
                        } finally {
                            // Repaints whether or not generation worked, so OnPaint shows the
                            // pages, the error text or the empty text.
                            base.Invalidate();
                        }
                    }
                } finally {
                    this.pageInfoLock = false;
                }
            }
        }
        
        [Description("PrintPreviewControlComputeSize")]
        private void ComputeSize() {
            // With no pages there is nothing to size against; the layout is marked computed so
            // OnPaint does not call this again.
            if (pageInfo.Length == 0) {
                ClientSize = Size;
                invalidPreview = true;
                return;
            }
            SetPhysicalSize();
            // The client size is converted back into unscaled layout units so it can be compared
            // with the page's physical size.
            Size size = new Size(PrintPreviewControlEx.getCurrentValue(new Point(ClientSize), physicalOffsetRTL));
            Size size2 = pageInfo[StartPage].PhysicalSize;
            if (doZoomToWidth) {
                // Fit factor per axis: space left after one gap per cell, divided by the total
                // page extent. Example: client 810x600, 2 columns, 1 row, gap 5, page 1000x1250
                // gives 800/2000 = 0.4 and 595/1250 = 0.476, so zoom is 0.4 and the tighter axis
                // wins.
                double num = ((double) (size.Width - (pageSpace * columns))) / ((double) (columns * size2.Width));
                double num2 = ((double) (size.Height - (pageSpace * rows))) / ((double) (rows * size2.Height));
                zoom = Math.Min(num, num2);
            }
            // Continuing the example, the zoomed page is 400x500 and the grid 810x505, which is
            // scaled to client pixels to set the scroll range.
            physicalSize = new Size((int) (zoom * size2.Width), (int) (zoom * size2.Height));
            int width = (physicalSize.Width * columns) + (pageSpace * columns);
            int height = (physicalSize.Height * rows) + (pageSpace * rows);
            UpdateScrollRange(new Size(getScaledValue(new Point(width, height), physicalOffsetRTL)));
            invalidPreview = true;
        }

        /// <summary>
        /// Reads two device capability values through a temporary Graphics of this control; they
        /// become the percentage factors in physicalOffsetRTL.
        /// </summary>
        private void SetPhysicalSize() {
            Graphics graphics = base.CreateGraphics();
            IntPtr hdc = graphics.GetHdc();
            physicalOffsetRTL = new Point(GDIApi.GetDeviceCaps(hdc, 0x58), GDIApi.GetDeviceCaps(hdc, 0x5a));
            // The device context handle is released before the Graphics is disposed.
            graphics.ReleaseHdc(hdc);
            graphics.Dispose();
        }

        private void GeneratePreview() {
            // Remembered so the event fires if the new page count makes the clamped StartPage
            // differ.
            int startPage = this.StartPage;
            if (this.printDoc == null) {
                this.pageInfo = new PreviewPageInfo[0];
            } else {
                // The document's own controller is restored on both success and failure, so later
                // real printing uses it again.
                PrintController printController = this.printDoc.PrintController;
                OrientedPreviewController printController2 = new OrientedPreviewController();
                printController2.UseAntiAlias = this.ctlAntiAlias;
                this.printDoc.PrintController = printController2;
                try {
                    // Print runs the document's page events, and each page's drawing lands in a
                    // bitmap of the preview controller.
                    this.printDoc.Print();
                    this.pageInfo = printController2.Pages.ToArray();
                    this.printDoc.PrintController = printController;
                } catch {
                    this.printDoc.PrintController = printController;
                    // pageInfo is left as it was (null when called from ComputePreview), and
                    // printError makes OnPaint show the error text instead of retrying.
                    this.printError = true;
                    this.Text = "Error on create document";
                    return;
                }
            }
            if (startPage != this.StartPage) {
                this.OnStartPageChanged(EventArgs.Empty);
            }
        }
        
        private void InvalidateLayout() {
            // Clears the computed-layout flag and repaints the control and its children, so the
            // next paint recomputes sizes with the existing pages.
            invalidPreview = false;
            Invalidate(true);
        }

        public void InvalidatePreview() {
            // Drops the pages and any error so the next paint regenerates them from the document.
            pageInfo = null;
            printError = false;
            InvalidateLayout();
        }

        protected override void OnPaint(PaintEventArgs e) {
            Brush backBrush = new SolidBrush(BackColor);
            try {
                // No pages yet: paint background only, then either show a message or schedule
                // generation.
                if ((pageInfo == null) || (pageInfo.Length == 0)) {
                    e.Graphics.FillRectangle(backBrush, ClientRectangle);
                    // An empty page list shows "No pages" and a failed print shows "Exception";
                    // only the null, error-free state falls through to generation.
                    if (pageInfo != null || printError) {
                        StringFormat format = new StringFormat();
                        format.Alignment = StringAlignment.Center;
                        format.LineAlignment = StringAlignment.Center;
                        Brush foreBrush = new SolidBrush(ForeColor);
                        try {
                            if (printError) {
                                e.Graphics.DrawString("Exception", Font, foreBrush, ClientRectangle, format);
                            } else {
                                e.Graphics.DrawString("No pages", Font, foreBrush, ClientRectangle, format);
                            }
                        } finally {
                            foreBrush.Dispose();
                            format.Dispose();
                        }
                        base.OnPaint(e);
                        return;
                    }
                    // Generation is posted rather than run here, so printing does not happen
                    // inside the paint handler; ComputePreview invalidates afterwards to trigger a
                    // real paint.
                    this.BeginInvoke(new MethodInvoker(this.ComputePreview));
                    base.OnPaint(e);
                    return;
                }
                if (!invalidPreview) {
                    ComputeSize();
                }
                // Page size in client pixels; e.g. a layout width of 400 with a factor of 120
                // becomes 480.
                Size size = new Size(PrintPreviewControlEx.getScaledValue(new Point(physicalSize), physicalOffsetRTL));
                Point vSize = new Point(VirtualSize);
                Point point = new Point(Math.Max(0, (Size.Width - vSize.X) / 2), 
                    Math.Max(0, (Size.Height - vSize.Y) / 2));
                point.X -= this.Position.X;
                point.Y -= this.Position.Y;
                this.pagesOffset = point;
                int num = PrintPreviewControlEx.getScaledValue(pageSpace, physicalOffsetRTL.X);
                int num2 = PrintPreviewControlEx.getScaledValue(pageSpace, physicalOffsetRTL.Y);
                // Page rectangles are excluded from the clip so the background fill paints only
                // the space around them; the original clip is then restored.
                Region clip = e.Graphics.Clip;
                Rectangle[] rectangleArray = new Rectangle[rows * columns];
                try {
                    for (int i = 0; i < rows; i++) {
                        for (int j = 0; j < columns; j++) {
                            int pageNumber = this.StartPage + j + (i * columns);
                            if (pageNumber < pageInfo.Length) {
                                int x = point.X + (num * (j + 1)) + (size.Width * j);
                                int y = point.Y + (num2 * (i + 1)) + (size.Height * i);
                                // Indexed by cell position, so entry 0 is the start page.
                                rectangleArray[pageNumber - this.StartPage] = new Rectangle(x, y, size.Width, size.Height);
                                e.Graphics.ExcludeClip(rectangleArray[pageNumber - this.StartPage]);
                            }
                        }
                    }
                    e.Graphics.FillRectangle(backBrush, ClientRectangle);
                } finally {
                    e.Graphics.Clip = clip;
                }
                // Cells past the last page are skipped, which happens when the document has fewer
                // pages than grid cells.
                for (int k = 0; k < rectangleArray.Length; k++) {
                    if ((k + this.StartPage) < pageInfo.Length) {
                        Rectangle rect = rectangleArray[k];
                        Rectangle clipRect = rect;

                        // Pages outside the repaint area are not redrawn.
                        if (e.Graphics.Clip.IsVisible(rect)) {
                            e.Graphics.DrawRectangle(outlinePen, rect);
                            // The area inside the one-pixel outline is filled with ForeColor
                            // before the image is drawn.
                            rect.Inflate(-1, -1);
                            e.Graphics.FillRectangle(new SolidBrush(ForeColor), rect);
                            try
                            {
                            // Converts the printable offset from page pixels to preview pixels by
                            // the ratio of drawn width to page width, e.g. offset 25 on an
                            // 850-pixel page drawn 170 wide gives a 5-pixel band.
                            float pageBorderWidth = printingForm.printableOffsetX * ((float) rect.Width / (float) printingForm.pageWidthPixels);
                            float pageBorderHeight = printingForm.printableOffsetY * ((float) rect.Height / (float) printingForm.pageHeightPixels);
                            
                                Image image = pageInfo[k + this.StartPage].Image;
                                if (image != null && (e.Graphics.Clip.IsVisible(rect))) {
                                    Region region = e.Graphics.Clip;
                                    try {
                                        Rectangle modifiedRect1 = clipRect;
                                        // The image is clipped to the page shrunk by the margin
                                        // bands and shifted right and down by the same amounts, so
                                        // its top-left sits at the printable origin and its
                                        // overhang is cut off.
                                        modifiedRect1.Inflate(-(int) pageBorderWidth, -(int) pageBorderHeight);
                                        e.Graphics.Clip = new Region(modifiedRect1);

                                        clipRect.X += (int)pageBorderWidth;
                                        clipRect.Y += (int)pageBorderHeight;

                                        e.Graphics.DrawImage(image, clipRect);
                                    } finally {
                                        // Restores the clip so the bands and the remaining pages
                                        // are not limited to this page's inner area.
                                        e.Graphics.Clip = region;
                                    }
                                }

                                // Bands on the bottom, left, right and top mark the non-printable
                                // margins over the page edges.
                                e.Graphics.FillRectangle(SECONDARY_BRUSH, rect.Left, rect.Bottom - pageBorderHeight, rect.Width, pageBorderHeight);
                                e.Graphics.FillRectangle(SECONDARY_BRUSH, rect.Left, rect.Top, pageBorderWidth, rect.Height);
                                e.Graphics.FillRectangle(SECONDARY_BRUSH, rect.Right - pageBorderWidth, rect.Top, pageBorderWidth, rect.Height);
                                e.Graphics.FillRectangle(SECONDARY_BRUSH, rect.Left, rect.Top, rect.Width, pageBorderHeight);
                            }
                            catch
                            {
                                // Any exception here ends painting for the remaining pages and
                                // skips base.OnPaint; the background brush is still disposed by
                                // the outer finally.
                                return;
                            }
                            // The overlay is keyed by absolute page index, matching what
                            // HandleMouseDown stores.
                            if(_deselectedPages.IndexOf(k + this.StartPage) != -1)
                            {
                                e.Graphics.FillRectangle(PRIMARY_BRUSH, rect);
                            }
                        }
                    }
                }
            }
            finally {
                backBrush.Dispose();
            }

            base.OnPaint(e);
        }
        
        protected override void OnResize(EventArgs eventargs) {
            // Auto zoom depends on the client size, so the whole layout is recomputed; with a
            // fixed zoom only the centering can change, and a repaint happens only if the grid
            // origin moves.
            if (this.doZoomToWidth) {
                this.InvalidateLayout();
            } else {
                Point vSize = new Point(VirtualSize);
                Point point2 = new Point(Math.Max(0, (Size.Width - vSize.X) / 2),
                    Math.Max(0, (Size.Height - vSize.Y) / 2));
                point2.X -= Position.X;
                point2.Y -= Position.Y;
                if (((this.pagesOffset.X != point2.X) || (this.pagesOffset.Y != point2.Y))) {
                    Invalidate();
                }
            }
            base.OnResize(eventargs);
        }
        
        protected virtual void OnStartPageChanged(EventArgs e) {
            EventHandler handler = Events[EVENT_STARTPAGECHANGED] as EventHandler;
            if (handler != null) {
                handler(this, e);
            }
        }

        private void processKey(ref Message m) {
            // Modifier state is merged in so Ctrl combinations can be told apart; the switch looks
            // only at the key code part.
            Keys keys = ((Keys) ((int) m.WParam)) | ModifierKeys;
            Keys keys2 = keys & Keys.KeyCode;
            switch (keys2) {
                case Keys.Prior:
                // Page Up and Page Down step the start page by one; the StartPage getter keeps the
                // visible value within range.
                StartPage--;
                return;

                case Keys.Next:
                StartPage++;
                return;

                case Keys.End:
                if ((keys & Keys.Modifiers) == Keys.Control) {
                    // Sets a value past the end that the getter clamps, e.g. 10 pages in a 2x2
                    // grid shows pages from index 6.
                    this.StartPage = this.pageInfo.Length;
                }
                return;

                case Keys.Home:
                // Home without Ctrl is ignored; Ctrl+Home returns to the first page.
                if ((keys & Keys.Modifiers) != Keys.Control) {
                    return;
                }
                this.StartPage = 0;
                return;
            }
        }

        /// <summary>
        /// Applies a percentage factor per axis.
        /// </summary>
        private static Point getScaledValue(Point size, Point scale) {
            return new Point(PrintPreviewControlEx.getScaledValue(size.X, scale.X),
                PrintPreviewControlEx.getScaledValue(size.Y, scale.Y));
        }

        private static Size getScaledSize(Size size, Point scale) {
            return new Size(PrintPreviewControlEx.getScaledValue(size.Width, scale.X),
                PrintPreviewControlEx.getScaledValue(size.Height, scale.Y));
        }

        private static int getScaledValue(int size, int scale) {
            // Integer math truncates: 250 with factor 120 gives 300, and 7 with factor 150 gives
            // 10.
            return ((size * scale) / 100);
        }

        private static Point getCurrentValue(Point size, Point scale) {
            return new Point(PrintPreviewControlEx.getCurrentValue(size.X, scale.X),
                PrintPreviewControlEx.getCurrentValue(size.Y, scale.Y));
        }

        private static Size getCurrentValue(Size size, Point scale) {
            return new Size(PrintPreviewControlEx.getCurrentValue(size.Width, scale.X),
                PrintPreviewControlEx.getCurrentValue(size.Height, scale.Y));
        }

        private static int getCurrentValue(int size, int scale) {
            // Inverse of getScaledValue, also truncating, so a round trip can lose a unit: 10 with
            // factor 150 gives 6, not 7. A factor of 0 throws DivideByZeroException.
            return ((size * 100) / scale);
        }

        private void setPosition(Point value) {
            Point position = this.position;
            this.position = value;
            // The upper clamp comes before the lower one so that, when the grid is smaller than
            // the control, the negative maximum ends as 0; e.g. virtual width 300, control 500,
            // requested 40 gives min(40, -200), then 0.
            this.position.X = Math.Min(this.position.X, (int) (this.virtualSize.Width - base.Width));
            this.position.Y = Math.Min(this.position.Y, (int) (this.virtualSize.Height - base.Height));
            if (this.position.X < 0) {
                this.position.X = 0;
            }
            if (this.position.Y < 0) {
                this.position.Y = 0;
            }
            Rectangle clientRectangle = ClientRectangle;
            RECT rect = RECT.FromXYWH(clientRectangle.X, 
                clientRectangle.Y, clientRectangle.Width, clientRectangle.Height);
            // The client area is scrolled by old minus new position, so moving down by 50 shifts
            // existing pixels up by 50 and only the exposed strip needs repainting.
            ScrollNativeMethods.ScrollWindow(new HandleRef(this, Handle), position.X - this.position.X,
                position.Y - this.position.Y, ref rect, ref rect);
            // Bar 0 receives the horizontal position and bar 1 the vertical one.
            ScrollNativeMethods.SetScrollPos(new HandleRef(this, Handle), 0, this.position.X, true);
            ScrollNativeMethods.SetScrollPos(new HandleRef(this, Handle), 1, this.position.Y, true);
        }

        internal void UpdateScrollRange(Size value) {
            // The old position is re-applied after the extent changes so it is clamped to the new
            // range.
            Point position = this.position;
            this.virtualSize = value;
            this.setPosition(position);
            SCROLLINFO lParam = new SCROLLINFO();
            // The range runs to the larger of control and grid size minus one, with a page of the
            // control size, so the farthest position equals grid minus control size, the limit
            // setPosition enforces; e.g. height 400 and grid 1000 gives range 0 to 999 with page
            // 400.
            lParam.SetParams(SIF_RANGE_PAGE, 0, Math.Max(Height, this.virtualSize.Height) - 1, Height, 0);
            ScrollNativeMethods.SetScrollInfo(new HandleRef(this, Handle), 1, ref lParam, true);
            // The same structure is reused for the other bar, changing only the maximum and page.
            lParam.nMax = Math.Max(Width, this.virtualSize.Width) - 1;
            lParam.nPage = Width;
            ScrollNativeMethods.SetScrollInfo(new HandleRef(this, Handle), 0, ref lParam, true);
        }

        private void WmHScroll(ref Message m) {
            // A nonzero LParam goes to the default handling; only messages with zero LParam move
            // this control's own position.
            if (m.LParam != IntPtr.Zero) {
                base.WndProc(ref m);
            } else {
                Point position = this.position;
                // The limit passed to ComputeNewPosition is the larger of control and grid size;
                // setPosition then clamps the result further.
                int max = Math.Max(Width, this.virtualSize.Width);
                position.X = this.ComputeNewPosition(m, this.position.X, max);
                this.Position = position;
            }
        }

        private void WmVScroll(ref Message m) {
            // Same handling as WmHScroll, on the vertical axis.
            if (m.LParam != IntPtr.Zero) {
                base.WndProc(ref m);
            } else {
                Point position = this.position;
                int max = Math.Max(Height, this.virtualSize.Height);
                position.Y = this.ComputeNewPosition(m, this.position.Y, max);
                this.Position = position;
            }
        }

        protected override void WndProc(ref Message m) {
            // Exceptions thrown while handling any message are caught and discarded.
            try {
                // Three message codes are handled here, one by the key handler and two by the
                // horizontal and vertical scroll handlers; all others reach base.
                switch (m.Msg) {
                    case 0x100:
                        this.processKey(ref m);
                        return;

                    case 0x114:
                        this.WmHScroll(ref m);
                        return;

                    case 0x115:
                        this.WmVScroll(ref m);
                        return;
                }
                base.WndProc(ref m);
            } catch { }
        }
        
        // Properties
        [DefaultValue(true)]
        public bool AutoZoom {
            get {
                return this.doZoomToWidth;
            }
            set {
                // Takes effect at the next paint through InvalidateLayout.
                this.doZoomToWidth = value;
                InvalidateLayout();
            }
        }

        [DefaultValue(1)]
        public int Columns {
            get {
                return this.columns;
            }
            set {
                // Changing the grid shape only relayouts; the page list is kept.
                columns = value;
                InvalidateLayout();
            }
        }
        
        protected override CreateParams CreateParams {
            get {
                CreateParams createParams = base.CreateParams;
                // Two style bits are ORed onto the base parameters so the inherited styles are
                // kept.
                createParams.Style |= 0x100000;
                createParams.Style |= 0x200000;
                return createParams;
            }
        }

        [DefaultValue((string) null)]
        public PrintDocument Document {
            get {
                return this.printDoc;
            }
            set {
                // Deselections refer to page indices of the previous document, so they are cleared
                // before the new one is previewed.
                this._deselectedPages.Clear();
                this.printDoc = value;
                this.InvalidatePreview();
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private Point Position {
            get {
                return this.position;
            }
            set {
                // Goes through setPosition, which clamps and scrolls the window.
                this.setPosition(value);
            }
        }

        [DefaultValue(1)]
        public int Rows {
            get {
                return this.rows;
            }
            set {
                // Also changes the StartPage clamp, which subtracts rows times columns.
                rows = value;
                InvalidateLayout();
            }
        }
        
        /// <summary>
        /// Function to return the start page of the document
        /// </summary>
        [DefaultValue(0)]
        public int StartPage {
            get {
                int startPage = this.startPage;
                if (this.pageInfo != null) {
                    // Keeps a full grid visible when possible: with 10 pages and a 2x2 grid, a
                    // stored 8 reads as 6; with fewer pages than cells the result is negative and
                    // the next line raises it to 0.
                    startPage = Math.Min(startPage, (this.pageInfo.Length - (rows * columns)));
                }
                return Math.Max(startPage, 0);
            }
            set {
                // The comparison uses the raw field, so a value the getter would clamp to the same
                // page still relayouts and raises the event.
                if (value != this.startPage) {
                    this.startPage = value;
                    this.InvalidateLayout();
                    this.OnStartPageChanged(EventArgs.Empty);
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false), Bindable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string Text {
            get {
                return base.Text;
            }
            set {
                // GeneratePreview writes its error message here.
                base.Text = value;
            }
        }

        /// <summary>
        /// AntiAlias for the printed image
        /// </summary>
        [DefaultValue(false)]
        public bool UseAntiAlias {
            get {
                return this.ctlAntiAlias;
            }
            set {
                // Read only by GeneratePreview, so a change shows after the next
                // InvalidatePreview; the setter does not repaint.
                this.ctlAntiAlias = value;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private Size VirtualSize {
            get {
                return this.virtualSize;
            }
            set {
                // Updates the scroll range and repaints.
                this.UpdateScrollRange(value);
                Invalidate();
            }
        }

        public System.Collections.ArrayList DeselectedPages
        {
            get{ return _deselectedPages;}
            // Holds absolute page indices toggled by clicks; replacing the list does not repaint.
            set{_deselectedPages = value;}
        }

        public double Zoom {
            get {
                return this.zoom;
            }
            set {
                // Zero, negative and near-zero values are rejected, since zoom scales every page
                // size.
                if (value <= CADMath.accuracy) {
                    throw new ArgumentException("PrintPreviewControlZoomNegative");
                }
                // An explicit zoom turns auto zoom off so ComputeSize keeps this value.
                this.doZoomToWidth = false;
                this.zoom = value;
                this.InvalidateLayout();
            }
        }

        public event EventHandler StartPageChanged {
            add {
                // Handlers are stored in the control's Events list under the static key and raised
                // by OnStartPageChanged.
                Events.AddHandler(PrintPreviewControlEx.EVENT_STARTPAGECHANGED, value);
            }
            remove {
                Events.RemoveHandler(PrintPreviewControlEx.EVENT_STARTPAGECHANGED, value);
            }
        }
        /// <summary>
        /// Assigned in the static constructor before any instance exists.
        /// </summary>
        private static readonly HatchBrush PRIMARY_BRUSH;
        private static readonly HatchBrush SECONDARY_BRUSH;
    }

   
}
