/*
 * Reads a line's two end points and an optional extrusion vector under Opts bit 1.
 */
using System;
using CADImport;
using CADImport.DWG;
namespace DwgObjects
{
    class LineReader : EntityReader
    {
		public override void ReadData()
		{
			CADLine cADLine = (CADLine)Entity;
			// Below version 1 Flag bit 4 is forced, so both points are read as x and y only and
			// take z from the header elevation.
			if ((int)Reader.Version < 1)
			{
				Flag = (byte)(Flag | 4);
			}
			cADLine.Point = ReadPoint((Flag & 4) == 0);
			cADLine.Point1 = ReadPoint((Flag & 4) == 0);
			if ((Opts & 1) != 0)
			{
				cADLine.Extrusion = ReadPoint(true);
			}
		}
    }
}
