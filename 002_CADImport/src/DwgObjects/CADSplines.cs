/*
 * Decodes spline and helix entity data from a bit stream into the CADSpline and CADHelix objects
 * held in Entity. SplineReader reads a flag value, an optional fit-data header and an optional
 * control-data header. It then reads the knot, control point, weight and fit point lists whose
 * counts those headers gave. HelixReader runs the spline decoding first and then reads the helix
 * fields that follow it, so the spline reading must leave the pointer exactly where the spline
 * data ends.
 */
using CADImport;
using System;
using DwgStreamReader = DwgObjects.DwgReader;

namespace DwgObjects
{
    [Serializable]
    class SplineReader : EntityObject
    {
        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            // Bit value 2 of num1 selects the fit header and bit value 1 selects the control
            // header; both can be set.
            int num1 = reader.ReadBS(ref reader.pointer);
            if (reader.Version >= ACadVersion.AC1027)
            {
                reader.ReadBL(ref reader.pointer);
                // From AC1027 on, a second long adjusts num1: any value other than 15 adds 1, so
                // num1 = 2 with a value of 7 becomes 3 and both headers are read.
                num1 += (reader.ReadBL(ref reader.pointer) == 15 ? 0 : 1);
            }
            CADSpline spl = ((CADSpline)this.Entity);
            spl.Degree = Convert.ToByte(reader.ReadBS(ref reader.pointer));
            int fit = 0;
            if ((num1 & 2) != 0)
            {
                spl.fitTolerance = reader.ReadBD(ref reader.pointer);
                spl.BeginningTangent = reader.Read3D(ref reader.pointer);
                spl.EndingTangent = reader.Read3D(ref reader.pointer);
                // The fit point count is taken here, but the points themselves come last, after
                // the knots and control points.
                fit = reader.ReadBL(ref reader.pointer);
            }
            int knotsVal = 0;
            int ctrlVal = 0;
            bool weightVal = false;
            if ((num1 & 1) != 0)
            {
                // The first bit contributes 4 to Flags and the third bit contributes 1; Flags
                // keeps any bits it already had.
                spl.Flags |= 4 * Convert.ToInt32((reader.ReadBit(ref reader.pointer) != 0 ? true : false));
                spl.Closed = ((reader.ReadBit(ref reader.pointer) != 0) ? true : false);
                spl.Flags |= Convert.ToInt32((reader.ReadBit(ref reader.pointer) != 0 ? true : false));
                spl.knotTolerance = reader.ReadBD(ref reader.pointer);
                spl.controlPointTolerance = reader.ReadBD(ref reader.pointer);
                knotsVal = reader.ReadBL(ref reader.pointer);
                ctrlVal = reader.ReadBL(ref reader.pointer);
                weightVal = reader.ReadBit(ref reader.pointer) != 0;
            }
            // The counts stay zero when the control header is absent, so then no knots, controls
            // or weights are read.
            for (int index = 0; index < knotsVal; ++index)
            {
                double knot = reader.ReadBD(ref reader.pointer);
                spl.Knots.Add(knot);
            }
            for (int index = 0; index < ctrlVal; ++index)
            {
                DPoint ctrl = reader.Read3D(ref reader.pointer);
                spl.Controls.Add(ctrl);
                // Each weight follows its own control point in the stream, so Weights lines up
                // index by index with Controls.
                if (weightVal)
                {
                    spl.Weights.Add((float)reader.ReadBD(ref reader.pointer));
                }
            }
            for (int index = 0; index < fit; ++index)
            {
                DPoint data = reader.Read3D(ref reader.pointer);
                spl.Fit.Add(data);
            }
        }
    }

    [Serializable]
    class HelixReader : SplineReader
    {
        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            CADHelix helix = (CADHelix)this.Entity;
            // The base spline fields come first in the stream, and the helix fields below start
            // where they end.
            base.ReadEntityFields(reader);
            // These two shorts are read only to advance the pointer.
            reader.ReadBS(ref reader.pointer);
            reader.ReadBS(ref reader.pointer);
            helix.avg = reader.Read3D(ref reader.pointer);
            helix.Start = reader.Read3D(ref reader.pointer);
            helix.extraPoint = reader.Read3D(ref reader.pointer);
            helix.Radius = reader.ReadBD(ref reader.pointer);
            helix.Turns = reader.ReadBD(ref reader.pointer);
            helix.TurnHeight = reader.ReadBD(ref reader.pointer);
            // Clockweise is true when the bit is 0.
            helix.Clockweise = (reader.ReadBit(ref reader.pointer) == 0) ? true : false;
            reader.ReadRC(ref reader.pointer);
        }
    }
}
