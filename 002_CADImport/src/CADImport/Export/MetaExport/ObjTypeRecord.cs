namespace CADImport.Export.MetaExport
{
    /// <summary>
    /// Kind of an EMF+ path figure
    /// </summary>
    public enum ObjTypeRecord
    {
        objLine, objCloseLine, objBezier, objCloseBezier
    }
}
