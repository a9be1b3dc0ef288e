namespace WebCAD
{
    /// <summary>
    /// A layout as sent to the client
    /// </summary>
    public class LayoutData
    {
        public string Name;
        public ulong Handle;
    }
}
