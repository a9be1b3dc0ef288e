/*
 * Delegate that tests an integer code and returns true or false.
 */
namespace CADImport
{
    public delegate bool IntPredicate(int code);
}
