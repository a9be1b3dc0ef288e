namespace WebCAD
{
    /// <summary>
    /// A layer as sent to the client (Color is ARGB)
    /// </summary>
    public class LayerData
    {
        public string Name;
        public ulong Handle;
        public int Color;
        public bool Visible;
    }
}
