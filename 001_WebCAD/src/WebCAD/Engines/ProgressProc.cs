namespace WebCAD.Engines
{
    /// <summary>
    /// Export progress reported by the engine (percent done)
    /// </summary>
    public delegate int ProgressProc(byte percentDone);
}
