namespace WebCAD.Engines
{
    /// <summary>
    /// A point in drawing (CAD) coordinates sent by the client
    /// </summary>
    public struct CADPoint
    {
        public double X;
        public double Y;
        public double Z;
    }
}
