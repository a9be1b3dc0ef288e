using OpenGL;
using System;
using System.Windows.Forms;

namespace CADImport
{
	public abstract class CADMath
	{
		public const double accuracy = 1E-06;

		public const double one_64 = 0.015625;

		public static double Sqr(double X)
		{
			return X * X;
		}

		public static double Radian(double Angle)
		{
			return Angle * 3.1415926535897931 / 180.0;
		}

		public static void SwapDouble(ref double A, ref double B)
		{
			double num = A;
			A = B;
			B = num;
		}

		public static DPoint GetPointOnCircle(DPoint center, double radius, double angle)
		{
			double num = Radian(angle);
			double num2 = Math.Sin(num);
			double num3 = Math.Cos(num);
			DPoint result = new DPoint(center.X + radius * num3, center.Y + radius * num2,center.Z);
			return result;
		}

		internal static void TransformPoint(DPoint point, CADMatrix matrix, ref double x, ref double y)
		{
			x = point.X * matrix.Data[0] + point.Y * matrix.Data[4] + point.Z * matrix.Data[8] + matrix.Data[12];
			y = point.X * matrix.Data[1] + point.Y * matrix.Data[5] + point.Z * matrix.Data[9] + matrix.Data[13];
		}


		internal static void TransformPoint2D(CAD2DPoint point, CADMatrix matrix, ref double x, ref double y)
		{
			x = point.X * matrix.Data[0] + point.Y * matrix.Data[4] + matrix.Data[12];
			y = point.X * matrix.Data[1] + point.Y * matrix.Data[5] + matrix.Data[13];
		}

		internal static void TransformPoint3D(DPoint point, CADMatrix matrix, ref double x, ref double y, ref double z)
		{
			x = point.X * matrix[0, 0] + point.Y * matrix[1, 0] + point.Z * matrix[2, 0] + matrix[3, 0];
			y = point.X * matrix[0, 1] + point.Y * matrix[1, 1] + point.Z * matrix[2, 1] + matrix[3, 1];
			z = point.X * matrix[0, 2] + point.Y * matrix[1, 2] + point.Z * matrix[2, 2] + matrix[3, 2];
		}

		public static int CrossPoints2D(DPoint A, DPoint B, DPoint C, DPoint D, ref DPoint P, double Accuracy = 0.0)
		{
			double num = 0.0;
			num = Accuracy;
			if (num == 0.0)
			{
				num = accuracy;
			}
			P = DPoint.Empty;
			try
			{
				int result = 0;
				double num3 = B.X - A.X;
				double num4 = B.Y - A.Y;
				double num5 = D.X - C.X;
				double num6 = D.Y - C.Y;
				double num7 = num3 * num6 - num4 * num5;
				if (num7 != 0.0)
				{
					result = 1;
					double num8 = A.X - C.X;
					double num9 = A.Y - C.Y;
					double num10 = (num9 * num5 - num8 * num6) / num7;
					if (num10 >= 0.0 - num && num10 <= 1.0 + num)
					{
						double num11 = (num9 * num3 - num8 * num4) / num7;
						if (num11 >= 0.0 - num && num11 <= 1.0 + num)
						{
							result = 2;
						}
					}
					P.X = A.X + num10 * num3;
					P.Y = A.Y + num10 * num4;
				}
				return result;
			}
			catch
			{
				return -1;
			}
		}
	}

	public class CADExtrusion
	{
        public static DPoint Ort(DPoint P)
        {
            double num = 1.0 / Math.Sqrt(P.X * P.X + P.Y * P.Y + P.Z * P.Z);
            DPoint result = new DPoint(P.X * num, P.Y * num, P.Z * num);
            return result;
        }

        public static void DoPreExtrusion(ref DPoint P, DPoint N)
        {
            DPoint newPoint = new DPoint(0.0, 0.0, 0.0);
            DPoint UX = default(DPoint);
            DPoint UY = default(DPoint);
            DPoint UZ = default(DPoint);
            DoNewAutoCADAxes(N, ref UX, ref UY, ref UZ);
            newPoint.X = (P.X * UX.X + P.Y * UX.Y + P.Z * UX.Z);
            newPoint.Y = (P.X * UY.X + P.Y * UY.Y + P.Z * UY.Z);
            newPoint.Z = (P.X * UZ.X + P.Y * UZ.Y + P.Z * UZ.Z);
            P = newPoint;
        }

        public static void DoNewAutoCADAxes(DPoint V, ref DPoint UX, ref DPoint UY, ref DPoint UZ)
        {
            if (Math.Abs(V.X) < CADMath.one_64 && Math.Abs(V.Y) < CADMath.one_64)
            {
                UX = Ort(Vector(new DPoint(0.0, 1.0, 0.0), V));
            }
            else
            {
                UX = Ort(Vector(new DPoint(0.0, 0.0, 1.0), V));
            }
            UY = Ort(Vector(V, UX));
            UZ = Ort(V);
        }

        public static void DoExtrusion(ref DPoint P, DPoint N)
        {
            if (N == DPoint.Empty)
            {
                N = new DPoint(0.0, 0.0, 1.0);
            }
            DPoint newPoint = new DPoint(0.0, 0.0, 0.0);
            DPoint UX = new DPoint(1.0, 0.0, 0.0);
            DoPreExtrusion(ref UX, N);
            DPoint UY = new DPoint(0.0, 1.0, 0.0);
            DoPreExtrusion(ref UY, N);
            DPoint UZ = new DPoint(0.0, 0.0, 1.0);
            DoPreExtrusion(ref UZ, N);
            UX = Ort(UX);
            UY = Ort(UY);
            UZ = Ort(UZ);
            newPoint.X = (P.X * UX.X + P.Y * UX.Y + P.Z * UX.Z);
            newPoint.Y = (P.X * UY.X + P.Y * UY.Y + P.Z * UY.Z);
            newPoint.Z = (P.X * UZ.X + P.Y * UZ.Y + P.Z * UZ.Z);
            P = newPoint;
        }

        public static DPoint Vector(DPoint P1, DPoint P2)
        {
            return new DPoint(P1.Y * P2.Z - P1.Z * P2.Y, P1.Z * P2.X - P1.X * P2.Z, P1.X * P2.Y - P1.Y * P2.X);
        }

        private static DPoint Negate(DPoint point)
        {
            return new DPoint(-point.X, -point.Y, -point.Z);
        }
  
        private static void SetMatrixColumn(int index, DPoint vector, ref CADMatrix matrix)
        {
            matrix.Data[index] = vector.X;
            matrix.Data[4 + index] = vector.Y;
            matrix.Data[8 + index] = vector.Z;
            matrix.Data[12 + index] = 0.0;
        }


        public static CADMatrix MatFromExtr(DPoint P, float Angle)
        {
            if (P == DPoint.Empty)
            {
                P = new DPoint(0.0, 0.0, 1.0);
            }
            CADMatrix matrix = new CADMatrix();
            DPoint ort = Ort(P);
            DPoint UX = new DPoint(1.0, 0.0, 0.0);
            DPoint UY = new DPoint(0.0, 1.0, 0.0);
            DPoint UZ = new DPoint(0.0, 0.0, 1.0);
            DoPreExtrusion(ref UX, ort);
            DoPreExtrusion(ref UY, ort);
            DoPreExtrusion(ref UZ, ort);
            SetMatrixColumn(0, UX, ref matrix);
            SetMatrixColumn(1, UY, ref matrix);
            SetMatrixColumn(2, UZ, ref matrix);
            if (Angle == 0f)
            {
                return matrix;
            }
            CADMatrix rotation = new CADMatrix(Axes.Z, Angle);
            return (rotation * matrix);
        }

        public static DPoint TurnAroundOfVector(DPoint APoint, DPoint AVect, double AAngle)
        {
            DPoint result = APoint;
            if (Math.Abs(AAngle) < 1e-006)
            {
                return result;
            }
            double x = AVect.X;
            double y = AVect.Y;
            double z = AVect.Z;
            double num5 = APoint.X;
            double num6 = APoint.Y;
            double num7 = APoint.Z;
            float num8 = (float)Math.Cos(AAngle);
            float num9 = (float)Math.Sin(AAngle);
            double num10 = ((x * x) + (z * z)) + (y * y);
            if (num10 == 0.0)
            {
                return result;
            }
            if (num10 != 1.0)
            {
                num10 = (float)Math.Sqrt(num10);
                x /= num10;
                y /= num10;
                z /= num10;
            }
            result.X = ((num5 * (((x * x) * (1.0 - num8)) + num8)) + (num6 * (((x * y) * (1.0 - num8)) - (z * num9)))) + (num7 * (((x * z) * (1.0 - num8)) + (y * num9)));
            result.Y = ((num5 * (((x * y) * (1.0 - num8)) + (z * num9))) + (num6 * (((y * y) * (1.0 - num8)) + num8))) + (num7 * (((y * z) * (1.0 - num8)) - (x * num9)));
            result.Z = ((num5 * (((x * z) * (1.0 - num8)) - (y * num9))) + (num6 * (((y * z) * (1.0 - num8)) + (x * num9)))) + (num7 * (((z * z) * (1.0 - num8)) + num8));
            return result;
        }

        public static CADMatrix GetViewTwistMatrix(DPoint ADirect, float AAngle)
        {
            CADMatrix result = new CADMatrix();
            result.IdentityMat();
            DPoint ort = default(DPoint);
            DPoint ort2 = default(DPoint);
            DPoint ort3 = default(DPoint);
            DoNewAutoCADAxes(ADirect, ref ort, ref ort2, ref ort3);
            ort = TurnAroundOfVector(ort, ort3, -CADMath.Radian(AAngle));
            ort2 = TurnAroundOfVector(ort2, ort3, -CADMath.Radian(AAngle));
            result[0, 0] = ort.X;
            result[1, 0] = ort.Y;
            result[2, 0] = ort.Z;
            result[0, 1] = ort2.X;
            result[1, 1] = ort2.Y;
            result[2, 1] = ort2.Z;
            result[0, 2] = ort3.X;
            result[1, 2] = ort3.Y;
            result[2, 2] = ort3.Z;
            return result;
        }

        public static DPoint Reverse(DPoint P)
        {
            return new DPoint(-P.X, -P.Y, -P.Z);
        }
	}

	/// <summary>
	/// Константы и общие функции библиотеки
	/// </summary>
	public static partial class CADConst
	{
	}
}
