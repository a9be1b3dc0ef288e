/*
 * A custom-painted, scrollable grid control that lays out the items in Items row by row, one cell
 * per header in Columns, so item i lands in column i modulo the column count. Painting draws grid
 * lines, then items, then headers on top, and records every item's rectangle in coord. Selection
 * and invalidation later reuse those rectangles. Scrolling keeps an offset psView inside a virtual
 * size szView: SetScrollSize and SetScrollPosition clamp it and sync the native scroll bars, and
 * WndProc routes scroll and wheel messages to them. A mouse click maps its point to a cell number
 * and toggles the whole row, keeping SelectedCells in step and raising the selection events, while
 * SetAutoSize widens columns to fit their text and sets the virtual size.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using CADImport.Extensions;
using CADImport;
using c;

namespace CADImport.FaceModule
{
    public class CADListView : UserControl
    {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// ListHeader collection.
        /// </summary>
        private ListHeaderCollection lhcollHeader;
        /// <summary>
        /// Item brush.
        /// </summary>
        private SolidBrush bblItemBrush;		
        /// <summary>
        /// Header brush.
        /// </summary>
        private SolidBrush bblHeaderBrush;
        /// <summary>
        /// Шрифт заголовка.
        /// </summary>
        private Font ifnHeaderFont;
        /// <summary>
        /// Шрифт варианта.
        /// </summary>
        private Font rfnItemFont;
        /// <summary>
        /// Высота заголовка.
        /// </summary>
        private int nHeight;
        /// <summary>
        /// Высота основной ячейки.
        /// </summary>
        private int nItemHeight;
        /// <summary>
        /// Перо для сетки.
        /// </summary>
        private Pen plGrid;
        /// <summary>
        /// Показывать сетку нет/да.
        /// </summary>
        private bool bbShowGrid;		
        /// <summary>
        /// Строковой формат для заголовка.
        /// </summary>
        private StringFormat sfHeader;
        /// <summary>
        /// Строковой формат для варианта.
        /// </summary>
        private StringFormat sfItem;
        /// <summary>
        /// Item collection.
        /// </summary>
        private ListItemCollection lstItemColl;
        /// <summary>
		/// Размер окна
        /// </summary>
        private Size szView;
        /// <summary>
		/// Позиция окна.
        /// </summary>
        private Point psView;
        /// <summary>
        /// Selection brush.
        /// </summary>
        private Brush selectionBrush;
        /// <summary>
		/// Координаты ячеек.
        /// </summary>
        private ArrayList coord;
        /// <summary>
		/// Выбранные ячейки.
        /// </summary>
        private ArrayList selectedells;
        /// <summary>
		/// Включен ли множественный выбор.
        /// </summary>
        private bool multieselect;
        /// <summary>
        /// Win32 message and scroll-bar codes used by WndProc, SetScrollSize and Scroll;
        /// SB_PAGEDOWN is the only page command among them.
        /// </summary>
        private const int WM_HSCROLL = 0x0114;
        private const int WM_VSCROLL = 0x0115;
        private const int WM_MOUSEWHEEL = 0x020A;
        private const int SB_HORZ = 0;
        private const int SB_VERT = 1;
        private const int SB_LINEUP = 0;
        private const int SB_LINEDOWN = 1;
        private const int SB_PAGEDOWN = 3;
        private const int SB_THUMBPOSITION = 4;
        private const int SB_THUMBTRACK = 5;
        /// <summary>
        /// Событие при выборе ячейки.
        /// </summary>
        public event ListCellSelectEventHandler SelectCellEvent;
        /// <summary>
        /// Событие при выборе элемента.
        /// </summary>
        public event ListItemSelectEventHandler SelectItemEvent;
        /// <summary>
        /// Цвет выделения.
        /// </summary>
        public Color SelectColor
        {
            get
            {
                // Returns Color.Empty when the selection brush is not a SolidBrush.
                if( selectionBrush is SolidBrush)
                {
                    return ( (SolidBrush)selectionBrush ).Color;
                }
                return Color.Empty;
            }
            set
            {
                selectionBrush = new SolidBrush( value );
            }
        }
        /// <summary>
        /// Размер окна.
        /// </summary>		
        public Size ViewSize
        {
            get
            {
                return szView;
            }
            set
            {
                // Stores the virtual size only; the scroll bars and position are not updated until
                // SetScrollSize runs, for example on a resize.
                szView = value;
            }
        }
        private ImageList imageList;
        /// <summary>
        /// Список картинок.
        /// </summary>
        public System.Windows.Forms.ImageList ImageList
        {
            get
            {
                return imageList;
            }
            set
            {
                imageList = value;
            }
        }
        /// <summary>
        /// Очистка компонента.
        /// </summary>
        public void Clear()
        {
            // Empties items and columns; SelectedCells and the Selected flags it tracks are left
            // as they are.
            Items.Clear();
            Columns.Clear();
        }
        /// <summary>
        /// Вызывает событие SelectCellEvent.
        /// </summary>
        public void OnSelectCell( ListItem item, ListEventSelectArgs e )
        {
            if( SelectCellEvent != null)
            {
                SelectCellEvent( item, e );
            }
        }
        /// <summary>
        /// Вызывает событие SelectItemEvent.
        /// </summary>
        public void OnSelectItem( ArrayList items, ListEventSelectArgs e )
        {
            if( SelectItemEvent != null)
            {
                SelectItemEvent( items, e );
            }
        }
		/// <summary>
		/// Коллекция выделенных ячеек.
		/// </summary>
        public ArrayList SelectedCells
        {
            get
            {
                // Returns the live list that Select, CatchCell and Deselect modify, not a copy.
                return selectedells;
            }
        }
		/// <summary>
		/// Множественный выбор.
		/// </summary>
        public bool MultipleSelection
        {
            get
            {
                return multieselect;
            }
            set
            {
                multieselect = value;
            }
        }
        /// <summary>
        /// Item collection.
        /// </summary>
        public ListItemCollection Items
        {
            get
            {
                return lstItemColl;
            }
        }		
        /// <summary>
        /// Header's string format.
        /// </summary>
        public StringFormat HeaderStringFormat
        {
            get
            {
                return sfHeader;
            }
            set
            {
                sfHeader = value;
            }
        }
        /// <summary>
        /// Items' string format.
        /// </summary>
        public StringFormat ItemStringFormat
        {
            get
            {
                return sfItem;
            }
            set
            {
                sfItem = value;
            }
        }
        /// <summary>
        /// Показывать/скрывать сетку.
        /// </summary>
        public bool ShowGrid
        {
            get
            {
                return bbShowGrid;
            }
            set
            {
                bbShowGrid = value;
            }
        }
        /// <summary>
        /// Color of the grid.
        /// </summary>
        public Color GridColor
        {
            get
            {
                if( plGrid != null)
                {
                    return plGrid.Color;
                }
                return Color.Empty;
            }
            set
            {
                // The pen is replaced only when one already exists and the value is not
                // Color.Empty; otherwise the assignment is ignored.
                if( plGrid != null && value != Color.Empty )
                {
                    plGrid = new Pen( value );
                }
            }
        }		
        /// <summary>
        /// Item's height.
        /// </summary>
        public int CellHeight
        {
            get
            {
                return nItemHeight;
            }
            set
            {
                // Row height used by painting, grid lines and hit testing; SetAutoSize may raise
                // it.
                nItemHeight = value;
            }
        }
        /// <summary>
        /// Header's height.
        /// </summary>
        public int HeaderHeight
        {
            get
            {
                return nHeight;
            }
            set
            {
                // Header strip height; clicks at or above it select nothing, and SetAutoSize may
                // raise it.
                nHeight = value;
            }
        }
        /// <summary>
        /// Font of the headers.
        /// </summary>
        public Font HeaderFont
        {
            get
            {
                return ifnHeaderFont;
            }
            set
            {
                ifnHeaderFont = value;
            }
        }
        /// <summary>
        /// Items' font.
        /// </summary>
        public Font ItemFont
        {
            get
            {
                return rfnItemFont;
            }
            set
            {
                rfnItemFont = value;
            }
        }
        /// <summary>
        /// Headers' color.
        /// </summary>
        public Color HeaderColor
        {
            get
            {
                if( bblHeaderBrush !=null)
                {
                    return bblHeaderBrush.Color;
                }
                return Color.Empty;
            }
            set
            {
                bblHeaderBrush = new SolidBrush( value );
            }
        }
        /// <summary>
        /// Items' color.
        /// </summary>
        public Color ItemColor
        {
            get
            {
                if( bblItemBrush != null)
                {
                    return bblItemBrush.Color;
                }
                return Color.Empty;
            }
            set
            {
                bblItemBrush = new SolidBrush( value );
            }		
        }
        /// <summary>
        /// Хедеры.
        /// </summary>
		[Localizable(true), MergableProperty(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ListHeaderCollection Columns
        {
            get
            {
                return lhcollHeader;
            }
        }
        public CADListView()
        {
            // Double buffering with all painting done in WM_PAINT keeps the full repaints that
            // every scroll triggers from flickering.
            SetStyle( ControlStyles.UserPaint |
                      ControlStyles.AllPaintingInWmPaint |
                      ControlStyles.DoubleBuffer, true );
            // Defaults must exist before InitializeComponent sets Size, which raises OnResize and
            // reads szView.
            AttributeInit();
            InitializeComponent();
        }
        private void AttributeInit()
        {
            this.BackColor = Color.White;
            lhcollHeader = new ListHeaderCollection();                     
            bblHeaderBrush = new SolidBrush( SystemColors.Control );
            bblItemBrush = new SolidBrush( Color.Black );
            ifnHeaderFont = new Font( "Arial", 9F, FontStyle.Bold);
            rfnItemFont = new Font( "Arial", 9F, FontStyle.Regular );
            // Default header is 24 px and rows are 18 px; SetAutoSize can enlarge both.
            nHeight = 24;
            nItemHeight = 18;
            // Starts with a shared system pen; a GridColor change swaps in a new Pen.
            plGrid = Pens.WhiteSmoke;
            bbShowGrid = true;				       
                        
            sfHeader = new StringFormat();            
            sfHeader.Trimming = StringTrimming.Character;            
            sfHeader.Alignment = StringAlignment.Center;            
            sfHeader.LineAlignment = StringAlignment.Center;            
            sfItem = new StringFormat();            
            sfItem.Trimming = StringTrimming.Character;           
            sfItem.Alignment = StringAlignment.Near;            
            sfItem.LineAlignment = StringAlignment.Center;            
            lstItemColl = new ListItemCollection();            
            // Virtual size starts at 1x1, so SetScrollPosition clamps any position to 0 until a
            // real size is set.
            szView = new Size( 1, 1 );            
            psView = new Point( 0, 0 );            
            selectionBrush = new SolidBrush( SystemColors.Desktop );
            // coord holds one rectangle per item index and is refilled on each paint that has
            // items.
            coord = new ArrayList();
            selectedells = new ArrayList();
            multieselect = false;
        }
        /// <summary>
        /// Позиция окна.
        /// </summary>
        public Point Position
        {
            get
            {
                return psView;
            }
            set
            {
                // Goes through SetScrollPosition, so the value is clamped and the window contents
                // and scroll bars follow.
                SetScrollPosition( value );
            }
        }
        /// <summary>
        /// Освобождение ресурсов занимаемых памятью.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code
        /// <summary>
        /// Обязательная функция конструктора.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // ListControl
            // 
            this.Name = "CADListView";
            this.Size = new System.Drawing.Size(312, 432);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ListControlPaint);

        }
        #endregion
        private void ListControlPaint(object sender, PaintEventArgs e)
        {
            CreatePaint(e.Graphics);
        }
		/// <summary>
		/// Создание полей и текста.
		/// </summary>        
        private void CreatePaint( Graphics g )
        {
            g.CompositingQuality = CompositingQuality.HighQuality;
            // Order matters: grid lines first, items over them, headers last so rows scrolled up
            // under the header strip are covered.
            DrawGrid( g );  
            PaintItems( g );
            DrawHeaders( g );
        }
		/// <summary>
		/// Отображение сетки, если она включена.
		/// </summary>
        protected void DrawGrid( Graphics g )
        {
            if( ShowGrid)
            {
                DrawGridLines( g );
            }
        }
        protected void DrawHeaders( Graphics g )
        {
            ListHeader h;
            int x = 0;
            Rectangle r = Rectangle.Empty;
            if( Columns != null )
            {
                for( int i = 0; i < Columns.Count; i++)
                {
                    h = Columns[i];
                    // Header cells move with horizontal scroll only and stay at y = 0 whatever the
                    // vertical offset.
                    r = new Rectangle( x - psView.X, 0, h.Width, HeaderHeight );
                    // Headers outside the clip area are skipped, but x still advances so later
                    // columns stay aligned.
                    if( g.IsVisible( r ) ) 
                    {
                        g.FillRectangle( bblHeaderBrush, r );
                        g.DrawString( h.Text, HeaderFont, Brushes.Black, r, sfHeader);
                        g.DrawRectangle(Pens.Black, r);
                    }
                    x += h.Width;
                }
            }
            // Fills the strip right of the last column; its Y and Height come from the last header
            // rectangle, so with no columns r is Rectangle.Empty and the filler has zero height.
            r.X = x - psView.X;
            r.Width = this.ClientRectangle.Width - x - 1;
            g.FillRectangle( bblHeaderBrush, r );
            g.DrawRectangle(Pens.Black, r);
            
        }  
		/// <summary>
		/// Отображение линий сетки.
		/// </summary>
        private void DrawGridLines( Graphics g )
        {
            // With no columns neither vertical nor horizontal lines are drawn.
            if( Columns.Count == 0 ) return;
            // A vertical line is drawn at each column's left edge, shifted by the horizontal
            // scroll, and one more at the right edge of the last column.
            int x = -Position.X;
            ListHeader h;
            if( Columns != null)
            {
                for( int i = 0; i < Columns.Count; i++)
                {
                    h = Columns[i];
                    g.DrawLine( plGrid, x, HeaderHeight + 1,
                        x, this.ClientRectangle.Height - HeaderHeight - 1);
                    x += h.Width;
                }
            }
            g.DrawLine( plGrid, x, HeaderHeight + 1, x, this.ClientRectangle.Height - HeaderHeight - 1);
            // Horizontal lines repeat every CellHeight from the header bottom, offset by the
            // vertical scroll; HeaderHeight 24, CellHeight 18 and Position.Y 10 give lines at y =
            // 14, 32, 50 and so on down to the client bottom.
            int y = HeaderHeight - Position.Y;
            while(  y < this.ClientRectangle.Height )
            {
                g.DrawLine( plGrid, this.ClientRectangle.Left + 1, y,
                    this.ClientRectangle.Width - 2, y );
                y += CellHeight;
            }
        }        
		/// <summary>
		/// Создание варианта.
		/// </summary>
        private void PaintItems( Graphics g )
        {
            // When there are no items the method returns before coord is cleared, so coord keeps
            // its earlier rectangles.
            if( Items == null ) return;
            if( Items.Count == 0 ) return;
            int rwIndex = 0;
            int x = 0;
            int y = HeaderHeight;
            int initX, initY;
            ListHeader h;
            ListItem item;
            Rectangle r;
            // A non-empty Items list needs at least one column, since each item's column is its
            // index modulo colCount.
            int colCount = Columns.Count;
			// Очищаем коорд. массив.
			coord.Clear();
            for( int i = 0; i < Items.Count; i++)
            {
                // Below colCount the column is i itself, after that i % colCount; with 3 columns,
                // item 7 falls in column 1.
                if (i >= colCount )
                {
                    rwIndex = i % colCount;
                }
                else
                {
                    rwIndex = i;
                }
                h = Columns[rwIndex]; 
                item = Items[i];
                // Cells are inset 2 px from their grid origin and drawn 2 px smaller; with no
                // scroll, a 24 px header and CellHeight 18, the first cell is (2, 26, width - 2,
                // 16).
                initX = -psView.X + x +2;
                initY = -psView.Y + y +2;
                r = new Rectangle( initX, initY,
                    h.Width - 2, CellHeight - 2 );
				// пишем в коорд. массив.
				coord.Add( r );		
                // Every item's rectangle is already in coord before this check, so hit and
                // invalidation lookups work for off-screen cells too; cells whose bottom is not
                // below the header line are not drawn.
                if( r.Bottom > HeaderHeight && g.IsVisible( r ) )
                {
                    // Per-cell layer order is back-color fill, selection overlay, image, text,
                    // then the optional color swatch, so the selection tints the back color but
                    // not the image or text.
                    DrawItem( g, item , r );
                    if( item.Selected ) 
                    {
                        g.FillRectangle( selectionBrush, r );
                    } 
                    OnDrawItem( g, item, r );
                    OnDrawText( g, item, r);
                    if( item.DrawColorRect)
                    {
                        ColorRectPaint( g, item, r );
                    }
                }    
                // After a row's last column, x resets and y moves down one row; otherwise x
                // advances by this column's width.
                if( rwIndex + 1 >= colCount )
                {
                    x = 0;
                    y += CellHeight;
                    continue;
                }
                x += h.Width;
            } 
        }
		/// <summary>
		/// Включение цветного прямоугольника.
		/// </summary>
        private void ColorRectPaint( Graphics g, ListItem item, Rectangle r )
        {
            // Centers a swatch half the cell's width and its height divided by 1.5; a 58x16 cell
            // gets a 29x10 swatch at offset (14, 3), and nothing is drawn when BackColor is
            // Color.Empty.
            Rectangle cRect;
            cRect = new Rectangle();
            cRect.Width = r.Width / 2;
            cRect.Height = (int)(r.Height/1.5f);
            cRect.X = r.X + (r.Width - cRect.Width) / 2;
            cRect.Y = r.Y + (r.Height - cRect.Height) / 2;
            if( item.BackColor != Color.Empty )
            {
                g.FillRectangle( new SolidBrush( item.BackColor ), cRect );
                g.DrawRectangle(Pens.Black, cRect);
            }
        }
		/// <summary>
		/// Заполнение ячейки цветом.
		/// </summary>
        private void DrawItem( Graphics g, ListItem item, Rectangle r )
        {
            // The whole cell is filled only when the color is not shown as a swatch; with
            // DrawColorRect set, ColorRectPaint draws it instead.
            if( item.BackColor != Color.Empty  && item.DrawColorRect == false)
            {
                g.FillRectangle( new SolidBrush( item.BackColor ), r );
            }
        }
		/// <summary>
		/// Вывод текста в ячейку.
		/// </summary>
        private void OnDrawText( Graphics g, ListItem item, Rectangle r)
        {
            // Text is skipped when TextInVisible is set or the text is null or empty.
            if( !item.TextInVisible )
            {
                if( item.Text != null && item.Text != String.Empty)
                {
                    g.DrawString( item.Text, ItemFont, bblItemBrush, r, ItemStringFormat );
                }
            }
        }
		/// <summary>
		/// Вывод картинки в ячейку.
		/// </summary>
        private void OnDrawItem( Graphics g, ListItem item, Rectangle r)
        {
            // An ImageList entry, used when ImageIndex is not -1 and below the list count, is
            // drawn at its natural size, and Image is then ignored.
            if( item.ImageIndex != -1 && ImageList != null && ImageList.Images.Count > item.ImageIndex  )
            {
                Image i = ImageList.Images[item.ImageIndex];
                Rectangle SizeIm;
                SizeIm = new Rectangle();
                SizeIm.Width = i.Width;
                SizeIm.Height = i.Height;
                // Centered horizontally; the vertical offset is computed from the cell width and
                // image width, so a 58 px cell and a 16 px image give Y = r.Y + 7 - 8 = r.Y - 1.
                SizeIm.X = r.X + r.Width / 2 - SizeIm.Width/2;
                SizeIm.Y = r.Y + r.Width / 8 - SizeIm.Width/2;
                g.DrawImage( i, SizeIm );
                return;
            }
            if( item.Image != null)
            {
                // Without ImageRect the image is stretched over the whole cell; otherwise
                // ImageRect gives an offset from the cell corner plus the drawn size.
                if( item.ImageRect == Rectangle.Empty)
                {
                    g.DrawImage( item.Image, r );
                    return;
                }
                r.X = r.X + item.ImageRect.X;
                r.Y = r.Y+ item.ImageRect.Y;
                r.Width = item.ImageRect.Width;
                r.Height = item.ImageRect.Height;
                g.DrawImage( item.Image, r);
            }
        }
        #region Drawing Optimization Methods
		/// <summary>
		/// Авторазмеры.
		/// </summary>
        public void SetAutoSize()
        {
            // Measures header and item text as GraphicsPath bounds and widens any column whose
            // text is wider, then sets the virtual size from the new layout.
            if(Columns == null) return;
            Graphics g = this.CreateGraphics();
            ListHeader h;
            GraphicsPath path = null;
            Point p = new Point();
            int x = 0;
            float height = HeaderHeight;
            RectangleF stringRect;
            // Font sizes are multiplied by k, derived from the horizontal DPI and CADConst.dpmm,
            // before measuring.
            float k = g.DpiX/CADConst.dpmm/2f; 
            for( int i = 0; i < Columns.Count; i++)
            {
                h = Columns[i];
                p = new Point( x, 0);
                path = new GraphicsPath();
                path.AddString( h.Text, ifnHeaderFont.FontFamily, (int)ifnHeaderFont.Style, 
                    ifnHeaderFont.Size * k, p, sfHeader );
                stringRect = path.GetBounds();
                // A header grows only when its text is wider than its column, and HeaderHeight is
                // raised only in that case and only when the text is also taller than the tallest
                // height seen so far.
                if( stringRect.Width > h.Width)
                {
                    if( stringRect.Height > height)
                    {
                        height = stringRect.Height;
                        HeaderHeight = (int)height;
                    }
                    h.Width = (int)stringRect.Width;
                }
                x += h.Width;
                if( path != null)
                {
                    path.Dispose();
                }
            }

            // Items are walked in the same row-by-row layout as PaintItems, so each is measured
            // against its own column, and a widened column shifts xIndex for the later cells in
            // that row.
            int colCount = Columns.Count;
            int xIndex = 0;
            int yIndex = HeaderHeight;
            int rwIndex = 0;
            for( int i = 0; i < Items.Count; i++)
            {
                if( Items.Count < i)
                {
                    break;
                }
                ListItem it = Items[i];                
                if (i >= colCount )
                {
                    rwIndex = i % colCount;
                }
                else
                {
                    rwIndex = i;
                }
                h = Columns[rwIndex];      
                p = new Point( xIndex + 1, yIndex + 1);
                path = new GraphicsPath();                
                // Null or empty text measures as an empty rectangle, so it never widens a column.
                if( it.Text == String.Empty || it.Text == null )
                {
                    stringRect = Rectangle.Empty;
                }
                else
                {
                    path.AddString( it.Text, rfnItemFont.FontFamily, (int)rfnItemFont.Style, 
                        rfnItemFont.Size * k, p,sfItem );
                    stringRect = path.GetBounds();
                }
                if( stringRect.Width > h.Width)
                {
                    // height is shared with the header pass, so CellHeight is raised only past the
                    // tallest header or earlier item text, and only for text that also widened its
                    // column.
                    if( stringRect.Height > height)
                    {
                        height = stringRect.Height;
                        CellHeight = (int)height;
                    }
                    h.Width = (int)stringRect.Width;
                }
                if( rwIndex + 1 >= colCount )
                {
                    xIndex = 0;
                    yIndex += CellHeight;
                }
                else
                {
                    xIndex += h.Width;
                }
                if( path != null)
                {
                    path.Dispose();
                }  
            
            }
            // Вычисляем ширину.
            int initWidth = 0;
            for( int i = 0; i < Columns.Count; i++)
            {
                initWidth += Columns[i].Width;
            }
            // Total width is the sum of all column widths plus the final value of height.
            initWidth += (int)height;
            // Вычисляем высоту.
            int initHeight = CellHeight * ( Items.Count / Columns.Count ) + (int)(CellHeight * k);
            // Height counts full rows only, using integer Items.Count / Columns.Count, plus
            // CellHeight * k, so Columns.Count must be non-zero here; 10 items in 3 columns with
            // CellHeight 18 and k = 2 give 18 * 3 + 36 = 90.
            SetScrollSize( new Size( initWidth, initHeight ) ); 
            g.Dispose();
        }
        /// <summary>
        /// Stores the virtual size, re-clamps the current position against it, then sets the
        /// vertical bar from max(Height, content height) - 1 and Height; the same SCROLLINFO is
        /// reused for the horizontal bar with nMax and nPage changed to width values.
        /// </summary>
        internal void SetScrollSize(Size s)
        {
            szView = s;
            // Re-clamping first pulls the view back inside the bounds when the content size
            // shrinks.
            SetScrollPosition(psView);              
            CADImport.Extensions.WinApiModule.SCROLLINFO si = new CADImport.Extensions.WinApiModule.SCROLLINFO();
            si.SetParams( 3, 0,  Math.Max( Height, szView.Height ) - 1, 
                Height, 0 );
            ScrollNativeMethods.SetScrollInfo( new HandleRef( this, Handle), SB_VERT, ref si, true );           
            si.nMax = Math.Max(Width, szView.Width) - 1;
            si.nPage = Width;
            ScrollNativeMethods.SetScrollInfo( new HandleRef( this, Handle), SB_HORZ, ref si, true );
        }
		/// <summary>
		/// Прокрутка окна в заданную позицию.
		/// </summary>
        internal void SetScrollPosition( Point p )
        {
            // Clamps each axis to 0..(content size - client size); the upper clamp runs first, so
            // content smaller than the client pins that axis at 0, and a content width of 500 with
            // a 312 client turns a request of 300 into 188.
            Point previusPosition = psView;
            psView = p;
            psView.X = Math.Min( psView.X, szView.Width - Width );
            psView.Y = Math.Min( psView.Y,  szView.Height - Height );
            if(psView.X < 0)
            {
                psView.X = 0;            
            }
            if(psView.Y < 0 )
            {
                psView.Y = 0;            
            }
            Rectangle r = ClientRectangle;
            RECT rc = RECT.FromXYWH( r.X, r.Y, r.Width, r.Height);            
            // ScrollWindow shifts the already painted pixels by old minus new offset, and then
            // both scroll thumbs are moved to the new position.
            ScrollNativeMethods.ScrollWindow( new HandleRef(this, Handle), 
                previusPosition.X - psView.X,
                previusPosition.Y - psView.Y, ref rc ,
                ref rc );
            ScrollNativeMethods.SetScrollPos(new HandleRef(this, Handle), SB_HORZ, psView.X, true);
            ScrollNativeMethods.SetScrollPos(new HandleRef(this, Handle), SB_VERT, psView.Y, true);
        }
		/// <summary>
		/// Обработка скоролла по горизонтали.
		/// </summary>
        private void WmHscroll( Message m )
        {
            // WParam carries the scroll command in its low word and the thumb position in its high
            // word; the result is clamped afterwards by SetScrollPosition.
            Point p = psView;
            int maxW = Math.Max( Width, szView.Width );
            int newPos = m.WParam.ToInt32();
            int cmdLow = LowWord( newPos );
            int cmdHigh = HighWord( newPos );
            p.X = Scroll( cmdLow, cmdHigh, p.X, maxW);
            psView = p;
            SetScrollPosition( psView );
        }
		/// <summary>
		/// Обработка скоролла по вертикали.
		/// </summary>
        private void WmVscroll( Message m )
        {
            Point p = psView;
            // Scroll bounds the move by max(Height, content height); the tighter clamp to content
            // minus client height happens in SetScrollPosition.
            int maxH = Math.Max( Height, szView.Height );
            int newPos = m.WParam.ToInt32();
            int cmdLow = LowWord( newPos );
            int cmdHigh = HighWord( newPos );
            p.Y = Scroll( cmdLow, cmdHigh, p.Y, maxH );
            psView = p;
            SetScrollPosition( psView );
        }
		/// <summary>
		/// Вычисление новой позиции по команде полосы прокрутки.
		/// </summary>
        private int Scroll( int commandType, int position, int cur, int size )
        {
            // Line commands move 5 px and page-down 10 px, and moves near the end snap to size;
            // line-up can go below 0, and both cases are clamped later by SetScrollPosition. Thumb
            // commands take the position from the message, and any other command returns cur
            // unchanged, so cur 98 with size 100 and line-down returns 100.
            switch( commandType )
            {
                case SB_LINEUP:
                    return cur - 5;
                case SB_LINEDOWN:
                    if( cur >= size - 5 )
                    {
                        return size;
                    }
                    return cur + 5;
                case SB_PAGEDOWN:
                    if( cur >= size - 10 )
                    {
                        return size;
                    }
                    return cur + 10;
                case SB_THUMBPOSITION:
                case SB_THUMBTRACK:
                    return position;                                   
            }
            return cur;
        }
		/// <summary>
		/// Обработка изменения размера окна.
		/// </summary>
        protected override void OnResize(EventArgs e)
        {
            // A new client size changes the scroll range and the clamp bounds, so both are
            // recomputed before the full repaint.
            SetScrollSize( szView ); 
			// Запускаем перерисовку.
            this.Invalidate();
            base.OnResize (e);
        }
		/// <summary>
		/// Обработка сообщений прокрутки.
		/// </summary>
        protected override void WndProc(ref Message m)
        {
            int n = m.Msg;
            try
            {
                // Horizontal and vertical scroll messages are consumed here and never reach the
                // base handler, while the wheel message is handled and then passed on. An
                // exception during handling is swallowed, and the message then falls through to
                // base.WndProc.
                switch( n )
                {
                    case WM_HSCROLL:
                        WmHscroll( m); 
                        Invalidate();
                        return;
                    case WM_VSCROLL:
                        WmVscroll( m ); 
                        Invalidate();
                        return;
                    case WM_MOUSEWHEEL:
                        WmMouseWheel( m );
                        Invalidate();
                        break;
                }
            }
            catch
            {
            }
            base.WndProc (ref m);
        }
		/// <summary>
		/// Обработка прокрутки колесиком мыши.
		/// </summary>
        private void WmMouseWheel( Message m )
        {
            // The 16-bit value read at offset 2 of WParam is taken as the wheel delta in steps of
            // 120 and negated, so each notch moves 10 px; a delta of 240 gives i = -2 and moves
            // the view 20 px up.
            int i = - ( Marshal.ReadInt16( (object)m.WParam, 2 ) / 120);
            // range is the largest vertical offset, and it is zero when the content fits the
            // client.
            int range = Math.Max( Height, szView.Height) - Height;
            int y = psView.Y + i * 10;
            if( y > range )
            {
                psView.Y = range;
            }
            else if(  y < 0)
            {
                psView.Y = 0;
            }
            else
            {
                psView.Y = y; 
            }
            SetScrollPosition( psView ); 
        }
		/// <summary>
		/// Возвращает младшие 16 бит значения.
		/// </summary>
        internal static int LowWord( int i )
        {
            // A WParam of 0x00050004 gives a low word of 4, which is SB_THUMBPOSITION.
            return i & 0xFFFF; 
        }
		/// <summary>
		/// Возвращает старшие 16 бит значения.
		/// </summary>
        internal static int HighWord( int i )
        {
            // Shift binds tighter than &, so this is (i >> 16) & 0xFFFF, and the mask keeps the
            // result non-negative for negative i; 0x00050004 gives 5.
            return i >> 16 & 0xFFFF;
        }
        #endregion
		#region Monitoring hit in the cell
		/// <summary>
		/// Обработка события нажатия на ячейку.
		/// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Mouse clicks always select by whole row.
            SelectCells( e.X, e.Y, true );
            base.OnMouseDown (e);
        }
		/// <summary>
		/// Обработка выделения.
		/// </summary>
        public void SelectCells( int x, int y, bool fullItem )
        {
            // Walks the column right edges until one passes x, so colIndex ends one past the hit
            // column; a click right of all columns returns.
            int xCoord = -psView.X;
            int colIndex = 0;
            while( x > xCoord )
            {
                if( colIndex >= Columns.Count )
                {
                    return;
                }
                xCoord += Columns[colIndex].Width;
                colIndex ++;
            }
            // Clicks in the header strip select nothing.
            if( y <= HeaderHeight )
            {
                return;
            }
            if(colIndex > Columns.Count)
            {
                return;
            }
            // The cell number is row times column count plus column, with the row taken from the
            // scrolled y; HeaderHeight 24, CellHeight 18, no scroll, y = 50 and x in the second of
            // 3 columns give (26 / 18) * 3 + 2 - 1 = 4.
            int cellNum = ( y - HeaderHeight + psView.Y) / 
                CellHeight * Columns.Count + colIndex - 1;
            // Without multiple selection, all earlier selections are cleared and the whole control
            // is repainted first.
            if( !multieselect )
            {
                Deselect();
                Invalidate();
            }            
            if( fullItem )
            {
                // CatchCell returns the union of the row's stored rectangles for a targeted
                // repaint, or null when the row reached a missing item.
                Region r = CatchCell( cellNum );
				if(r != null)
				{
					Invalidate(r);
					r.Dispose();
				}
            }
            else
            {
                Select( cellNum );
                InvalidateCell( cellNum );
            }
        }
		/// <summary>
		/// Снятие выделения со всех ячеек.
		/// </summary>
        public void Deselect()
        {
            // Only items recorded in SelectedCells have their flag reset.
            for( int i = 0; i < selectedells.Count; i++)
            {
                ( (ListItem)selectedells[i] ).Selected = false;
            }
            selectedells.Clear();
        }
		#region Cell invalidation with redraw
		///<summary>
		///Очистка ячейки и перерисовка.
		///</summary>
        public void InvalidateCell(int cnt)
        {
            // Indices outside the rectangles stored by the last paint are ignored.
            if( cnt < 0 || coord.Count <= cnt ) return;
            Rectangle r = (Rectangle)coord[cnt];
            Invalidate( r );
        }
		/// <summary>
		/// Выделение ячейки.
		/// </summary>
        private void Select( int i )
        {
            // The item indexer returns null for out-of-range indices, so a click below the last
            // item does nothing.
            ListItem curItem = (ListItem)Items[i];
            if( curItem == null )
            {
                return;
            }
            // Toggles rather than sets, so clicking a selected cell deselects it; SelectedCells is
            // kept in step and SelectCellEvent gets the cell index.
            curItem.Selected = !curItem.Selected;
            if( curItem.Selected == true )
            {
                selectedells.Add( curItem );
            }
            else
            {
                selectedells.Remove(curItem);
            }
            OnSelectCell( curItem, new ListEventSelectArgs( i ) );
        }
		/// <summary>
		/// Выделение всего item строки.
		/// </summary>
        private Region CatchCell( int cellNum )
        {
            int realNum = cellNum;
            // Rounds cellNum down to its row's first cell: the C# remainder keeps the dividend's
            // sign, so with 3 columns cell 7 gives -1 and the range becomes 6..8, while cell 6
            // gives 0 and also covers 6..8.
            int fakeCellNum = (-cellNum) % Columns.Count;
            int endOfRow = Columns.Count + cellNum; 
            if(fakeCellNum != 0)
            {
                cellNum = cellNum + fakeCellNum;
                endOfRow = endOfRow + fakeCellNum;
            }
            Region r = new Region();
            Rectangle rt;
            for( int i = cellNum; i < endOfRow ; i++)
            {
                // Each cell in the row is toggled on its own; at the first index with no item the
                // method returns null, and the toggles already made in that row stay applied.
                ListItem cItem = (ListItem)Items[i];
                if( cItem == null )
                {
                    return null;
                }
                cItem.Selected = !cItem.Selected;
                // Only cells that have a stored rectangle add to the repaint region.
                if( coord.Count > i)
                {
                    rt = (Rectangle)coord[i];
                    r.Union( rt );
                }                
                if( cItem.Selected == true )                
                {
                    selectedells.Add( cItem );
                }
                else
                {
                    selectedells.Remove( cItem );
                }
            }
            // SelectItemEvent receives the live SelectedCells list and the clicked cell number,
            // not the row start.
            OnSelectItem( selectedells, new ListEventSelectArgs( realNum ) );
            return r;
        }
        #endregion
        #endregion		
    }
}
