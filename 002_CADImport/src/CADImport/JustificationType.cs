/*
 * Justification kinds; in declaration order, None is 0 and ForcedNone is 6.
 */
namespace CADImport
{
    public enum JustificationType
    {
        None, Left, Center, Right, Justified, Distributed, ForcedNone
    }
}
