/*
 * Holds one text-search hit read from the engine's XML: entity handle, Point value, BoxCad
 * rectangle and the text found.
 */
using WebCAD.Engines;

namespace WebCAD
{
    public struct TextInfo
    {
        public TextInfo(ulong h, WebCAD.Engines.FPoint p, WebCAD.Engines.FRect r, string t)
        {
            this.Handle = h;
            this.Point = p;
            this.Text = t;
            this.BoxCAD = r;
        }
        public WebCAD.Engines.FRect BoxCAD;
        public ulong Handle;
        public FPoint Point;
        public string Text;
    }
}
