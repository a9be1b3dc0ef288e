using System.Windows.Forms;
using CADImport;

namespace ad
{
    /// <summary>
    /// The window an OpenGL painter draws on: its handle gets the rendering context, its client area is the viewport
    /// </summary>
    internal class RenderSurface
    {
        internal readonly Control Control;

        internal RenderSurface(Control control)
        {
            Control = control;
        }

        /// <summary>
        /// The client area in device units with Y up (bottom = 0)
        /// </summary>
        internal DRect Viewport
        {
            get { return new DRect(0, Control.ClientSize.Height, Control.ClientSize.Width, 0); }
        }
    }
}
