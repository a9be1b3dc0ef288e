using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Вершина полилинии: точка (в системе полилинии), выпуклость дуги до следующей вершины, ширины, флаги
    /// </summary>
    [Serializable]
    public class CADVertex : CADCustomVertex
    {
        internal double bulge;
        internal float startWidth;
        internal float endWidth;
        /// <summary>Видимость отрезка до следующей вершины (CGM): 1 - видим, 0 - нет</summary>
        internal byte PrimHard = 1;

        internal ref DPoint point => ref ajw;
        internal ref DPoint PointValue => ref ajw;
        internal ref DPoint VertexPoint => ref ajw;
        internal ref DPoint virtualPlace => ref ajw;
        internal ref double BulgeValue => ref bulge;
        internal ref int vertexFlags => ref flags;

        /// <summary>
        /// Тангенс четверти угла дуги до следующей вершины (0 - отрезок)
        /// </summary>
        public double Bulge
        {
            get { return bulge; }
            set { bulge = value; }
        }

        public float StartWidth
        {
            get { return startWidth; }
            set { startWidth = value; }
        }

        public float EndWidth
        {
            get { return endWidth; }
            set { endWidth = value; }
        }

        /// <summary>Начальная ширина (StartWidth)</summary>
        public float Width
        {
            get { return startWidth; }
            set { startWidth = value; }
        }

        /// <summary>
        /// 1 - дополнительная вершина сглаживания, 8 - вершина сплайна, 16 - управляющая точка сплайна,
        /// 32 - вершина 3D-полилинии, 64 - вершина сети, 128 - грань многогранной сети
        /// </summary>
        public byte Flags
        {
            get { return (byte)flags; }
            set { flags = value; }
        }

        public int PolyFaceVertexIndex1 { get; set; }

        public int PolyFaceVertexIndex2 { get; set; }

        public int PolyFaceVertexIndex3 { get; set; }

        public int PolyFaceVertexIndex4 { get; set; }

        public override void Loaded(CADConverter converter)
        {
            base.Loaded(converter);
            box = new DRect(ajw.X, ajw.Y, ajw.Z, ajw.X, ajw.Y, ajw.Z);
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADVertex src = source as CADVertex;
            if (src != null)
            {
                bulge = src.bulge;
                startWidth = src.startWidth;
                endWidth = src.endWidth;
                PrimHard = src.PrimHard;
                PolyFaceVertexIndex1 = src.PolyFaceVertexIndex1;
                PolyFaceVertexIndex2 = src.PolyFaceVertexIndex2;
                PolyFaceVertexIndex3 = src.PolyFaceVertexIndex3;
                PolyFaceVertexIndex4 = src.PolyFaceVertexIndex4;
            }
        }
    }
}
