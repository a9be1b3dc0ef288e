namespace CADImport
{
    /// <summary>
    /// Machine the G-code is written for: a mill (spindle speed, Z feed and depth) or a laser (tool on/off
    /// commands, M10 Q power / M11)
    /// </summary>
    public enum GcodeMachineTypeID
    {
        mtMill,
        mtLaser
    }
}
