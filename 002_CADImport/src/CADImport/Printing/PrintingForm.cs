/*
 * Runs a print-preview dialog for a CAD drawing. The user picks the printer, paper size,
 * orientation, units, margin, scale mode, image position and drawing options, and most of these
 * handlers end in CreateNewPages. CreateNewPages clears the paging state, hands pd back to the
 * preview control and invalidates it, which raises pd's PrintPage event again. pd_PrintPage then
 * measures the device page, sizes drawingArea for the chosen mode, slices it into page rectangles
 * with CalculatePageBounds and draws one rectangle per event through the painter. The paging
 * fields (_showDPSize, _rSizePix, _pages, _curPgIndex, gClipRegion) are filled on the first page
 * of a pass and cleared by CheckImagePageSizes. Painter settings are copied on load and copied
 * back when the form closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using CADImport;
using CADImport.Extensions.WinApiModule;
using CADImport.FaceModule;
using CADImport.CADImportForms;
namespace CADImport.Printing
{
    public class PrintingForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnPrintCntr;
        /// <summary>
        /// Превью предварительного просмотра
        /// </summary>
        private CADImport.Printing.PrintPreviewControlEx printPrevCnt;
        private System.Windows.Forms.Panel pnToolPrint;
        private System.Windows.Forms.Panel pnPrint;
        /// <summary>
        /// Панель кнопок
        /// </summary>
        private System.Windows.Forms.ToolBar tlbPrintTools;
        private System.Windows.Forms.ToolBarButton tlbZoomIn;
        private System.Windows.Forms.ToolBarButton tlbZoomOut;
        private System.Windows.Forms.ToolBarButton tlbPrint;
        /// <summary>
        /// Список кнопок
        /// </summary>
        private System.Windows.Forms.ImageList toolBtnImageList;
        /// <summary>
        /// Страница Меню
        /// </summary>
        private System.Windows.Forms.TabControl tbToolControl;
        private System.Windows.Forms.TabPage tbDeviceSettings;
        private System.Windows.Forms.GroupBox grCountCopies;
        private System.Windows.Forms.NumericUpDown numCountCopies;
        private System.Windows.Forms.Label lbCountCopies;
        private System.Windows.Forms.GroupBox grPageBounds;
        private System.Windows.Forms.NumericUpDown numBoundsPage;
        private System.Windows.Forms.Label lbbounds;
        private System.Windows.Forms.GroupBox grPrinters;
        private System.Windows.Forms.ComboBox cbPrinter;
        private System.Windows.Forms.Label lbPrinter;
        private System.Windows.Forms.ComboBox cbPageSize;
        private System.Windows.Forms.Label lbPageSize;
        private System.Windows.Forms.GroupBox grPaperUnits;
        private System.Windows.Forms.RadioButton rbInchUnit;
        private System.Windows.Forms.RadioButton rbMmUnit;
        private System.Windows.Forms.GroupBox grPaperOrientation;
        private System.Windows.Forms.RadioButton rbPortrait;
        private System.Windows.Forms.RadioButton rbLandscape;
        private System.Windows.Forms.TabPage tbDrawingSettings;
        private System.Windows.Forms.CheckBox chbEnableBorder;
        private System.Windows.Forms.GroupBox grbPosition;
        private System.Windows.Forms.NumericUpDown numTop;
        private System.Windows.Forms.NumericUpDown numLeft;
        private System.Windows.Forms.Label lbTop;
        private System.Windows.Forms.Label lbLeft;
        private System.Windows.Forms.GroupBox grFormatSize;
        private System.Windows.Forms.RadioButton rbOnFormatSize;
        private System.Windows.Forms.ComboBox cbFormatSize;
        private System.Windows.Forms.GroupBox groupScale;
        private System.Windows.Forms.RadioButton rbOnScale;
        private System.Windows.Forms.ComboBox cbImageSize;
        private System.Windows.Forms.TabPage tbCADDrawing;
        private System.Windows.Forms.CheckBox cbUseLineWeight;
        private System.Windows.Forms.Label lbUseLineweight;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numWidth;
        private System.Windows.Forms.Label lbNullWidth;
        private System.Windows.Forms.Panel ctrPic;
        private System.Windows.Forms.ToolBar tlbTool;
        private System.Windows.Forms.ToolBarButton tlbLay;
        private System.Windows.Forms.ToolBarButton tlbBlackMode;
        private System.Windows.Forms.ToolBarButton tlbColorMode;
        private System.Windows.Forms.ToolBarButton tlbTextShow;
        private System.Windows.Forms.ToolBarButton tlbDimShow;
        private System.Windows.Forms.ComboBox cbDrawPos;
        /// <summary>
        /// Сохранённая толщина рамки
        /// </summary>
        private double _oldLW;
        /// <summary>
        /// Layout index read from the image in PrintingForm_Load.
        /// </summary>
        private int _oldLayout;
        /// <summary>
        /// Document passed to the preview control and used for real printing; the constructor wires
        /// its PrintPage and BeginPrint events to this form.
        /// </summary>
        private PrintDocument pd;
        /// <summary>
        /// Printable page size in device pixels: the page size from PrintPreparePage less twice
        /// pageMargin. Empty means the page has not been measured yet, and pd_PrintPage tests for
        /// that.
        /// </summary>
        private SizeF _showDPSize;
        /// <summary>
        /// Size of the whole drawing in device pixels for the current scale mode. SetMargins may
        /// also move it. CalculatePageBounds slices it into page tiles.
        /// </summary>
        internal RectangleF drawingArea;
        /// <summary>
        /// Scale mode that SetResultImageRect branches on: Fit, Real (uses _imgScale) or Format
        /// (uses _cDPSize).
        /// </summary>
        private DrawingSize _cDrwSize;
        /// <summary>
        /// Page-sized window that CalculatePageBounds moves across the drawing, first along a row
        /// and then down. Empty means slicing has not started.
        /// </summary>
        private RectangleF _rSizePix;
        /// <summary>
        /// Clip region the size of one printable page, built on the first slicing step and passed
        /// to every Painter.Draw call. CheckImagePageSizes disposes it.
        /// </summary>
        private Region gClipRegion;
        /// <summary>
        /// Number of page columns beyond the first; the preview's Columns becomes this plus one.
        /// </summary>
        private int _colCount;
        private int _rowCount;
        /// <summary>
        /// Running tile number while pages are sliced. It is matched against the preview's
        /// DeselectedPages, and slicing stops once it passes 1000.
        /// </summary>
        private int _curPageIndex;
        /// <summary>
        /// Scale factor for Real mode; CalcFitImageSize overwrites it with the fit scale whenever
        /// Fit mode is drawn.
        /// </summary>
        private float _imgScale;
        private CADImage cad_image;
        /// <summary>
        /// Only exposed through PlotUnit; the constructor sets it to millimetres.
        /// </summary>
        private PlotPaperUnits _plotUnit;
        /// <summary>
        /// True when the dialog shows millimetres; it selects the conversion factors in
        /// LoadPagesList, the position properties and CalcDefImageSize.
        /// </summary>
        private bool isMm;
        /// <summary>
        /// Paper size used by Format mode. When it is null, CalcSheetImageSize takes the printer's
        /// first paper size.
        /// </summary>
        private PaperSize _cDPSize;
        /// <summary>
        /// Set to true in the constructor, so CalcSheetImageSize takes the branch that swaps the
        /// paper's width and height.
        /// </summary>
        private bool cDrawPaperSize;
        /// <summary>
        /// Index of the A4 entry in the printer's PaperSizes, or -1 when the printer lists none.
        /// </summary>
        private int _a4Size;
        /// <summary>
        /// Index in _pages of the next tile PaintPage draws; it wraps to 0 when a new pass starts
        /// past the end.
        /// </summary>
        private int _curPgIndex;
        /// <summary>
        /// Page tiles for the current pass. Null means they are not computed yet;
        /// CheckImagePageSizes sets it back to null.
        /// </summary>
        private List<RectangleF> _pages;
        /// <summary>
        /// Printable offsets read from the printer's device context in PrintPreparePage; only the
        /// isPixel branch of SetImageRect adds them.
        /// </summary>
        internal int printableOffsetX;
        internal int printableOffsetY;
        /// <summary>
        /// Full page size in device pixels, as read in PrintPreparePage.
        /// </summary>
        internal int pageWidthPixels;
        internal int pageHeightPixels;
        /// <summary>
        /// Поле страницы из диалога (numBoundsPage, дюймы) в точках устройства
        /// </summary>
        private int pageMargin;
        /// <summary>
        /// Layer dialog shown modally by the first button of tlbTool; it must be assigned through
        /// LayerForm before that button is clicked.
        /// </summary>
        private CADImport.CADImportForms.LayerForm _layerForm;
        /// <summary>
        /// One-shot flag: when set, PaintPage draws nothing for one call and clears it.
        /// </summary>
        private bool _skipPagePaint;
        private Pen pnBorderPen;
        /// <summary>
        /// Action of the current print job, captured in BeginPrintEvent. pd_PrintPage sets
        /// printDraw only when this is not PrintToPreview.
        /// </summary>
        private PrintAction _PrintAction;
        public RectangleF VisibleRectangle { get; set; }
        public RectangleF ImageRectangleF { get; set; }
        /// <summary>
        /// Используемая библиотека языков
        /// </summary>
        private FaceModule.MultipleLanguage multiLang;
        /// <summary>
        /// Путь к локализационным файлам
        /// </summary>
        public string MultipleLanguagesPath { get { return multiLang.Path; } set { multiLang.Path = value; } }
        /// <summary>
        /// Путь к локализационному файлу
        /// </summary>
        public string LngFileName { get { return multiLang.Language; } set { multiLang.LoadLNG(value); } }
        /// <summary>
        /// Текущий документ PrintDocument
        /// </summary>
        public PrintDocument PrintDocument { get { return pd; } set { pd = value; } }
        /// <summary>
        /// Попытка связать форму (Layers) с этой.
        /// </summary>
        public CADImport.CADImportForms.LayerForm LayerForm { get { return _layerForm; } set { _layerForm = value; } }
        /// <summary>
        /// Размер страницы, используемый для расчера количества печатаемых страниц
        /// </summary>
        public PaperSize FormatSize { get { return _cDPSize; } set { _cDPSize = value; } }
        /// <summary>
        /// Способ масштабирования
        /// </summary>
        public DrawingSize TypePage { get { return _cDrwSize; } set { _cDrwSize = value; } }
        /// <summary>
        /// Текущий масштабный множитель
        /// </summary>
        public float Scale { get { return _imgScale; } set { _imgScale = value; } }
        /// <summary>
        /// Текущее состояние формы для рисования
        /// </summary>
        public CADImage Image { get { return cad_image; } set { cad_image = value; } }
        public PlotPaperUnits PlotUnit { get { return _plotUnit; } set { _plotUnit = value; } }
        /// <summary>
        /// Панель кнопок основного меню
        /// </summary>
        public System.Windows.Forms.ToolBar ToolButtonsPanel { get { return tlbTool; } set { tlbTool = value; } }
        /// <summary>
        /// Toolbar holding zoom in, zoom out and print. tlbPrintTools_ButtonClick dispatches by
        /// button index, so a replacement must keep that order.
        /// </summary>
        public System.Windows.Forms.ToolBar ToolButtonsPanel2 { get { return tlbPrintTools; } set { tlbPrintTools = value; } }
        /// <summary>
        /// Контрол отображения страниц
        /// </summary>
        public CADImport.Printing.PrintPreviewControlEx PreviewControl { get { return printPrevCnt; } set { printPrevCnt = value; } }
        /// <summary>
        /// Элемент TabControl меню параметров вывода
        /// </summary>
        public System.Windows.Forms.TabControl OptionsTabControl { get { return tbToolControl; } set { tbToolControl = value; } }
        /// <summary>
        /// Групповой элемент, содержащий элемент выбора принтера
        /// </summary>
        public System.Windows.Forms.GroupBox PrintersGrBox { get { return grPrinters; } }
        /// <summary>
        /// Групповой элемент, содержащий выбор ориентации печати
        /// </summary>
        public System.Windows.Forms.GroupBox PaperOrientationGrBox { get { return grPaperOrientation; } }
        /// <summary>
        /// Групповой элемент, содержащий выбор единиц измерения
        /// </summary>
        public System.Windows.Forms.GroupBox PaperUnitsGrBox { get { return grPaperUnits; } }
        /// <summary>
        /// Групповой элемент, содержащий элемент выбора границ страницы
        /// </summary>
        public System.Windows.Forms.GroupBox PageBoundsGrBox { get { return grPageBounds; } }
        /// <summary>
        /// Групповой элемент, содержащий элементы выбора масштаба отображения чертежа
        /// </summary>
        public System.Windows.Forms.GroupBox GroupScaleGrBox { get { return groupScale; } }
        /// <summary>
        /// Групповой элемент, содержащий элементы выбора размера бумаги и масштаба отображения чертежа
        /// </summary>
        public System.Windows.Forms.GroupBox FormatSizeGrBox { get { return grFormatSize; } }
        /// <summary>
        /// Групповой элемент, содержащий элементы выбора местоположения печатного изображения
        /// </summary>
        public System.Windows.Forms.GroupBox PositionGrBox { get { return grbPosition; } }
        /// <summary>
        /// UpDown элемент выбора нулевой толщины
        /// </summary>
        public System.Windows.Forms.NumericUpDown ZeroLineWidth { get { return numWidth; } }
        /// <summary>
        /// TabPage группы параметров LayoutDevice
        /// </summary>
        public System.Windows.Forms.TabPage DeviceSettingsTabPage { get { return tbDeviceSettings; } }
        /// <summary>
        /// TabPage группы параметров рисунка
        /// </summary>
        public System.Windows.Forms.TabPage DrawingSettingsTabPage { get { return tbDrawingSettings; } }
        /// <summary>
        /// TabPage группы параметров отображения рисунка
        /// </summary>
        public System.Windows.Forms.TabPage CADDrawingTabPage { get { return tbCADDrawing; } }
        public System.Windows.Forms.Panel ToolPrintPanel { get { return pnToolPrint; } }
        /// <summary>
        /// Стилевая коллекция панели кнопок общего меню
        /// </summary>
        public System.Windows.Forms.ImageList ButtonsImageList { get { return toolBtnImageList; } }
        /// <summary>
        /// Paper sizes of pd's current printer. Their indices match the entries that LoadPagesList
        /// puts into cbPageSize and cbFormatSize.
        /// </summary>
        public System.Drawing.Printing.PrinterSettings.PaperSizeCollection PaperSizes { get { return pd.PrinterSettings.PaperSizes; } }
        /// <summary>
        /// Изменение координат изображения
        /// </summary>
        private System.Drawing.Point ImagePosition
        {
            set
            {
                // Inverse of the LeftImagePos and TopImagePos getters, used by ApplyImagePosition.
                // Example in inches: X 100 with MMToPixelX 4 gives 100*4*0.03937 = 15.748. The
                // result must stay within the ±10000 range of the up-down control, or
                // NumericUpDown throws. Each change raises ValueChanged and so CreateNewPages.
                this.numLeft.Value = (decimal)(value.X * cad_image.MMToPixelX * (isMm ? 1f : 0.03937f));
                this.numTop.Value = (decimal)(value.Y * cad_image.MMToPixelX * (isMm ? 1f : 0.03937f));
            }
        }
        /// <summary>
        /// Исходное состояние изображения
        /// </summary>
        private CADPresenterSettings _oldSettings = new CADPresenterSettings();
        public PrintingForm()
		{
			// Must run first: every line below touches controls that InitializeComponent creates.
			this.InitializeComponent();
			multiLang = new CADImport.FaceModule.MultipleLanguage(this.GetType());
			pd = new PrintDocument();
			pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);
			pd.BeginPrint += new PrintEventHandler(BeginPrintEvent);
			// Raises cbImageSize_SelectedIndexChanged, which selects Fit mode; cad_image is still
			// null here, so that handler skips CreateNewPages.
			cbImageSize.SelectedIndex = 0;
			_cDrwSize = DrawingSize.Fit;
			_showDPSize = SizeF.Empty;
			drawingArea = RectangleF.Empty;
			_rSizePix = RectangleF.Empty;
			_colCount = 0;
			_rowCount = 0;
			_imgScale = 1;
			_curPgIndex = 0;
			_pages = null;
			_curPageIndex = 0;
			isMm = true;
			_plotUnit = PlotPaperUnits.Millimeters;
			cDrawPaperSize = true;
			// Back reference that lets the preview control reach this form.
			printPrevCnt.printingForm = this;
            _skipPagePaint = false;
            pnBorderPen = new Pen(Color.Black, 2);
            pnBorderPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
        }
        protected override void WndProc(ref Message m)
        {
            // Колёсико мыши изменяет масштаб предварительного просмотра
            const int WM_MOUSEWHEEL = 0x020A;
            if (m.Msg == WM_MOUSEWHEEL)
            {
                // The high word of WParam is the signed wheel delta. A negative delta shows up as
                // a negative value on 32-bit, but as a value above int.MaxValue when zero-extended
                // on 64-bit, so both tests mean rolling toward the user. Example: delta -120
                // scales zoom 0.3 down to 0.27; a positive delta scales it to 0.33.
                if ((long)m.WParam < 0 || (long)m.WParam > int.MaxValue)
                    printPrevCnt.Zoom *= 0.90;
                else
                    printPrevCnt.Zoom *= 1.10; 
            }
            // The message still goes to the base handler, so normal wheel handling continues after
            // the zoom change.
            base.WndProc(ref m);
        }
        #region Методы
        #region Обработчики сообщений Windows
        /// <summary>
        /// Обработчик события начала отображения формы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrintingForm_Load(object sender, System.EventArgs e)
        {
            // Localization runs before the null check, so the dialog is translated even when no
            // drawing is assigned.
            multiLang.RestoreLanguage(this.Controls, null);
            this.Text = "Custom Print Preview...";
            this.Text = multiLang.SetLanguage(this.Controls, null, this.Text);
            if (cad_image == null)
                return;
            // Snapshot copied back in PrintingForm_FormClosing, so preview and printing changes do
            // not outlast the dialog.
            _oldSettings.Assign(cad_image.Painter.Settings);
            _oldLayout = cad_image.CurrentLayoutIndex;
            // Provisional 3x3 grid; CalculatePageBounds replaces it with the real column and row
            // counts on the first render.
            printPrevCnt.Columns = 3;
            printPrevCnt.Rows = 3;
            // Print(false) only resets paging and returns pd, or null if an exception was caught.
            printPrevCnt.Document = Print(false);
            // Filling the printer list selects the default printer, which raises
            // cbPrinter_SelectedIndexChanged and loads the paper list. The second check therefore
            // fills paper sizes only when no printer was found.
            if (cbPrinter.Items.Count == 0)
                LoadPrinterList();
            if (cbPageSize.Items.Count == 0)
                LoadPagesList();
            // Assigning Checked raises cbUseLineWeight_CheckedChanged, and so a rebuild, only when
            // the value actually differs.
            cbUseLineWeight.Checked = cad_image.IsShowLineWeight;
        }
        /// <summary>
        /// Метод загружает список обнаруженных принтеров в компоненте выпадающего списка
        /// </summary>
        public void LoadPrinterList()
        {
            // Clearing the items sets SelectedIndex to -1, and cbPrinter_SelectedIndexChanged
            // returns early on -1.
            cbPrinter.Items.Clear();
            PrinterSettings.StringCollection prs = PrinterSettings.InstalledPrinters;
            int cDefItm = 0;
            // A fresh PrintDocument starts on the system default printer, so its name identifies
            // which list entry to preselect; cDefItm stays 0 if no name matches.
            PrintDocument doc = new PrintDocument();
            for (int i = 0; i < prs.Count; i++)
            {
                cbPrinter.Items.Add(prs[i]);
                if (doc.PrinterSettings.PrinterName == prs[i])
                    cDefItm = i;
            }
            // Selecting an entry raises cbPrinter_SelectedIndexChanged, which points pd at that
            // printer and reloads its paper sizes.
            if (cbPrinter.Items.Count != 0)
                cbPrinter.SelectedIndex = cDefItm;
            doc.Dispose();
            prs = null;
        }
        /// <summary>
        /// Загрузка списка доступных для текущего принтера форматов бумаги
        /// </summary>
        public void LoadPagesList()
        {
            // Each pass rebuilds both paper combo boxes from the current printer. Item i in each
            // box is PaperSizes[i], and the handlers rely on that.
            _a4Size = -1;
            cbPageSize.Items.Clear();
            cbFormatSize.Items.Clear();
            string val;
            PrinterSettings.PaperSizeCollection szs = pd.PrinterSettings.PaperSizes;
            for (int i = 0; i < szs.Count; i++)
            {
                PaperSize sz = szs[i];
                // PaperSize dimensions are in hundredths of an inch: ×0.254 gives millimetres,
                // otherwise the value is divided by ten. Example: A4 at 827×1169 is listed as
                // "[A4] 210x297" in mm mode.
                val = string.Format("[{0}] {1}x{2}", sz.Kind.ToString(), Math.Round(sz.Width * (isMm ? 0.254 : 0.1)), Math.Round(sz.Height * (isMm ? 0.254 : 0.1)));
                cbPageSize.Items.Add(val);
                cbFormatSize.Items.Add(val);
                // A match by kind or by name both count, and a later match overwrites an earlier
                // one.
                if (sz.Kind == PaperKind.A4 || sz.PaperName == "A4")
                    _a4Size = i;
            }
            // Selecting an entry raises cbPageSize_SelectedIndexChanged, which sets pd's paper
            // size. A unit or printer change therefore resets the paper choice to A4, or to the
            // first size.
            if (_a4Size != -1)
                cbPageSize.SelectedIndex = _a4Size;
            else if (cbPageSize.Items.Count != 0)
                cbPageSize.SelectedIndex = 0;
            // "Custom" goes only into cbFormatSize, as its last item. rbOnFormatSize and
            // CalculatePageBounds test for that last index, and cbFormatSize_SelectedIndexChanged
            // keeps the previous paper for it because its index is past PaperSizes.
            cbFormatSize.Items.Add("Custom");
        }
        private void tlbPrint_Click()
        {
            this.Print(true);
        }
        /// <summary>
        /// Метод сбрасывает разбиение чертежа по страницам
        /// </summary>
        private void CheckImagePageSizes()
        {
            // Clears every cached paging value, so the next PrintPage remeasures the page and
            // reslices the drawing. pd_PrintPage recomputes only when _showDPSize is Empty and
            // _pages is null.
            _rSizePix = RectangleF.Empty;
            _showDPSize = SizeF.Empty;
            // The region is disposed here because CalculatePageBounds creates a new one on each
            // slicing pass.
            if (gClipRegion != null)
            {
                gClipRegion.Dispose();
                gClipRegion = null;
            }
            _colCount = 0;
            _rowCount = 0;
            _curPageIndex = 0;
            _curPgIndex = 0;
            _pages = null;
        }
        private void GetPreparedGraphics()
        {
        }
        /// <summary>
        /// Подготавливает документ печати и при необходимости отправляет его на принтер
        /// </summary>
        public virtual PrintDocument Print(bool sendToPrinter)
        {
            try
            {
                // With neither orientation chosen, the drawing's aspect picks one. Setting Checked
                // raises the orientation handlers, which set pd's Landscape and rebuild pages.
                if (!rbLandscape.Checked && !rbPortrait.Checked)
                {
                    if (cad_image.AbsWidth > cad_image.AbsHeight)
                        rbLandscape.Checked = true;
                    else
                        rbPortrait.Checked = true;
                }
                GetPreparedGraphics();
                // Clears paging before any print, so a real print job slices pages afresh instead
                // of reusing the preview's tiles.
                CheckImagePageSizes();
                if (sendToPrinter)
                {
                    // numCountCopies ranges from 1 to 1000, so the cast to short cannot overflow.
                    // The document printed is the preview's, which CreateNewPages and Load set to
                    // pd.
                    printPrevCnt.Document.PrinterSettings.Copies = (short)numCountCopies.Value;  //задаем количество копий
                    printPrevCnt.Document.Print();
                }
                return pd;
            }
            catch (System.Exception)
            {
                // Any exception here, including a missing cad_image, yields null instead of a
                // document.
                return null;
            }
        }
        public void BeginPrintEvent(object sender, PrintEventArgs e)
        {
            this._PrintAction = e.PrintAction;
        }
        private SizeF PrintPreparePage(PrintPageEventArgs ev)
        {
            // Reads the physical page size and printable offsets from the device context. hR and
            // wR are stored as page width and height, iRx and iRy as printable offsets.
            SizeF szs = new SizeF();
            IntPtr hdc = ev.Graphics.GetHdc();
            int hR = GDIApi.GetDeviceCaps(hdc, 8);
            int wR = GDIApi.GetDeviceCaps(hdc, 10);
            int iRx = GDIApi.GetDeviceCaps(hdc, 112);
            int iRy = GDIApi.GetDeviceCaps(hdc, 113);
            // The HDC must be released before the Graphics is used again; Graphics calls fail
            // while the HDC is held.
            ev.Graphics.ReleaseHdc(hdc);
            // numBoundsPage is in inches (0 to 0.3, default 0.04), and DpiX is used for both axes.
            // Example: 0.04 × 600 dpi = 24 pixels, so each dimension loses 48.
            pageMargin = (int)((double)numBoundsPage.Value * ev.Graphics.DpiX);
            // The height is taken from wR and the width from hR, the same pairing as
            // pageHeightPixels and pageWidthPixels below.
            szs.Height = wR - 2 * pageMargin;
            szs.Width = hR - 2 * pageMargin;
            printableOffsetX = iRx;
            printableOffsetY = iRy;
            pageWidthPixels = hR;
            pageHeightPixels = wR;
            return szs;
        }
        private void ClosePreviewDocument(object sender, CancelEventArgs e)
        {
            if (printPrevCnt.Document != null)
                this.printPrevCnt.Document.Dispose();
        }
        private void tlbZoomOut_Click()
        {
            printPrevCnt.Zoom = printPrevCnt.Zoom / 2;
        }
        private void tlbZoomIn_Click()
        {
            printPrevCnt.Zoom = printPrevCnt.Zoom * 2;
        }
        /// <summary>
        /// Вычислить размер изображения в М.М с учётом коэффициента отображения чертежа
        /// </summary>
        /// <returns></returns>
        private RectangleF CalcDefImageSize()
        {
            // Real mode: the drawing's absolute size times _imgScale, divided by MMToPixelX, and
            // multiplied by CADConst.bmj in inch mode. The location stays at 0,0.
            RectangleF toDefaultImageSize;
            toDefaultImageSize = RectangleF.Empty;
            toDefaultImageSize.Width = (float)(cad_image.AbsWidth * _imgScale / cad_image.MMToPixelX);
            toDefaultImageSize.Height = (float)(cad_image.AbsHeight * _imgScale / cad_image.MMToPixelX);
            if (!isMm)
            {
                toDefaultImageSize.Width *= (float)CADConst.bmj;
                toDefaultImageSize.Height *= (float)CADConst.bmj;
            }
            return toDefaultImageSize;
        }
        /// <summary>
        /// Масштаб Fit
        /// </summary>
        /// <returns></returns>
        public float GetFitScale()
        {
            // Takes the smaller of the two page-to-drawing ratios, so the whole drawing fits, then
            // multiplies by MMToPixelX. Example: page 4800×6800 and drawing 200×100 give ratios 24
            // and 68, so the result is 24 × MMToPixelX. It needs _showDPSize to be measured first.
            return (float)((_showDPSize.Width / cad_image.AbsWidth > _showDPSize.Height / cad_image.AbsHeight ?
                            _showDPSize.Height / cad_image.AbsHeight :
                            _showDPSize.Width / cad_image.AbsWidth) * cad_image.MMToPixelX);
        }
        /// <summary>
        /// Вычислить размер изображения по размеру страницы
        /// </summary>
        private RectangleF CalcFitImageSize()
        {
            RectangleF toFitImageSize;
            toFitImageSize = RectangleF.Empty;
            toFitImageSize.Width = _showDPSize.Width;
            toFitImageSize.Height = _showDPSize.Height;
            // Shrinks one side of the page box to match the drawing's aspect. Example: page
            // 4800×6800 (ratio 0.71) and drawing ratio 2: imgEx < imgDef, so the height becomes
            // 4800 / 2 = 2400, giving 4800×2400.
            double imgDef = cad_image.AbsWidth / cad_image.AbsHeight;
            double imgEx = toFitImageSize.Width / toFitImageSize.Height;
            if (imgEx > imgDef)
                toFitImageSize.Width = (float)(toFitImageSize.Height * imgDef);
            else if (imgEx < imgDef)
                toFitImageSize.Height = (float)(toFitImageSize.Width / imgDef);
            // Side effect: Fit mode overwrites the Scale value with the fit factor.
            _imgScale = GetFitScale();
            return toFitImageSize;
        }
        public decimal NullWidth { get { return numWidth.Value; } set { numWidth.Value = value; } }
        /// <summary>
        /// Метод, осуществляющий отображение страниц
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="ev">Контроллер печатного документа</param>
        private void pd_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs ev)
        {
            // SaveParams here and RestoreParams at the end bracket the forced black-on-white
            // colours, so only this page render sees them.
            cad_image.Painter.Settings.SaveParams();
            // Pixel units put the rectangles computed below in device pixels, the same units that
            // PrintPreparePage reads from GetDeviceCaps.
            ev.Graphics.PageUnit = System.Drawing.GraphicsUnit.Pixel;
            cad_image.SetNewMMToPixel(ev.Graphics);
            cad_image.NullWidth = (float)((double)NullWidth / cad_image.ach);
            // Подготовка страниц
            if (_showDPSize == SizeF.Empty)
                _showDPSize = PrintPreparePage(ev);
            // Возвращает координаты печатного изображения
            SetResultImageRect();
            // Необходимый расчёт координат печатного изображения для отображения учёта полей
            SetMargins();
            // Curve resolution is set from the drawing area's size for this render and put back at
            // the end of the method.
            int oldPartsInCircle = cad_image.NumberOfPartsInCircle;
            cad_image.NumberOfPartsInCircle = CADConst.SetNumberOfPartsInCurve(drawingArea);
            cad_image.Painter.Settings.DefaultColor = Color.Black.ToArgb();
            cad_image.Painter.Settings.BackgroundColor = Color.White.ToArgb();
            // printDraw is true only for a real print job, not for the preview, and is cleared
            // again at the end of the method.
            cad_image.printDraw = (_PrintAction != PrintAction.PrintToPreview);
            cad_image.BorderSize = 0;
            // Реализация страничности
            if (_pages == null)
                _pages = CalculatePageBounds(drawingArea);
            // Runs after slicing because the position presets use _rSizePix and the preview's
            // column and row counts. If it changes numLeft or numTop, their ValueChanged handlers
            // call CreateNewPages, which nulls _pages. The check below then remeasures and
            // reslices with the new offsets.
            ApplyImagePosition();
            if (_pages == null)
            {
                _showDPSize = PrintPreparePage(ev);
                _pages = CalculatePageBounds(drawingArea);
            }
            // With no tiles, nothing is drawn and HasMorePages stays false, so the document ends
            // after this page.
            if (_pages.Count != 0)
                PaintPage(ev);
            // Restores the colours saved at the start; the toolbar state is then synced to the
            // image's current modes.
            cad_image.Painter.Settings.RestoreParams();
            SetLayerButtonsBtn();
            cad_image.NumberOfPartsInCircle = oldPartsInCircle;
            cad_image.printDraw = false;
        }
        /// <summary>
        /// Метод устанавливает новый сдвиг по X с учётом полей
        /// </summary>
        private void SetMargins()
        {
            // Only applies when the document's origin is at the margins.
            if (!(PrintDocument.OriginAtMargins))
                return;
            // Works on a clone, so the document's default margins stay untouched.
            Margins border = (Margins)PrintDocument.DefaultPageSettings.Margins.Clone();
            // Each margin becomes margin / ach − margin. Example: 100 with ach 0.5 gives 200 − 100
            // = 100.
            border.Bottom = (int)(border.Bottom / cad_image.ach) - border.Bottom;
            border.Right = (int)(border.Right / cad_image.ach) - border.Right;
            border.Left = (int)(border.Left / cad_image.ach) - border.Left;
            border.Top = (int)(border.Top / cad_image.ach) - border.Top;
            // The area first shifts left and up by the converted left and top margins.
            drawingArea.Location = new System.Drawing.PointF(
                            drawingArea.Left - border.Left,
                            drawingArea.Top - border.Top);
            double imgDef = drawingArea.Width / drawingArea.Height;
            // The margin pair with the larger total is taken off, and the other side follows the
            // saved aspect. Example: area 1000×500 with left and right 60 and top and bottom 40:
            // 120/80 > 1, so the width becomes 880 and the height 440.
            if ((float)(border.Left + border.Right) / (float)(border.Top + border.Bottom) > 1)
            {
                // Взяв за основу ширину.
                drawingArea.Width -= border.Left + border.Right;
                drawingArea.Height = (float)(drawingArea.Width / imgDef);
            }
            else
            {
                // Взяв за основу высоту.
                drawingArea.Height -= border.Top + border.Bottom;
                drawingArea.Width = (float)(drawingArea.Height * imgDef);
            }
        }
        /// <summary>
        /// Метод устанавливает расчётные размеры портрета изображения чертежа
        /// </summary>
        private void SetResultImageRect()
        {
            // Any other DrawingSize value leaves drawingArea as it was.
            if (_cDrwSize == DrawingSize.Real)
            {
                drawingArea = CalcDefImageSize();
            }
            else if (_cDrwSize == DrawingSize.Fit)
            {
                drawingArea = CalcFitImageSize();
            }
            else if (_cDrwSize == DrawingSize.Format)
            {
                drawingArea = CalcSheetImageSize();
            }
        }
        /// <summary>
        /// Метод вычисляет размер в М.М для вывода графики с учетом настроек страницы печати
        /// </summary>
        private RectangleF CalcSheetImageSize()
        {
            RectangleF toSizeImageSize;
            toSizeImageSize = RectangleF.Empty;
            // A null paper size falls back to the printer's first paper size, and the field keeps
            // it.
            if (_cDPSize == null)
                _cDPSize = pd.PrinterSettings.PaperSizes[0];
            // The swapped branch maps paper width to height. Both sides pass through MMToPixelX
            // and the 3.923 divisor before the aspect fit below.
            if (cDrawPaperSize)
            {
                toSizeImageSize.Height = (float)(_cDPSize.Width / cad_image.MMToPixelX) / 3.923f;
                toSizeImageSize.Width = (float)(_cDPSize.Height / cad_image.MMToPixelX) / 3.923f;
            }
            else
            {
                toSizeImageSize.Height = (float)(_cDPSize.Height / cad_image.MMToPixelX) / 3.923f;
                toSizeImageSize.Width = (float)(_cDPSize.Width / cad_image.MMToPixelX) / 3.923f;
            }
            // Same aspect fit as CalcFitImageSize, but _imgScale is left unchanged.
            double imgDef = cad_image.AbsWidth / cad_image.AbsHeight;
            double imgEx = toSizeImageSize.Width / toSizeImageSize.Height;
            if (imgEx > imgDef)
                toSizeImageSize.Width = (float)(toSizeImageSize.Height * imgDef);
            else if (imgEx < imgDef)
                toSizeImageSize.Height = (float)(toSizeImageSize.Width / imgDef);
            return toSizeImageSize;
        }
        /// <summary>
        /// Применяет координаты изображения, введенные в numUpDown или численно
        /// </summary>
        /// <returns>Координаты выводимого на страницы изображения</returns>
        private RectangleF SetImageRect(float width, float height, bool isPixel)
        {
            if (isPixel)
            {
                // Places the whole drawing so that the current page window's corner lands at the
                // sheet's margin. Example: LeftImagePos 0, second column with _rSizePix.Left 4752,
                // margin 24: x = −4728, so that sheet shows the second page-width of the drawing.
                // Only the isPixel branch adds the printable offsets, and every call here passes
                // false.
                return new RectangleF(
                    LeftImagePos - _rSizePix.Left + printableOffsetX + pageMargin,
                    TopImagePos - _rSizePix.Top + printableOffsetY + pageMargin,
                    width,
                    height);
            }
            else
            {
                return new RectangleF(
                    LeftImagePos - _rSizePix.Left + pageMargin,
                    TopImagePos - _rSizePix.Top + pageMargin,
                    width,
                    height);
            }
        }
        private List<RectangleF> CalculatePageBounds(RectangleF bounds)
        {
            // Every tile is the full drawing shifted by the current window; the shared clip region
            // cuts it to one page.
            List<RectangleF> pages = new List<RectangleF>();
            RectangleF _curPage = RectangleF.Empty;
            // Loops while the drawing still reaches past the window's right or bottom edge.
            // Example: drawing 10000×4000, page 4752×6720. The loop adds tiles at X 0 and 4752 and
            // exits with the window at 9504, and the tail adds the third tile: three columns, one
            // row.
            while (bounds.Width - _rSizePix.Right > 0 || bounds.Height - _rSizePix.Bottom > 0)
            {
                // On the first step the window is set to the drawing's corner with the page size,
                // and the clip region is set to one page at the sheet's margin.
                if (_rSizePix == RectangleF.Empty)
                {
                    _rSizePix = new RectangleF(
                        bounds.Left,
                        bounds.Top,
                        _showDPSize.Width,
                        _showDPSize.Height);
                    gClipRegion = new Region(SetImageRect(_rSizePix.Width, _rSizePix.Height, false));
                }
                // Stops after about a thousand tiles and returns early, without updating the
                // preview's column and row counts.
                if (_curPageIndex > 1000)
                    return pages;
                // Pages the preview has marked as deselected are skipped but still counted, so
                // later tile numbers stay stable.
                if (!printPrevCnt.DeselectedPages.Contains(_curPageIndex))
                {
                    _curPage = SetImageRect(bounds.Width, bounds.Height, false);
                    pages.Add(_curPage);
                }
                // Steps right while the drawing extends past this window, otherwise steps down a
                // row.
                if (bounds.Width - _rSizePix.Right > 0)
                {
                    _rSizePix.X += _rSizePix.Width;
                    _colCount++;
                    _curPageIndex++;
                }
                else if (bounds.Height - _rSizePix.Bottom > 0)
                {
                    // The column resets to X 0 only when the window has already passed the
                    // drawing's right edge.
                    if (bounds.Width - _rSizePix.Right < 0)
                    {
                        _rSizePix.X = 0;
                        _colCount = 0;
                    }
                    _rSizePix.Y += _rSizePix.Height;
                    _rowCount++;
                    _curPageIndex++;
                }
            }
            // The loop exits before adding the tile at the window's final position, so that tile
            // is added here. It is added only when there is more than one tile, the tile is not
            // deselected, the format mode is off or on Custom, and scale mode is not on its first
            // (Fit) entry.
            if (!printPrevCnt.DeselectedPages.Contains(_curPageIndex) &&
                _colCount + _rowCount != 0)
                if (!rbOnFormatSize.Checked || cbFormatSize.SelectedIndex == cbFormatSize.Items.Count - 1)
                    if (!rbOnScale.Checked || cbImageSize.SelectedIndex != 0)
                    {
                        _curPage = SetImageRect(bounds.Width, bounds.Height, false);
                        pages.Add(_curPage);
                    }
            // The preview grid is sized one larger than the counts, since they count steps beyond
            // the first page.
            printPrevCnt.Columns = _colCount + 1;
            printPrevCnt.Rows = _rowCount + 1;
            return pages;
        }
        /// <summary>
        /// Метод отрисовки страниц
        /// </summary>
        /// <param name="ev"></param>
        private void PaintPage(System.Drawing.Printing.PrintPageEventArgs ev)
        {
            // A set flag swallows exactly one call and clears itself.
            if (_skipPagePaint)
            {
                _skipPagePaint = false;
                return;
            }
            // Wraps to the first tile, so a new preview pass that was not reset by
            // CheckImagePageSizes starts from page one.
            if (_curPgIndex >= _pages.Count)
                _curPgIndex = 0;
            RectangleF page = _pages[_curPgIndex];
            // Draws the whole drawing at this tile's offset, clipped to one printable page.
            cad_image.Painter.Draw(ev.Graphics, page, gClipRegion);
            // After the increment, HasMorePages is set while tiles remain, and the framework then
            // raises PrintPage again for the next one.
            _curPgIndex++;
            // Проверка существования следующей страницы для печати
            if (_curPgIndex < _pages.Count)
                ev.HasMorePages = true;
        }
        private void cbPageSize_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (cad_image == null)
                return;
            if (cbPageSize.SelectedIndex == -1)
                return;
            // Entries match PaperSizes by index; an index past that list falls back to A4, or to
            // the first size when there is no A4.
            if (cbPageSize.SelectedIndex < pd.PrinterSettings.PaperSizes.Count)
                pd.DefaultPageSettings.PaperSize = pd.PrinterSettings.PaperSizes[cbPageSize.SelectedIndex];
            else
                pd.DefaultPageSettings.PaperSize = SizeA4;
            CreateNewPages();
        }
        /// <summary>
        /// A4 if LoadPagesList found it, otherwise the printer's first paper size.
        /// </summary>
        private PaperSize SizeA4 { get { return (_a4Size == -1) ? pd.PrinterSettings.PaperSizes[0] : pd.PrinterSettings.PaperSizes[_a4Size]; } }
        private void cbImageSize_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Index 0 selects Fit. Indices 1 to 11 select Real at 1, 2, 4, 8, 10, 16, 20, 30, 40,
            // 50 and 100. Indices 12 to 17 select Real at 1/2, 1/4, 1/8, 1/10, 1/100 and 1/1000.
            switch (cbImageSize.SelectedIndex)
            {
                case 0:
                    _cDrwSize = DrawingSize.Fit;
                    break;
                case 1:
                    _cDrwSize = DrawingSize.Real;
                    _imgScale = 1f;
                    break;
                case 2:
                    _cDrwSize = DrawingSize.Real;
                    _imgScale = 2f;
                    break;
                case 3:
                    _cDrwSize = DrawingSize.Real;
                    _imgScale = 4f;
                    break;
                case 4:
                    _cDrwSize = DrawingSize.Real;
                    _imgScale = 8f;
                    break;
                case 5:
                    _cDrwSize = DrawingSize.Real;
                    _imgScale = 10f;
                    break;
                case 6:
                    _cDrwSize = DrawingSize.Real;
                    _imgScale = 16f;
                    break;
                case 7:
                    _cDrwSize = DrawingSize.Real;
                    _imgScale = 20f;
                    break;
                case 8:
                    _cDrwSize = DrawingSize.Real;
                    _imgScale = 30f;
                    break;
                case 9:
                    _cDrwSize = DrawingSize.Real;
                    _imgScale = 40f;
                    break;
                case 10:
                    _cDrwSize = DrawingSize.Real;
                    _imgScale = 50f;
                    break;
                case 11:
                    _cDrwSize = DrawingSize.Real;
                    _imgScale = 100f;
                    break;
                case 12:
                    _cDrwSize = DrawingSize.Real;
                    _imgScale = 1 / 2f;
                    break;
                case 13:
                    _cDrwSize = DrawingSize.Real;
                    _imgScale = 1 / 4f;
                    break;
                case 14:
                    _cDrwSize = DrawingSize.Real;
                    _imgScale = 1 / 8f;
                    break;
                case 15:
                    _cDrwSize = DrawingSize.Real;
                    _imgScale = 1 / 10f;
                    break;
                case 16:
                    _cDrwSize = DrawingSize.Real;
                    _imgScale = 1 / 100f;
                    break;
                case 17:
                    _cDrwSize = DrawingSize.Real;
                    _imgScale = 1 / 1000f;
                    break;
                // Any other index switches to Real but keeps the current _imgScale.
                default:
                    _cDrwSize = DrawingSize.Real;
                    break;
            }
            // Checked because the constructor raises this handler before an image is assigned.
            if (cad_image != null)
                CreateNewPages();
        }
        private void rbMmUnit_CheckedChanged(object sender, System.EventArgs e)
        {
            // Switching units raises this handler and rbInchUnit's, so the pages and paper list
            // are rebuilt twice; both handlers agree on isMm.
            if (rbMmUnit.Checked == true)
            {
                isMm = true;
            }
            else
            {
                isMm = false;
            }
            CreateNewPages();
            // Reloading relabels the paper sizes in the new units and reselects A4 in cbPageSize.
            LoadPagesList();
        }
        private void rbInchUnit_CheckedChanged(object sender, System.EventArgs e)
        {
            if (rbInchUnit.Checked == true)
            {
                isMm = false;
            }
            else
            {
                isMm = true;
            }
            CreateNewPages();
            LoadPagesList();
        }
        private void rbOnFormatSize_CheckedChanged(object sender, EventArgs e)
        {
            // The two radio buttons sit in different group boxes, so they do not clear each other;
            // each handler unchecks the other by hand.
            if (rbOnFormatSize.Checked == true)
            {
                cbFormatSize.Enabled = true;
                // Unchecking rbOnScale raises rbFormatSize_CheckedChanged, which does nothing
                // while that button is unchecked.
                rbOnScale.Checked = false;
                cbImageSize.Enabled = false;
                // Selects "Custom"; its handler keeps the previous paper and mode, then rebuilds.
                cbFormatSize.SelectedIndex = cbFormatSize.Items.Count - 1;
            }
        }
        private void rbFormatSize_CheckedChanged(object sender, EventArgs e)
        {
            // Runs only when scale mode becomes checked.
            if (rbOnScale.Checked == true)
            {
                cbFormatSize.Enabled = false;
                cbImageSize.Enabled = true;
                rbOnFormatSize.Checked = false;
                // Raises cbFormatSize_SelectedIndexChanged, which can switch the mode to Format.
                cbFormatSize.SelectedIndex = 0;
                // Set after the index change, so Real overrides the Format mode that handler just
                // chose.
                _cDrwSize = DrawingSize.Real;
                CreateNewPages();
            }
        }
        /// <summary>
        /// Событие изменения размера формата бумаги
        /// </summary>
        private void cbFormatSize_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (cad_image == null)
                return;
            if (cbFormatSize.SelectedIndex == -1)
                return;
            // Only real paper entries switch to Format mode; "Custom" keeps the current paper and
            // mode but still rebuilds.
            if (cbFormatSize.SelectedIndex < pd.PrinterSettings.PaperSizes.Count)
            {
                _cDPSize = pd.PrinterSettings.PaperSizes[cbFormatSize.SelectedIndex];
                _cDrwSize = DrawingSize.Format;
            }
            CreateNewPages();
        }
        private void rbLandscape_CheckedChanged(object sender, System.EventArgs e)
        {// Выбор альбомной ориентации
            // Choosing one orientation raises both radio handlers; they agree on Landscape, and
            // each rebuilds pages.
            if (rbLandscape.Checked == true)
            {
                pd.DefaultPageSettings.Landscape = true;
            }
            else
            {
                pd.DefaultPageSettings.Landscape = false;
            }
            CreateNewPages();
        }
        private void rbPortrait_CheckedChanged(object sender, System.EventArgs e)
        {
            if (rbPortrait.Checked == true)
            {
                pd.DefaultPageSettings.Landscape = false;
            }
            else
            {
                pd.DefaultPageSettings.Landscape = true;
            }
            CreateNewPages();
        }
        private void cbPrinter_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (cbPrinter.SelectedIndex == -1)
                return;
            // cbPrinter holds the installed printers in the same order, so the index selects the
            // matching name.
            pd.PrinterSettings.PrinterName = PrinterSettings.InstalledPrinters[cbPrinter.SelectedIndex];
            // Paper sizes depend on the printer, so the lists are rebuilt for the new one.
            LoadPagesList();
        }
        #endregion
        /// <summary>
        /// Обработчик событий кликания по кнопке панели управления
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tlbTool_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            // Dispatch by button index follows the order of the AddRange call in
            // InitializeComponent.
            switch (tlbTool.Buttons.IndexOf(e.Button))
            {
                // Index 0 opens the layer dialog modally, and the preview is rebuilt after it
                // closes.
                case 0://tlbLay
                    _layerForm.ShowDialog();
                    break;
                case 1://tlbBlackMode
                    cad_image.DrawMode = CADDrawMode.Black;
                    break;
                case 2://tlbColorMode
                    cad_image.DrawMode = CADDrawMode.Normal;
                    break;
                case 3://tlbTextShow
                    cad_image.TextVisible = !cad_image.TextVisible;
                    break;
                case 4://tlbDimShow
                    cad_image.DimensionsVisible = !cad_image.DimensionsVisible;
                    break;
            }
            // Every click rebuilds the preview. The buttons are then reset from the image's state,
            // which overrides any toggle that Windows applied to the pressed button.
            CreateNewPages();
            SetLayerButtonsBtn();
        }
        /// <summary>
        /// Метод окрашивает кнопки в действующие состояния
        /// </summary>
        private void SetLayerButtonsBtn()
        {
            if (cad_image == null)
                return;
            // Exactly one of the black and colour buttons appears pressed, according to the
            // image's draw mode.
            if (cad_image.DrawMode == CADDrawMode.Black)
            {
                tlbTool.Buttons[2].Pushed = false;
                tlbTool.Buttons[1].Pushed = true;
            }
            else
            {
                tlbTool.Buttons[1].Pushed = false;
                tlbTool.Buttons[2].Pushed = true;
            }
            // The text and dimension buttons mirror the image's visibility flags.
            tlbTool.Buttons[3].Pushed = cad_image.TextVisible;
            tlbTool.Buttons[4].Pushed = cad_image.DimensionsVisible;
        }
        #region moduleMethods
        /// <summary>
        /// Обновляет текущий документ
        /// </summary>
        public void CreateNewPages()
        {
            // Clearing the cache first makes the next render remeasure and reslice.
            CheckImagePageSizes();
            // Reassigning pd points the preview at this form's document even if something else was
            // set.
            printPrevCnt.Document = pd;
            // Invalidation makes the preview render the document again, which runs pd_PrintPage on
            // the cleared state.
            printPrevCnt.InvalidatePreview();
        }
        private void tlbPrintTools_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            // Dispatch by index follows the button order given to tlbPrintTools in
            // InitializeComponent.
            switch (tlbPrintTools.Buttons.IndexOf(e.Button))
            {
                case 0://tlbZoomIn
                    this.tlbZoomIn_Click();
                    break;
                case 1://tlbZoomOut
                    this.tlbZoomOut_Click();
                    break;
                case 2://tlbPrint
                    this.tlbPrint_Click();
                    break;
            }
        }
        #endregion
        /// <summary>
        /// В случае смены значений толщины линии
        /// </summary>
        private void numWidth_ValueChanged(object sender, EventArgs e)
        {
            // The zero-width value is read during the next render, where it feeds
            // cad_image.NullWidth.
            CreateNewPages();
        }
        private void cbUseLineWeight_CheckedChanged(object sender, EventArgs e)
        {
            // Requires an assigned image; the flag is applied and the preview is rebuilt.
            cad_image.IsShowLineWeight = cbUseLineWeight.Checked;
            CreateNewPages();
        }
        /// <summary>
        /// Изменение полей страницы
        /// </summary>
        private void numBoundsPage_ValueChanged(object sender, EventArgs e)
        {
            CreateNewPages();
        }
        /// <summary>
        /// Изменение значений UpDown
        /// </summary>
        private void numLeft_ValueChanged(object sender, EventArgs e)
        {
            CreateNewPages();
            // Focus separates a user edit from a programmatic change made by ApplyImagePosition. A
            // user edit selects entry 9, which ApplyImagePosition has no preset for, so the typed
            // values are kept. That selection also raises cbDrawPos_SelectedIndexChanged.
            if (numLeft.Focused)
                cbDrawPos.SelectedIndex = 9;
        }
        private void numTop_ValueChanged(object sender, EventArgs e)
        {
            CreateNewPages();
            if (numTop.Focused)
                cbDrawPos.SelectedIndex = 9;
        }
        /// <summary>
        /// The getter divides by MMToPixelX and the unit factor, then truncates to int. Example:
        /// numLeft 10 mm with MMToPixelX 4 gives 2; in inches, 10/4/0.03937 gives 63. Both
        /// directions need cad_image.
        /// </summary>
        public int LeftImagePos { get { return (int)((double)numLeft.Value / cad_image.MMToPixelX / (isMm ? 1f : 0.03937f)); } set { numLeft.Value = (decimal)(value * cad_image.MMToPixelX * (isMm ? 1f : 0.03937f)); } }
        /// <summary>
        /// Same conversion as LeftImagePos, applied to numTop; it also uses MMToPixelX.
        /// </summary>
        public int TopImagePos { get { return (int)((double)numTop.Value / cad_image.MMToPixelX / (isMm ? 1f : 0.03937f)); } set { numTop.Value = (decimal)(value * cad_image.MMToPixelX * (isMm ? 1f : 0.03937f)); } }
        /// <summary>
        /// Перемещает изображение в заданную позицию
        /// </summary>
        internal void MoveImage(float screenX, float screenY)
        {
            // Clears paging before the offsets change. Each assignment below raises a ValueChanged
            // rebuild of its own, and CreateNewPages then rebuilds once more.
            CheckImagePageSizes();
            LeftImagePos = (int)screenX;
            TopImagePos = (int)screenY;
            CreateNewPages();
        }
        #region InterfaceMethods
        #region BorderLineMethods
        /// <summary>
        /// Включение и выключение рамки
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sheetCHBox_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking saves the current border size and zeroes it; checking restores the saved
            // value.
            if (!chbEnableBorder.Checked)
            {
                _oldLW = cad_image.BorderSize;
                cad_image.BorderSize = 0;
            }
            else
                cad_image.BorderSize = _oldLW;
            CreateNewPages();
        }
        private void PrintingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Puts back the painter settings copied in PrintingForm_Load.
            if (cad_image != null)
                cad_image.Painter.Settings.Assign(_oldSettings);
        }
        #endregion
        #endregion
        /// <summary>
        /// Изменение позиции изображения
        /// </summary>
        private void cbDrawPos_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The chosen preset is applied during the next render, through ApplyImagePosition.
            CreateNewPages();
        }
        /// <summary>
        /// Применяет выбранную позицию изображения
        /// </summary>
        private void ApplyImagePosition()
        {
            // Presets place the drawing within the page grid, whose width is _rSizePix.Width ×
            // Columns (height likewise with Rows). Entry 9 and no selection leave the position
            // alone.
            switch (cbDrawPos.SelectedIndex)
            {
                case 0: // Левый верхний угол
                    ImagePosition = new Point(0, 0);
                    break;
                case 1: // Центр по Х наверху
                    // Centring horizontally: half the grid width minus half the drawing width.
                    // Example: page 4752, 3 columns, drawing 10000: 7128 − 5000 = 2128.
                    ImagePosition = new Point((int)(_rSizePix.Width * printPrevCnt.Columns / 2f - drawingArea.Width / 2f), 0);
                    break;
                case 2: // Правый вверх
                    ImagePosition = new Point((int)(_rSizePix.Width * printPrevCnt.Columns - drawingArea.Width), 0);
                    break;
                case 3: // Левый центр по y
                    ImagePosition = new Point(0, (int)(_rSizePix.Height * printPrevCnt.Rows / 2f - drawingArea.Height / 2f));
                    break;
                case 4: // Центр
                    // Centres on both axes, using the same half-grid minus half-drawing rule on
                    // each axis.
                    ImagePosition = new Point((int)(_rSizePix.Width * printPrevCnt.Columns / 2f - drawingArea.Width / 2f), (int)(_rSizePix.Height * printPrevCnt.Rows / 2f - drawingArea.Height / 2f));
                    break;
                case 5: // Правый центр
                    ImagePosition = new Point((int)(_rSizePix.Width * printPrevCnt.Columns - drawingArea.Width), (int)(_rSizePix.Height * printPrevCnt.Rows / 2f - drawingArea.Height / 2f));
                    break;
                case 6: // Левый низ
                    ImagePosition = new Point(0, (int)(_rSizePix.Height * printPrevCnt.Rows - drawingArea.Height));
                    break;
                case 7: // Центр низ
                    ImagePosition = new Point((int)(_rSizePix.Width * printPrevCnt.Columns / 2f - drawingArea.Width / 2f), (int)(_rSizePix.Height * printPrevCnt.Rows - drawingArea.Height));
                    break;
                case 8: // Правый низ
                    ImagePosition = new Point((int)(_rSizePix.Width * printPrevCnt.Columns - drawingArea.Width), (int)(_rSizePix.Height * printPrevCnt.Rows - drawingArea.Height));
                    break;
            }
        }
        #endregion
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer components before the base form is disposed.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Код, автоматически созданный конструктором форм Windows
        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrintingForm));
            this.pnPrintCntr = new System.Windows.Forms.Panel();
            this.pnToolPrint = new System.Windows.Forms.Panel();
            this.pnPrint = new System.Windows.Forms.Panel();
            this.tlbPrintTools = new System.Windows.Forms.ToolBar();
            this.tlbZoomIn = new System.Windows.Forms.ToolBarButton();
            this.tlbZoomOut = new System.Windows.Forms.ToolBarButton();
            this.tlbPrint = new System.Windows.Forms.ToolBarButton();
            this.toolBtnImageList = new System.Windows.Forms.ImageList(this.components);
            this.tbToolControl = new System.Windows.Forms.TabControl();
            this.tbDeviceSettings = new System.Windows.Forms.TabPage();
            this.grCountCopies = new System.Windows.Forms.GroupBox();
            this.numCountCopies = new System.Windows.Forms.NumericUpDown();
            this.lbCountCopies = new System.Windows.Forms.Label();
            this.grPageBounds = new System.Windows.Forms.GroupBox();
            this.numBoundsPage = new System.Windows.Forms.NumericUpDown();
            this.lbbounds = new System.Windows.Forms.Label();
            this.grPrinters = new System.Windows.Forms.GroupBox();
            this.cbPrinter = new System.Windows.Forms.ComboBox();
            this.lbPrinter = new System.Windows.Forms.Label();
            this.cbPageSize = new System.Windows.Forms.ComboBox();
            this.lbPageSize = new System.Windows.Forms.Label();
            this.grPaperUnits = new System.Windows.Forms.GroupBox();
            this.rbInchUnit = new System.Windows.Forms.RadioButton();
            this.rbMmUnit = new System.Windows.Forms.RadioButton();
            this.grPaperOrientation = new System.Windows.Forms.GroupBox();
            this.rbPortrait = new System.Windows.Forms.RadioButton();
            this.rbLandscape = new System.Windows.Forms.RadioButton();
            this.tbDrawingSettings = new System.Windows.Forms.TabPage();
            this.chbEnableBorder = new System.Windows.Forms.CheckBox();
            this.grbPosition = new System.Windows.Forms.GroupBox();
            this.cbDrawPos = new System.Windows.Forms.ComboBox();
            this.numTop = new System.Windows.Forms.NumericUpDown();
            this.numLeft = new System.Windows.Forms.NumericUpDown();
            this.lbTop = new System.Windows.Forms.Label();
            this.lbLeft = new System.Windows.Forms.Label();
            this.grFormatSize = new System.Windows.Forms.GroupBox();
            this.rbOnFormatSize = new System.Windows.Forms.RadioButton();
            this.cbFormatSize = new System.Windows.Forms.ComboBox();
            this.groupScale = new System.Windows.Forms.GroupBox();
            this.rbOnScale = new System.Windows.Forms.RadioButton();
            this.cbImageSize = new System.Windows.Forms.ComboBox();
            this.tbCADDrawing = new System.Windows.Forms.TabPage();
            this.cbUseLineWeight = new System.Windows.Forms.CheckBox();
            this.lbUseLineweight = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.numWidth = new System.Windows.Forms.NumericUpDown();
            this.lbNullWidth = new System.Windows.Forms.Label();
            this.ctrPic = new System.Windows.Forms.Panel();
            this.tlbTool = new System.Windows.Forms.ToolBar();
            this.tlbLay = new System.Windows.Forms.ToolBarButton();
            this.tlbBlackMode = new System.Windows.Forms.ToolBarButton();
            this.tlbColorMode = new System.Windows.Forms.ToolBarButton();
            this.tlbTextShow = new System.Windows.Forms.ToolBarButton();
            this.tlbDimShow = new System.Windows.Forms.ToolBarButton();
            this.printPrevCnt = new CADImport.Printing.PrintPreviewControlEx();
            this.pnPrintCntr.SuspendLayout();
            this.pnToolPrint.SuspendLayout();
            this.pnPrint.SuspendLayout();
            this.tbToolControl.SuspendLayout();
            this.tbDeviceSettings.SuspendLayout();
            this.grCountCopies.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numCountCopies)).BeginInit();
            this.grPageBounds.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numBoundsPage)).BeginInit();
            this.grPrinters.SuspendLayout();
            this.grPaperUnits.SuspendLayout();
            this.grPaperOrientation.SuspendLayout();
            this.tbDrawingSettings.SuspendLayout();
            this.grbPosition.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numTop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLeft)).BeginInit();
            this.grFormatSize.SuspendLayout();
            this.groupScale.SuspendLayout();
            this.tbCADDrawing.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numWidth)).BeginInit();
            this.ctrPic.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnPrintCntr
            // 
            this.pnPrintCntr.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnPrintCntr.Controls.Add(this.printPrevCnt);
            this.pnPrintCntr.Controls.Add(this.pnToolPrint);
            this.pnPrintCntr.Controls.Add(this.ctrPic);
            resources.ApplyResources(this.pnPrintCntr, "pnPrintCntr");
            this.pnPrintCntr.Name = "pnPrintCntr";
            // 
            // pnToolPrint
            // 
            this.pnToolPrint.Controls.Add(this.pnPrint);
            this.pnToolPrint.Controls.Add(this.tbToolControl);
            resources.ApplyResources(this.pnToolPrint, "pnToolPrint");
            this.pnToolPrint.Name = "pnToolPrint";
            // 
            // pnPrint
            // 
            this.pnPrint.Controls.Add(this.tlbPrintTools);
            resources.ApplyResources(this.pnPrint, "pnPrint");
            this.pnPrint.Name = "pnPrint";
            // 
            // tlbPrintTools
            // 
            resources.ApplyResources(this.tlbPrintTools, "tlbPrintTools");
            this.tlbPrintTools.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tlbPrintTools.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.tlbZoomIn,
            this.tlbZoomOut,
            this.tlbPrint});
            this.tlbPrintTools.ImageList = this.toolBtnImageList;
            this.tlbPrintTools.Name = "tlbPrintTools";
            this.tlbPrintTools.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tlbPrintTools_ButtonClick);
            // 
            // tlbZoomIn
            // 
            resources.ApplyResources(this.tlbZoomIn, "tlbZoomIn");
            this.tlbZoomIn.Name = "tlbZoomIn";
            // 
            // tlbZoomOut
            // 
            resources.ApplyResources(this.tlbZoomOut, "tlbZoomOut");
            this.tlbZoomOut.Name = "tlbZoomOut";
            // 
            // tlbPrint
            // 
            resources.ApplyResources(this.tlbPrint, "tlbPrint");
            this.tlbPrint.Name = "tlbPrint";
            // 
            // toolBtnImageList
            // 
            this.toolBtnImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("toolBtnImageList.ImageStream")));
            this.toolBtnImageList.TransparentColor = System.Drawing.Color.Magenta;
            this.toolBtnImageList.Images.SetKeyName(0, "");
            this.toolBtnImageList.Images.SetKeyName(1, "");
            this.toolBtnImageList.Images.SetKeyName(2, "");
            this.toolBtnImageList.Images.SetKeyName(3, "");
            this.toolBtnImageList.Images.SetKeyName(4, "");
            this.toolBtnImageList.Images.SetKeyName(5, "");
            this.toolBtnImageList.Images.SetKeyName(6, "");
            this.toolBtnImageList.Images.SetKeyName(7, "");
            this.toolBtnImageList.Images.SetKeyName(8, "");
            this.toolBtnImageList.Images.SetKeyName(9, "");
            this.toolBtnImageList.Images.SetKeyName(10, "");
            this.toolBtnImageList.Images.SetKeyName(11, "");
            this.toolBtnImageList.Images.SetKeyName(12, "");
            this.toolBtnImageList.Images.SetKeyName(13, "");
            this.toolBtnImageList.Images.SetKeyName(14, "");
            this.toolBtnImageList.Images.SetKeyName(15, "");
            this.toolBtnImageList.Images.SetKeyName(16, "dimensions.bmp");
            this.toolBtnImageList.Images.SetKeyName(17, "merge.bmp");
            this.toolBtnImageList.Images.SetKeyName(18, "");
            this.toolBtnImageList.Images.SetKeyName(19, "");
            this.toolBtnImageList.Images.SetKeyName(20, "");
            this.toolBtnImageList.Images.SetKeyName(21, "");
            this.toolBtnImageList.Images.SetKeyName(22, "");
            this.toolBtnImageList.Images.SetKeyName(23, "");
            this.toolBtnImageList.Images.SetKeyName(24, "");
            this.toolBtnImageList.Images.SetKeyName(25, "select.bmp");
            this.toolBtnImageList.Images.SetKeyName(26, "");
            this.toolBtnImageList.Images.SetKeyName(27, "");
            this.toolBtnImageList.Images.SetKeyName(28, "");
            this.toolBtnImageList.Images.SetKeyName(29, "");
            // 
            // tbToolControl
            // 
            this.tbToolControl.Controls.Add(this.tbDeviceSettings);
            this.tbToolControl.Controls.Add(this.tbDrawingSettings);
            this.tbToolControl.Controls.Add(this.tbCADDrawing);
            resources.ApplyResources(this.tbToolControl, "tbToolControl");
            this.tbToolControl.Name = "tbToolControl";
            this.tbToolControl.SelectedIndex = 0;
            // 
            // tbDeviceSettings
            // 
            this.tbDeviceSettings.Controls.Add(this.grCountCopies);
            this.tbDeviceSettings.Controls.Add(this.grPageBounds);
            this.tbDeviceSettings.Controls.Add(this.grPrinters);
            this.tbDeviceSettings.Controls.Add(this.grPaperUnits);
            this.tbDeviceSettings.Controls.Add(this.grPaperOrientation);
            resources.ApplyResources(this.tbDeviceSettings, "tbDeviceSettings");
            this.tbDeviceSettings.Name = "tbDeviceSettings";
            // 
            // grCountCopies
            // 
            this.grCountCopies.Controls.Add(this.numCountCopies);
            this.grCountCopies.Controls.Add(this.lbCountCopies);
            this.grCountCopies.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.grCountCopies, "grCountCopies");
            this.grCountCopies.Name = "grCountCopies";
            this.grCountCopies.TabStop = false;
            // 
            // numCountCopies
            // 
            resources.ApplyResources(this.numCountCopies, "numCountCopies");
            this.numCountCopies.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numCountCopies.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numCountCopies.Name = "numCountCopies";
            this.numCountCopies.Tag = "-1";
            this.numCountCopies.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // lbCountCopies
            // 
            this.lbCountCopies.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.lbCountCopies, "lbCountCopies");
            this.lbCountCopies.Name = "lbCountCopies";
            // 
            // grPageBounds
            // 
            this.grPageBounds.Controls.Add(this.numBoundsPage);
            this.grPageBounds.Controls.Add(this.lbbounds);
            this.grPageBounds.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.grPageBounds, "grPageBounds");
            this.grPageBounds.Name = "grPageBounds";
            this.grPageBounds.TabStop = false;
            // 
            // numBoundsPage
            // 
            this.numBoundsPage.DecimalPlaces = 2;
            this.numBoundsPage.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            resources.ApplyResources(this.numBoundsPage, "numBoundsPage");
            this.numBoundsPage.Maximum = new decimal(new int[] {
            3,
            0,
            0,
            65536});
            this.numBoundsPage.Name = "numBoundsPage";
            this.numBoundsPage.Tag = "-1";
            this.numBoundsPage.Value = new decimal(new int[] {
            4,
            0,
            0,
            131072});
            this.numBoundsPage.ValueChanged += new System.EventHandler(this.numBoundsPage_ValueChanged);
            // 
            // lbbounds
            // 
            this.lbbounds.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.lbbounds, "lbbounds");
            this.lbbounds.Name = "lbbounds";
            // 
            // grPrinters
            // 
            this.grPrinters.Controls.Add(this.cbPrinter);
            this.grPrinters.Controls.Add(this.lbPrinter);
            this.grPrinters.Controls.Add(this.cbPageSize);
            this.grPrinters.Controls.Add(this.lbPageSize);
            this.grPrinters.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.grPrinters, "grPrinters");
            this.grPrinters.Name = "grPrinters";
            this.grPrinters.TabStop = false;
            // 
            // cbPrinter
            // 
            this.cbPrinter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbPrinter, "cbPrinter");
            this.cbPrinter.Name = "cbPrinter";
            this.cbPrinter.Tag = "-1";
            this.cbPrinter.SelectedIndexChanged += new System.EventHandler(this.cbPrinter_SelectedIndexChanged);
            // 
            // lbPrinter
            // 
            this.lbPrinter.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.lbPrinter, "lbPrinter");
            this.lbPrinter.Name = "lbPrinter";
            // 
            // cbPageSize
            // 
            this.cbPageSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbPageSize, "cbPageSize");
            this.cbPageSize.Name = "cbPageSize";
            this.cbPageSize.Tag = "-1";
            this.cbPageSize.SelectedIndexChanged += new System.EventHandler(this.cbPageSize_SelectedIndexChanged);
            // 
            // lbPageSize
            // 
            this.lbPageSize.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.lbPageSize, "lbPageSize");
            this.lbPageSize.Name = "lbPageSize";
            // 
            // grPaperUnits
            // 
            this.grPaperUnits.Controls.Add(this.rbInchUnit);
            this.grPaperUnits.Controls.Add(this.rbMmUnit);
            this.grPaperUnits.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.grPaperUnits, "grPaperUnits");
            this.grPaperUnits.Name = "grPaperUnits";
            this.grPaperUnits.TabStop = false;
            // 
            // rbInchUnit
            // 
            resources.ApplyResources(this.rbInchUnit, "rbInchUnit");
            this.rbInchUnit.Name = "rbInchUnit";
            this.rbInchUnit.CheckedChanged += new System.EventHandler(this.rbInchUnit_CheckedChanged);
            // 
            // rbMmUnit
            // 
            this.rbMmUnit.Checked = true;
            resources.ApplyResources(this.rbMmUnit, "rbMmUnit");
            this.rbMmUnit.Name = "rbMmUnit";
            this.rbMmUnit.TabStop = true;
            this.rbMmUnit.CheckedChanged += new System.EventHandler(this.rbMmUnit_CheckedChanged);
            // 
            // grPaperOrientation
            // 
            this.grPaperOrientation.Controls.Add(this.rbPortrait);
            this.grPaperOrientation.Controls.Add(this.rbLandscape);
            this.grPaperOrientation.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.grPaperOrientation, "grPaperOrientation");
            this.grPaperOrientation.Name = "grPaperOrientation";
            this.grPaperOrientation.TabStop = false;
            // 
            // rbPortrait
            // 
            resources.ApplyResources(this.rbPortrait, "rbPortrait");
            this.rbPortrait.Name = "rbPortrait";
            this.rbPortrait.CheckedChanged += new System.EventHandler(this.rbPortrait_CheckedChanged);
            // 
            // rbLandscape
            // 
            resources.ApplyResources(this.rbLandscape, "rbLandscape");
            this.rbLandscape.Name = "rbLandscape";
            this.rbLandscape.CheckedChanged += new System.EventHandler(this.rbLandscape_CheckedChanged);
            // 
            // tbDrawingSettings
            // 
            this.tbDrawingSettings.Controls.Add(this.chbEnableBorder);
            this.tbDrawingSettings.Controls.Add(this.grbPosition);
            this.tbDrawingSettings.Controls.Add(this.grFormatSize);
            this.tbDrawingSettings.Controls.Add(this.groupScale);
            resources.ApplyResources(this.tbDrawingSettings, "tbDrawingSettings");
            this.tbDrawingSettings.Name = "tbDrawingSettings";
            // 
            // chbEnableBorder
            // 
            this.chbEnableBorder.Checked = true;
            this.chbEnableBorder.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.chbEnableBorder, "chbEnableBorder");
            this.chbEnableBorder.Name = "chbEnableBorder";
            this.chbEnableBorder.CheckedChanged += new System.EventHandler(this.sheetCHBox_CheckedChanged);
            // 
            // grbPosition
            // 
            this.grbPosition.Controls.Add(this.cbDrawPos);
            this.grbPosition.Controls.Add(this.numTop);
            this.grbPosition.Controls.Add(this.numLeft);
            this.grbPosition.Controls.Add(this.lbTop);
            this.grbPosition.Controls.Add(this.lbLeft);
            this.grbPosition.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.grbPosition, "grbPosition");
            this.grbPosition.Name = "grbPosition";
            this.grbPosition.TabStop = false;
            // 
            // cbDrawPos
            // 
            this.cbDrawPos.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDrawPos.FormattingEnabled = true;
            this.cbDrawPos.Items.AddRange(new object[] {
            resources.GetString("cbDrawPos.Items"),
            resources.GetString("cbDrawPos.Items1"),
            resources.GetString("cbDrawPos.Items2"),
            resources.GetString("cbDrawPos.Items3"),
            resources.GetString("cbDrawPos.Items4"),
            resources.GetString("cbDrawPos.Items5"),
            resources.GetString("cbDrawPos.Items6"),
            resources.GetString("cbDrawPos.Items7"),
            resources.GetString("cbDrawPos.Items8"),
            resources.GetString("cbDrawPos.Items9")});
            resources.ApplyResources(this.cbDrawPos, "cbDrawPos");
            this.cbDrawPos.Name = "cbDrawPos";
            this.cbDrawPos.SelectedIndexChanged += new System.EventHandler(this.cbDrawPos_SelectedIndexChanged);
            // 
            // numTop
            // 
            resources.ApplyResources(this.numTop, "numTop");
            this.numTop.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numTop.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
            this.numTop.Name = "numTop";
            this.numTop.ValueChanged += new System.EventHandler(this.numTop_ValueChanged);
            // 
            // numLeft
            // 
            resources.ApplyResources(this.numLeft, "numLeft");
            this.numLeft.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numLeft.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
            this.numLeft.Name = "numLeft";
            this.numLeft.ValueChanged += new System.EventHandler(this.numLeft_ValueChanged);
            // 
            // lbTop
            // 
            this.lbTop.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.lbTop, "lbTop");
            this.lbTop.Name = "lbTop";
            // 
            // lbLeft
            // 
            this.lbLeft.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.lbLeft, "lbLeft");
            this.lbLeft.Name = "lbLeft";
            // 
            // grFormatSize
            // 
            this.grFormatSize.Controls.Add(this.rbOnFormatSize);
            this.grFormatSize.Controls.Add(this.cbFormatSize);
            this.grFormatSize.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.grFormatSize, "grFormatSize");
            this.grFormatSize.Name = "grFormatSize";
            this.grFormatSize.TabStop = false;
            // 
            // rbOnFormatSize
            // 
            resources.ApplyResources(this.rbOnFormatSize, "rbOnFormatSize");
            this.rbOnFormatSize.Name = "rbOnFormatSize";
            this.rbOnFormatSize.CheckedChanged += new System.EventHandler(this.rbOnFormatSize_CheckedChanged);
            // 
            // cbFormatSize
            // 
            this.cbFormatSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbFormatSize, "cbFormatSize");
            this.cbFormatSize.Name = "cbFormatSize";
            this.cbFormatSize.Tag = "-1";
            this.cbFormatSize.SelectedIndexChanged += new System.EventHandler(this.cbFormatSize_SelectedIndexChanged);
            // 
            // groupScale
            // 
            this.groupScale.Controls.Add(this.rbOnScale);
            this.groupScale.Controls.Add(this.cbImageSize);
            this.groupScale.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.groupScale, "groupScale");
            this.groupScale.Name = "groupScale";
            this.groupScale.TabStop = false;
            // 
            // rbOnScale
            // 
            this.rbOnScale.Checked = true;
            resources.ApplyResources(this.rbOnScale, "rbOnScale");
            this.rbOnScale.Name = "rbOnScale";
            this.rbOnScale.TabStop = true;
            this.rbOnScale.CheckedChanged += new System.EventHandler(this.rbFormatSize_CheckedChanged);
            // 
            // cbImageSize
            // 
            this.cbImageSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbImageSize, "cbImageSize");
            this.cbImageSize.Items.AddRange(new object[] {
            resources.GetString("cbImageSize.Items"),
            resources.GetString("cbImageSize.Items1"),
            resources.GetString("cbImageSize.Items2"),
            resources.GetString("cbImageSize.Items3"),
            resources.GetString("cbImageSize.Items4"),
            resources.GetString("cbImageSize.Items5"),
            resources.GetString("cbImageSize.Items6"),
            resources.GetString("cbImageSize.Items7"),
            resources.GetString("cbImageSize.Items8"),
            resources.GetString("cbImageSize.Items9"),
            resources.GetString("cbImageSize.Items10"),
            resources.GetString("cbImageSize.Items11"),
            resources.GetString("cbImageSize.Items12"),
            resources.GetString("cbImageSize.Items13"),
            resources.GetString("cbImageSize.Items14"),
            resources.GetString("cbImageSize.Items15"),
            resources.GetString("cbImageSize.Items16"),
            resources.GetString("cbImageSize.Items17")});
            this.cbImageSize.Name = "cbImageSize";
            this.cbImageSize.Tag = "-1";
            this.cbImageSize.SelectedIndexChanged += new System.EventHandler(this.cbImageSize_SelectedIndexChanged);
            // 
            // tbCADDrawing
            // 
            this.tbCADDrawing.Controls.Add(this.cbUseLineWeight);
            this.tbCADDrawing.Controls.Add(this.lbUseLineweight);
            this.tbCADDrawing.Controls.Add(this.label2);
            this.tbCADDrawing.Controls.Add(this.numWidth);
            this.tbCADDrawing.Controls.Add(this.lbNullWidth);
            resources.ApplyResources(this.tbCADDrawing, "tbCADDrawing");
            this.tbCADDrawing.Name = "tbCADDrawing";
            // 
            // cbUseLineWeight
            // 
            this.cbUseLineWeight.Checked = true;
            this.cbUseLineWeight.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.cbUseLineWeight, "cbUseLineWeight");
            this.cbUseLineWeight.Name = "cbUseLineWeight";
            this.cbUseLineWeight.CheckedChanged += new System.EventHandler(this.cbUseLineWeight_CheckedChanged);
            // 
            // lbUseLineweight
            // 
            this.lbUseLineweight.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.lbUseLineweight, "lbUseLineweight");
            this.lbUseLineweight.Name = "lbUseLineweight";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // numWidth
            // 
            this.numWidth.DecimalPlaces = 2;
            this.numWidth.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            resources.ApplyResources(this.numWidth, "numWidth");
            this.numWidth.Maximum = new decimal(new int[] {
            1001,
            0,
            0,
            65536});
            this.numWidth.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.numWidth.Name = "numWidth";
            this.numWidth.Tag = "-1";
            this.numWidth.Value = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this.numWidth.ValueChanged += new System.EventHandler(this.numWidth_ValueChanged);
            // 
            // lbNullWidth
            // 
            this.lbNullWidth.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.lbNullWidth, "lbNullWidth");
            this.lbNullWidth.Name = "lbNullWidth";
            // 
            // ctrPic
            // 
            this.ctrPic.Controls.Add(this.tlbTool);
            resources.ApplyResources(this.ctrPic, "pnTool");
            this.ctrPic.Name = "pnTool";
            // 
            // tlbTool
            // 
            resources.ApplyResources(this.tlbTool, "tlbTool");
            this.tlbTool.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tlbTool.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.tlbLay,
            this.tlbBlackMode,
            this.tlbColorMode,
            this.tlbTextShow,
            this.tlbDimShow});
            this.tlbTool.ImageList = this.toolBtnImageList;
            this.tlbTool.Name = "tlbTool";
            this.tlbTool.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tlbTool_ButtonClick);
            // 
            // tlbLay
            // 
            this.tlbLay.Name = "tlbLay";
            resources.ApplyResources(this.tlbLay, "tlbLay");
            // 
            // tlbBlackMode
            // 
            this.tlbBlackMode.Name = "tlbBlackMode";
            this.tlbBlackMode.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            resources.ApplyResources(this.tlbBlackMode, "tlbBlackMode");
            // 
            // tlbColorMode
            // 
            this.tlbColorMode.Name = "tlbColorMode";
            this.tlbColorMode.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            resources.ApplyResources(this.tlbColorMode, "tlbColorMode");
            // 
            // tlbTextShow
            // 
            this.tlbTextShow.Name = "tlbTextShow";
            resources.ApplyResources(this.tlbTextShow, "tlbTextShow");
            // 
            // tlbDimShow
            // 
            this.tlbDimShow.Name = "tlbDimShow";
            resources.ApplyResources(this.tlbDimShow, "tlbDimShow");
            // 
            // printPrevCnt
            // 
            this.printPrevCnt.AutoZoom = false;
            this.printPrevCnt.DeselectedPages = ((System.Collections.ArrayList)(resources.GetObject("printPrevCnt.DeselectedPages")));
            resources.ApplyResources(this.printPrevCnt, "printPrevCnt");
            this.printPrevCnt.ForeColor = System.Drawing.Color.White;
            this.printPrevCnt.Name = "printPrevCnt";
            this.printPrevCnt.Tag = "-1";
            this.printPrevCnt.Zoom = 0.3D;
            // 
            // PrintingForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnPrintCntr);
            this.Name = "PrintingForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.PrintingForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PrintingForm_FormClosing);
            this.pnPrintCntr.ResumeLayout(false);
            this.pnToolPrint.ResumeLayout(false);
            this.pnPrint.ResumeLayout(false);
            this.pnPrint.PerformLayout();
            this.tbToolControl.ResumeLayout(false);
            this.tbDeviceSettings.ResumeLayout(false);
            this.grCountCopies.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numCountCopies)).EndInit();
            this.grPageBounds.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numBoundsPage)).EndInit();
            this.grPrinters.ResumeLayout(false);
            this.grPaperUnits.ResumeLayout(false);
            this.grPaperOrientation.ResumeLayout(false);
            this.tbDrawingSettings.ResumeLayout(false);
            this.grbPosition.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numTop)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLeft)).EndInit();
            this.grFormatSize.ResumeLayout(false);
            this.groupScale.ResumeLayout(false);
            this.tbCADDrawing.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numWidth)).EndInit();
            this.ctrPic.ResumeLayout(false);
            this.ctrPic.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
