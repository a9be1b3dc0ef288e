/*
 * Copies the loaded location, extrusion and dlx thickness onto a CADPoint after the base
 * assignment; other entity types are left untouched.
 */
namespace CadLoading
{
    using App.Registration;
    using CADImport;
    using CADImport.FaceModule;

    internal class PointReader : EntityLoaderBase
    {
        internal override void AssignToEntity(GroupCode reader)
        {
            CADPoint point;
            base.AssignToEntity(reader);
            point = (this.dlp as CADPoint);
            if (point != null)
            {
                point.Point = new DPoint(this.dlr[0]);
                point.Extrusion = this.dlv;
                point.ZThick = this.dlx;
            }
        }
    }
}
