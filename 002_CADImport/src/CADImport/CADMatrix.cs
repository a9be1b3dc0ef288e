/*
 * A 4x4 matrix for row-vector transforms, kept as a flat array of 16 doubles in row-major order at
 * index row*4+col. A default struct has no array yet: Data creates an identity array on first
 * access, so an unset matrix acts as identity in transforms, while IsZero still reports it as
 * zero. Copies of the struct share one array, so in-place edits such as F, aao and MatOffset show
 * in every copy; Clone and MatXMat make new arrays. The constructors build a scale-and-offset
 * matrix and a rotation about one axis.
 */
using System;

namespace CADImport
{
    /// <summary>
    /// Матрица 4x4 преобразования точек-строк: p' = p * M, смещение в строке 3 (Data[12..14]).
    /// Массив создается при первом обращении как единичная матрица; копии структуры разделяют массив.
    /// </summary>
    [Serializable]
    public struct CADMatrix : ICloneable
    {
        private double[] data;

        public CADMatrix(DPoint scale, DPoint offset)
        {
            // The scale goes on the diagonal, the offset goes in row 3, data[15] is 1 and all
            // other elements are zero.
            data = new double[16];
            data[0] = scale.X;
            data[5] = scale.Y;
            data[10] = scale.Z;
            data[12] = offset.X;
            data[13] = offset.Y;
            data[14] = offset.Z;
            data[15] = 1.0;
        }

        /// <summary>
        /// Матрица поворота вокруг оси на угол в градусах
        /// </summary>
        public CADMatrix(Axes axis, float angle)
        {
            data = IdentityData();
            double a = CADMath.Radian(angle);
            double s = Math.Sin(a), c = Math.Cos(a);
            // i and j select the two axes of the rotation plane: Y and Z for X, X and Z for Y, X
            // and Y for Z. Example: 90 degrees about Z maps the point (1,0,0) to about (0,1,0);
            // cos(90°) is not exactly zero, which F can clean up.
            int i = axis == Axes.X ? 1 : 0;
            int j = axis == Axes.Z ? 1 : 2;
            data[i * 4 + i] = c;
            data[i * 4 + j] = s;
            data[j * 4 + i] = -s;
            data[j * 4 + j] = c;
        }

        private static double[] IdentityData()
        {
            double[] d = new double[16];
            d[0] = d[5] = d[10] = d[15] = 1.0;
            return d;
        }

        public double[] Data
        {
            get
            {
                // On a copy whose array is still null, the array is created only in that copy and
                // is not shared with the original.
                if (data == null)
                    data = IdentityData();
                return data;
            }
        }

        public double this[int row, int col]
        {
            get { return Data[row * 4 + col]; }
            set { Data[row * 4 + col] = value; }
        }

        /// <summary>
        /// Строка матрицы (три элемента, начиная с индекса index) как точка
        /// </summary>
        public DPoint this[int index]
        {
            // index is a flat start index, not a row number; 12 reads the offset row, and index
            // must not be more than 13.
            get { double[] d = Data; return new DPoint(d[index], d[index + 1], d[index + 2]); }
            set { double[] d = Data; d[index] = value.X; d[index + 1] = value.Y; d[index + 2] = value.Z; }
        }

        public static CADMatrix Identity
        {
            get { CADMatrix m = new CADMatrix(); m.data = IdentityData(); return m; }
        }

        public void IdentityMat()
        {
            data = IdentityData();
        }

        public bool IsZero()
        {
            if (data == null)
                return true;
            // The matrix counts as zero only if all 16 elements are exactly 0.
            for (int i = 0; i < 16; i++)
                if (data[i] != 0.0)
                    return false;
            return true;
        }

        /// <summary>
        /// Обнуляет пренебрежимо малые элементы (погрешности вычислений)
        /// </summary>
        public void F()
        {
            double[] d = Data;
            for (int i = 0; i < 16; i++)
                if (Math.Abs(d[i]) < 1E-12)
                    d[i] = 0.0;
        }

        /// <summary>
        /// Округляет элементы до заданного числа знаков
        /// </summary>
        public void aao(int digits)
        {
            double[] d = Data;
            for (int i = 0; i < 16; i++)
                d[i] = Math.Round(d[i], digits);
        }

        public object Clone()
        {
            CADMatrix m = new CADMatrix();
            // The new array is independent, so edits to the clone do not reach this matrix.
            m.data = (double[])Data.Clone();
            return m;
        }

        public DPoint AffinePtXMat(DPoint p)
        {
            double[] d = Data;
            // The point is taken as a row vector with w = 1; the fourth column is not used, so no
            // perspective divide happens.
            return new DPoint(p.X * d[0] + p.Y * d[4] + p.Z * d[8] + d[12],
                p.X * d[1] + p.Y * d[5] + p.Z * d[9] + d[13],
                p.X * d[2] + p.Y * d[6] + p.Z * d[10] + d[14]);
        }

        public DPoint PtXMat(DPoint p)
        {
            return AffinePtXMat(p);
        }

        /// <summary>
        /// Матрица с последующим масштабированием по осям
        /// </summary>
        public CADMatrix Scale(DPoint s)
        {
            // Because of the row-vector order, points are transformed by this matrix first and
            // then scaled.
            return MatXMat(this, MatByScales(s.X, s.Y, s.Z));
        }

        public static CADMatrix StdMat(DPoint scale, DPoint offset)
        {
            return new CADMatrix(scale, offset);
        }

        public static CADMatrix MatByScales(double sx, double sy, double sz)
        {
            return new CADMatrix(new DPoint(sx, sy, sz), DPoint.Empty);
        }

        /// <summary>
        /// Задает смещение (строку 3) матрицы; массив общий, поэтому изменение видно вызывающему
        /// </summary>
        public static void MatOffset(CADMatrix m, DPoint offset)
        {
            m[12] = offset;
        }

        public static CADMatrix MatXMat(CADMatrix a, CADMatrix b)
        {
            double[] x = a.Data, y = b.Data;
            CADMatrix r = new CADMatrix();
            r.data = new double[16];
            // r[i][j] is the sum over k of a[i][k]*b[k][j]; applied to a row vector, a acts first
            // and then b.
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r.data[i * 4 + j] = x[i * 4] * y[j] + x[i * 4 + 1] * y[4 + j] + x[i * 4 + 2] * y[8 + j] + x[i * 4 + 3] * y[12 + j];
            return r;
        }

        public static CADMatrix operator *(CADMatrix a, CADMatrix b)
        {
            return MatXMat(a, b);
        }
    }
}
