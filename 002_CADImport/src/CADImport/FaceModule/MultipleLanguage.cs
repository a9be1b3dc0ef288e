using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace CADImport.FaceModule
{
    /// <summary>
    /// Перевод надписей формы из файла .lng: строки "имя=текст" в разделе [ИмяТипаФормы] (имя элемента, кнопки панели
    /// или пункта меню; "$this" - заголовок формы; "\n" - перевод строки); строки с ';' или '#' в начале - комментарии
    /// </summary>
    public class MultipleLanguage
    {
        private readonly string section;
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();
        private readonly Dictionary<object, string> originals = new Dictionary<object, string>();
        private string path = string.Empty;
        private string language = string.Empty;

        public MultipleLanguage(Type form)
        {
            section = "[" + form.Name + "]";
        }

        /// <summary>
        /// Папка файлов .lng
        /// </summary>
        public string Path
        {
            get { return path; }
            set { path = value ?? string.Empty; }
        }

        /// <summary>
        /// Загруженный файл .lng
        /// </summary>
        public string Language
        {
            get { return language; }
        }

        /// <summary>
        /// Загружает надписи раздела формы из файла (имя относительно Path)
        /// </summary>
        public void LoadLNG(string file)
        {
            texts.Clear();
            language = file;
            bool inSection = false;
            foreach (string line in File.ReadAllLines(System.IO.Path.Combine(path, file)))
            {
                string s = line.Trim();
                int i = s.IndexOf('=');
                if (s.StartsWith("["))
                    inSection = string.Equals(s, section, StringComparison.OrdinalIgnoreCase);
                else if (inSection && i > 0 && s[0] != ';' && s[0] != '#')
                    texts[s.Substring(0, i).Trim()] = s.Substring(i + 1).Trim().Replace("\\n", "\n");
            }
        }

        /// <summary>
        /// Возвращает элементам (и пунктам меню menu, если это Menu) надписи, бывшие до перевода
        /// </summary>
        public void RestoreLanguage(Control.ControlCollection controls, object menu)
        {
            Walk(controls, menu as Menu, true);
        }

        /// <summary>
        /// Переводит надписи элементов (и пунктов меню menu); возвращает перевод заголовка caption
        /// </summary>
        public string SetLanguage(Control.ControlCollection controls, object menu, string caption)
        {
            Walk(controls, menu as Menu, false);
            string s;
            return texts.TryGetValue("$this", out s) ? s : caption;
        }

        private void Walk(Control.ControlCollection controls, Menu menu, bool restore)
        {
            if (controls != null)
                foreach (Control c in controls)
                {
                    Control control = c;
                    Apply(c, c.Name, c.Text, t => control.Text = t, restore);
                    if (c is ToolBar)
                        foreach (ToolBarButton b in ((ToolBar)c).Buttons)
                        {
                            ToolBarButton button = b;
                            Apply(b, b.Name, b.ToolTipText, t => button.ToolTipText = t, restore);
                        }
                    Walk(c.Controls, null, restore);
                }
            if (menu != null)
                foreach (MenuItem m in menu.MenuItems)
                {
                    MenuItem item = m;
                    Apply(m, m.Name, m.Text, t => item.Text = t, restore);
                    Walk(null, m, restore);
                }
        }

        private void Apply(object item, string name, string text, Action<string> set, bool restore)
        {
            string s;
            if (restore)
            {
                if (originals.TryGetValue(item, out s))
                    set(s);
            }
            else if (!string.IsNullOrEmpty(name) && texts.TryGetValue(name, out s))
            {
                if (!originals.ContainsKey(item))
                    originals[item] = text;
                set(s);
            }
        }
    }
}
