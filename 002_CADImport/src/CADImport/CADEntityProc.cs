/*
 * Delegate that takes one entity; group iteration passes two of these to each child.
 */
namespace CADImport
{
    public delegate void CADEntityProc(CADEntity entity);
}
