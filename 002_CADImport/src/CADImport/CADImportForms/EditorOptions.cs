/*
 * A modal dialog that collects the settings used for new entities: color, hatch, image file,
 * single-line text and multiline text. Every control is a field created inline, so the constructor
 * only lays them out on three tab pages through Fill and wires the color, font and file pickers.
 * Callers read the results back through the public properties after the dialog closes. The color
 * is kept in its own field and is changed only through ColorEntity, so the button always shows it.
 * The multiline settings are returned as one-element lists, and AddNewMTextString turns a page
 * into an MTEXT string with font and color codes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace CADImport.CADImportForms
{
    /// <summary>
    /// Параметры новых объектов: цвет, штриховка, файл изображения (вкладка "Entity"), текст (вкладка "Text"),
    /// многострочный текст (вкладка "MText")
    /// </summary>
    public class EditorOptions : Form
    {
        private readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        private readonly TabPage textPage = new TabPage("Text"), mtextPage = new TabPage("MText");
        private readonly CheckBox solidHatch = new CheckBox { Text = "Solid hatch", Checked = true };
        private readonly TextBox hatchName = new TextBox { Text = "SOLID" }, fileName = new TextBox(), text = new TextBox(),
            mtext = new TextBox { Multiline = true, Height = 80, ScrollBars = ScrollBars.Vertical };
        private readonly Button color = new Button(), mtextFont = new Button { Text = "Font..." };
        /// <summary>
        /// Each field has its own range: height from 0.01 to 10000 starting at 2.5, both rotations
        /// from -360 to 360 starting at 0, and line spacing from 0.25 to 4 starting at 1.
        /// </summary>
        private readonly NumericUpDown textHeight = Number(2.5m, 0.01m, 10000m), textRotation = Number(0m, -360m, 360m),
            mtextRotation = Number(0m, -360m, 360m), lineSpacing = Number(1m, 0.25m, 4m);
        /// <summary>
        /// Starts as Arial 10 in black. The font dialog replaces the whole object rather than
        /// editing it.
        /// </summary>
        private MTextProp mtextProp = new MTextProp(new Font("Arial", 10f), Color.Black);
        private Color colorEntity;

        public EditorOptions()
        {
            Text = "Editor options";
            ClientSize = new Size(360, 260);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            TabPage entityPage = new TabPage("Entity");
            // The value goes through the property so the color button gets its initial label and
            // colors. The button already exists here because field initializers run before the
            // constructor body.
            ColorEntity = CADConst.clByLayer;
            Browse(fileName);
            // Fill takes label and control pairs. The checkbox gets an empty label because it
            // shows its own caption.
            Fill(entityPage, "Color", color, "", solidHatch, "Hatch name", hatchName, "Image file", fileName);
            Fill(textPage, "Text", text, "Height", textHeight, "Rotation", textRotation);
            Fill(mtextPage, "Text", mtext, "Font", mtextFont, "Rotation", mtextRotation, "Line spacing", lineSpacing);
            // The order of this array is the tab order, so Entity is the page selected when the
            // dialog opens.
            tabs.TabPages.AddRange(new TabPage[] { entityPage, textPage, mtextPage });
            color.Click += delegate
            {
                using (ColorDialog dlg = new ColorDialog { Color = ColorEntity })
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                        ColorEntity = dlg.Color;
            };
            mtextFont.Click += delegate
            {
                // The dialog starts from the current font and the stored ARGB color. The new
                // MTextProp recomputes fontName and intColor from what the user picked.
                using (FontDialog dlg = new FontDialog { Font = mtextProp.font, ShowColor = true, Color = Color.FromArgb(mtextProp.intColor) })
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                        mtextProp = new MTextProp(dlg.Font, dlg.Color);
            };
            // Setting DialogResult on a button closes the modal dialog with that result, without
            // any click handler.
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            Controls.Add(tabs);
            Controls.Add(buttons);
            // Enter acts as OK and Esc acts as Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private static NumericUpDown Number(decimal value, decimal min, decimal max)
        {
            // The initializer sets Minimum and Maximum before Value, and the order matters:
            // NumericUpDown throws when Value is outside the current range.
            return new NumericUpDown { Minimum = min, Maximum = max, Value = value, DecimalPlaces = 2, Increment = 0.25m };
        }

        /// <summary>
        /// Подписи и поля вкладки в два столбца
        /// </summary>
        private static void Fill(TabPage page, params object[] items)
        {
            int y = 8;
            // The items must alternate label string, then control. An odd count makes items[i + 1]
            // throw.
            for (int i = 0; i < items.Length; i += 2)
            {
                Control c = (Control)items[i + 1];
                // The label sits 3 pixels lower than its field so their text lines up.
                page.Controls.Add(new Label { Text = (string)items[i], Location = new Point(8, y + 3), AutoSize = true });
                c.Location = new Point(100, y);
                c.Width = 230;
                page.Controls.Add(c);
                // Each row starts below the previous control plus an 8-pixel gap. For example, the
                // multiline box placed at y = 8 with height 80 pushes the next row to y = 96.
                y += c.Height + 8;
            }
        }

        private static void Browse(TextBox box)
        {
            box.DoubleClick += delegate
            {
                // A double-click on the box opens the picker. Cancelling leaves the current text
                // unchanged.
                using (OpenFileDialog dlg = new OpenFileDialog { Filter = "Images|*.bmp;*.png;*.jpg;*.jpeg;*.gif;*.tif|All files|*.*" })
                    if (dlg.ShowDialog() == DialogResult.OK)
                        box.Text = dlg.FileName;
            };
        }

        public bool SolidHatch
        {
            get { return solidHatch.Checked; }
            set { solidHatch.Checked = value; }
        }

        public string HatchName
        {
            get { return hatchName.Text; }
            set { hatchName.Text = value; }
        }

        /// <summary>Цвет новых объектов</summary>
        public Color ColorEntity
        {
            get { return colorEntity; }
            set
            {
                colorEntity = value;
                // Only a fully opaque color is painted on the button. Any color whose alpha is not
                // 255 counts as a special value and keeps the system color.
                color.BackColor = value.A == 255 ? value : SystemColors.Control;
                // Dark colors get white text and everything else gets black, so the caption stays
                // readable.
                color.ForeColor = value.A == 255 && value.GetBrightness() < 0.5f ? Color.White : Color.Black;
                color.Text = value.A == 255 ? "Color..." : value == CADConst.clByLayer ? "ByLayer" : value == CADConst.clByBlock ? "ByBlock" : "Default";
            }
        }

        public float TextHeight
        {
            get { return (float)textHeight.Value; }
            // The float is converted to decimal. A value outside 0.01 to 10000 throws, as
            // NumericUpDown rejects it.
            set { textHeight.Value = (decimal)value; }
        }

        public float TextRotation
        {
            get { return (float)textRotation.Value; }
            set { textRotation.Value = (decimal)value; }
        }

        public float MTextRotation
        {
            get { return (float)mtextRotation.Value; }
        }

        public float LineSpacing
        {
            get { return (float)lineSpacing.Value; }
        }

        public string TextEntText
        {
            get { return text.Text; }
        }

        /// <summary>Файл изображения для нового объекта-изображения</summary>
        public string FileName
        {
            get { return fileName.Text; }
        }

        /// <summary>Шрифты и цвета страниц многострочного текста</summary>
        public List<MTextProp> MTexts
        {
            // Each call returns a new list holding the single font and color entry.
            get { return new List<MTextProp> { mtextProp }; }
        }

        /// <summary>Тексты страниц многострочного текста</summary>
        public List<string> MTextPages
        {
            get { return new List<string> { mtext.Text }; }
        }

        public void SelectTextTab()
        {
            tabs.SelectedTab = textPage;
            // Moves keyboard focus to the text field of the tab just selected.
            ActiveControl = text;
        }

        public void SelectMTextTab()
        {
            tabs.SelectedTab = mtextPage;
            ActiveControl = mtext;
        }

        /// <summary>
        /// Текст страницы page с кодами MTEXT шрифта (\f имя|b|i;) и цвета (\c), строки - абзацами (\P)
        /// </summary>
        public static string AddNewMTextString(string page, string fontName, Font font, int color)
        {
            // A null or empty page gives an empty string, with no font or color codes.
            if (string.IsNullOrEmpty(page))
                return string.Empty;
            // Doubled braces in the format string become literal braces. CRLF is replaced before a
            // lone LF, so each line break becomes one \P. The font name comes from fontName, while
            // font supplies only bold and italic. For example, page "A\r\nB" with fontName Arial,
            // bold, not italic and red gives {\fArial|b1|i0;\c255;A\PB}, since ToWin32 stores red
            // in the lowest byte.
            return string.Format(CultureInfo.InvariantCulture, "{{\\f{0}|b{1}|i{2};\\c{3};{4}}}", fontName, font.Bold ? 1 : 0, font.Italic ? 1 : 0,
                ColorTranslator.ToWin32(Color.FromArgb(color)), page.Replace("\r\n", "\\P").Replace("\n", "\\P"));
        }
    }
}
