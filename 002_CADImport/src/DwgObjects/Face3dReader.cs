/*
 * Reads the four corners of a 3D face. Below version 1, Opts bits 1, 2, 4 and 8 say per corner
 * whether z is stored; otherwise every corner stores z unless Flag bit 4 is set, when the header
 * elevation serves as every z.
 */
using CADImport;
using System;
namespace DwgObjects
{
    class Face3dReader : EntityReader
    {
		public override void ReadData()
		{
			CAD3dFace cAD3dFace = (CAD3dFace)Entity;
			if ((int)Reader.Version < 1)
			{
				cAD3dFace.Point = ReadPoint((Opts & 1) != 0);
				cAD3dFace.Point1 = ReadPoint((Opts & 2) != 0);
				cAD3dFace.Point2 = ReadPoint((Opts & 4) != 0);
				cAD3dFace.Point3 = ReadPoint((Opts & 8) != 0);
				return;
			}
			bool ext = (Flag & 4) == 0;
			cAD3dFace.Point = ReadPoint(ext);
			cAD3dFace.Point1 = ReadPoint(ext);
			cAD3dFace.Point2 = ReadPoint(ext);
			cAD3dFace.Point3 = ReadPoint(ext);
		}
	}
}
