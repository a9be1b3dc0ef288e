/*
 * Gradient fill kinds; inverse members swap the two colours when painted.
 */
namespace CADImport
{
    public enum CADGradientType
    {
        gtNone, gtLinear, gtCylinder, gtInvCylinder, gtSpherical, gtInvSpherical, gtHemiSpherical, gtInvHemiSpherical,
        gtCurved, gtInvCurved, gtOther
    }
}
