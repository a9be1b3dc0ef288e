/*
 * Reads a helix on top of the spline reader. Codes before the AcDbHelix subclass marker are read
 * as spline data; after it, 40, 41, 42 and 290 set the radius, turns, turn height and direction.
 * Pending spline control and fit points are added at that marker. FinishGroup then copies three
 * points from dlr onto the helix, and nothing is read unless dlp is a CADHelix.
 */
namespace CadLoading
{
    using App.Registration;
    using CADImport;
    using CADImport.FaceModule;

    internal class HelixReader : SplineReader
    {
        private bool inHelixSection;

        internal override void FinishGroup(GroupCode reader)
        {
            CADHelix helix;
            base.FinishGroup(reader);
            helix = (this.dlp as CADHelix);
            if (helix != null)
            {
                helix.Point = new DPoint(this.dlr[0]);
                helix.Start = new DPoint(this.dlr[1]);
                helix.extraPoint = new DPoint(this.dlr[2]);
            }
        }

        internal override void ReadGroup(GroupCode r)
        {
            CADHelix helix;
            helix = (this.dlp as CADHelix);
            if (helix != null)
            {
                if (r.Code == 100)
                {
                    // inHelixSection keeps this value until the next 100 code, so every code
                    // between the marker and another subclass marker is treated as helix data.
                    this.inHelixSection = r.Value.ToUpper().Equals("ACDBHELIX");
                    if (this.inHelixSection)
                    {
                        if (this.HasControlPoint)
                            this.AddControlPoint();
                        if (this.HasFitPoint)
                            this.AddFitPoint();
                    }
                }
                if (!this.inHelixSection)
                {
                    base.ReadGroup(r);
                    return;
                }
                // The pending points were already added at the marker, so clearing these flags
                // keeps them from being added again.
                this.HasControlPoint = false;
                this.HasFitPoint = false;
                switch (r.Code)
                {
                    case 40:
                        helix.Radius = (float)r.FloatValue;
                        return;

                    case 41:
                        helix.Turns = (int)r.IntValue;
                        return;

                    case 42:
                        helix.TurnHeight = (double)r.DoubleValue;
                        return;

                    case 290:
                        // A 290 value of 0 means clockwise.
                        helix.Clockweise = r.IntValue == 0;
                        return;
                }
                base.ReadGroup(r);
            }
            return;
        }
    }
}
