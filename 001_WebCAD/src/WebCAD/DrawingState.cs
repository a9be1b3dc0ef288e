using System;
using System.Collections.Generic;
using WebCAD.Engines;

namespace WebCAD
{
    /// <summary>
    /// One open drawing and what the session keeps with it
    /// </summary>
    public class DrawingState
    {
        /// <summary>
        /// Layer colours (handle -> ARGB) as they were before the client first changed them (for "layercr")
        /// </summary>
        internal readonly Dictionary<ulong, int> SavedLayerColors = new Dictionary<ulong, int>();

        public DrawingState(string id, CADDrawing drawing)
        {
            Id = id;
            Drawing = drawing;
        }
        public string Id { get; private set; }
        public CADDrawing Drawing { get; private set; }
        public string DocumentName
        {
            get { return Drawing.DocumentName; }
            set { Drawing.DocumentName = value; }
        }
        public event EntityClick entityClickEvent;

        internal void OnEntityClick(List<KeyValuePair<string, object>> info)
        {
            EntityClick handler = entityClickEvent;
            if (handler != null)
                handler(this, info);
        }
        /// <summary>
        /// Overlays the drawing of other as an external reference
        /// </summary>
        public int AddXRef(DrawingState other, string name, FPoint pos, FPoint scale, float rotation, string color)
        {
            return Drawing.AddXRef(other.Drawing, name, ref pos, ref scale, rotation, IntPtr.Zero, color);
        }
    }
}
