/*
 * Reads line, ray and xline entity bodies into their CAD entities; xlines share the ray layout
 * unchanged.
 */
using System;
using CADImport;

namespace DwgObjects
{
	[Serializable]
	internal class LineObject : EntityObject
	{		
		internal override void ReadEntityFields(DwgReader r_r)
		{
			CADLine line = (CADLine)Entity;
			if (Version < DWGVersion.R2000)
			{
				line.PointP1 = r_r.Read3D(ref r_r.pointer);
				line.PointP2 = r_r.Read3D(ref r_r.pointer);
			}
			else
			{
				// A 0 bit means Z values are stored. Each P2 coordinate is read with the matching
				// P1 coordinate as its default; without Z both ends get Z = 0.
				byte zFlag = r_r.ReadBit(ref r_r.pointer);
				line.PointP1.X = r_r.ReadRD(ref r_r.pointer);
				line.PointP2.X = r_r.ReadDD(ref r_r.pointer, line.PointP1.X);
				line.PointP1.Y = r_r.ReadRD(ref r_r.pointer);
				line.PointP2.Y = r_r.ReadDD(ref r_r.pointer, line.PointP1.Y);
				line.PointP1.Z = 0d;
				line.PointP2.Z = 0d;
				if (zFlag == 0) 
				{
					line.PointP1.Z = r_r.ReadRD(ref r_r.pointer);
					line.PointP2.Z = r_r.ReadDD(ref r_r.pointer, line.PointP1.Z);
				}
			}
			line.ZThick = (float)r_r.ReadBT(ref r_r.pointer, Version);
			line.ExtrusionDir = r_r.ReadBE(ref r_r.pointer, Version);
		}
	}

	[Serializable]
	internal class RayObject : EntityObject
	{

		internal override void ReadEntityFields(DwgReader r_r)
		{
			CADRay ray = Entity as CADRay;
			// When the entity is not a CADRay nothing is read and the pointer is not advanced.
			if (ray != null)
			{
				ray.StartPoint = r_r.Read3D(ref r_r.pointer);
				ray.Direction = r_r.Read3D(ref r_r.pointer);
			}
		}		
	}

	[Serializable]
	internal class XLineObject : RayObject
	{

	
	}
}
