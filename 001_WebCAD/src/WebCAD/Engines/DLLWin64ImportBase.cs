namespace WebCAD.Engines
{
    /// <summary>
    /// cadview.dll in a 64-bit process: the 64-bit build has the same exports and signatures; only its folder
    /// differs (bin/x64, which CADView's static constructor adds to the PATH)
    /// </summary>
    public class DLLWin64ImportBase : DLLWin32ImportBase
    {
    }
}
