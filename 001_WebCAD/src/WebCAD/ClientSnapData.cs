using WebCAD.Engines;

namespace WebCAD
{
    /// <summary>
    /// Snap answer for the client: whether a snap point is shown, its kind, screen and drawing point
    /// </summary>
    public class ClientSnapData
    {
        public bool isShow;
        public ObjectSnapMode SnapType;
        public IntPoint ImgPoint;
        public FPoint CADPoint;

        public ClientSnapData(bool isShow, ObjectSnapMode type)
        {
            this.isShow = isShow;
            SnapType = type;
        }
    }
}
