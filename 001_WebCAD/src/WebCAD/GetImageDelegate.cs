namespace WebCAD
{
    /// <summary>
    /// The signature of DrawController.GetImage (CADHandler uses it to tell the image command apart)
    /// </summary>
    public delegate string GetImageDelegate(string id, int w, int h, string matrix, string fc, string bc, byte mode);
}
