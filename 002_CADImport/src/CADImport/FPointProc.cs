/*
 * Declares a callback type that takes one DPoint and returns nothing.
 */
namespace CADImport
{
    public delegate void FPointProc(DPoint point);
}
