/*
 * A line segment between two world points, the inherited avg and ajh. Loaded turns it into drawing
 * points: the two endpoints for a solid line type, dash segments from the pattern otherwise, and
 * nothing for an invisible type. The other members hand both endpoints to bounds, markers, vertex,
 * outline and midpoint collection, and move or replace them when the line is edited.
 */
using System;
using System.Collections.Generic;
using CADImport.Professional;

namespace CADImport
{
    /// <summary>
    /// Отрезок Point - Point1 (мировые координаты)
    /// </summary>
    [Serializable]
    public class CADLine : CADPoint
    {
        /// <summary>
        /// Second endpoint of the segment.
        /// </summary>
        internal DPoint ajh;

        /// <summary>
        /// These return references to the endpoint fields, so writing through any of them changes
        /// avg or ajh directly.
        /// </summary>
        internal ref DPoint PointP1 => ref avg;
        internal ref DPoint PointP2 => ref ajh;
        internal ref DPoint SecondPoint => ref ajh;
        internal ref DPoint virtualStart => ref avg;
        internal ref DPoint virtualEnd => ref ajh;

        public DPoint Point1
        {
            get { return ajh; }
            set { ajh = value; }
        }

        public DPoint ExtrusionDir
        {
            get { return extrusion; }
            set { extrusion = value; }
        }

        public override EntityType EntType
        {
            get { return EntityType.Line; }
        }

        /// <summary>
        /// Строит точки отрезка для рисования (штрихи по типу линии) и границы с учетом высоты
        /// </summary>
        public override void Loaded(CADConverter converter)
        {
            base.Loaded(converter);
            CADConst.ResetCollection(ref pointsDotted);
            if (Lines.IsSolid())
            {
                pointsDotted.Add(avg);
                pointsDotted.Add(ajh);
            }
            else if (!Lines.Invisible)
            {
                // The dash scale calculation is started before the dashes from avg to ajh are
                // written into pointsDotted.
                Lines.StartCalcDashedScale();
                Lines.StartePoint(avg, ajh, pointsDotted, extrusion, null);
            }
        }

        public override bool GetBoxPoints(FPointProc proc, bool full)
        {
            // When the line has height, each endpoint also gives its raised copy, so the bounds
            // can get up to four points.
            ThickPoint(proc, avg);
            ThickPoint(proc, ajh);
            return true;
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADLine src = source as CADLine;
            if (src != null)
                ajh = src.ajh;
        }

        protected override bool ChangeEntityExt(double dx, double dy, double dz, CADConverter conv)
        {
            // The second endpoint is shifted here; the base call shifts avg and reloads the
            // entity.
            ajh += new DPoint(dx, dy, dz);
            return base.ChangeEntityExt(dx, dy, dz, conv);
        }

        protected override bool ChangeEntityExt(DPoint[] pts, CADConverter conv)
        {
            // pts must hold at least two points: the first replaces the start and the second the
            // end, then the line is reloaded.
            avg = pts[0];
            ajh = pts[1];
            conv.Loads(this);
            return true;
        }

        internal override void AddMarkers(CADCollection<Marker> markers)
        {
            if (CADImage.MarkersHidden())
                return;
            // Marker indexes 0 and 1 stand for the start and the end; no markers are added while
            // markers are hidden.
            markers.Add(new Marker(this, 10, 0, avg));
            markers.Add(new Marker(this, 10, 1, ajh));
        }

        internal override void CollectVertexPoints(List<DPoint> points)
        {
            points.Add(avg);
            points.Add(ajh);
        }

        internal override void CollectOutlinePoints(List<DPoint> points)
        {
            points.Add(avg);
            points.Add(ajh);
        }

        internal override void AddMidpoints(List<DPoint> points)
        {
            points.Add(DPoint.Middle(avg, ajh));
        }
    }
}
