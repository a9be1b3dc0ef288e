using System;

using DN = CADImport.FaceModule;

namespace CADImport
{
	///<summary>GRX Solid 3D (3DSOLID)</summary>
	[Serializable]
	public class CAD3DSolid : CADACISEntity
	{
		///<summary>ENTITY TYPE: Solid 3D</summary>
		public override EntityType EntType { get { return EntityType._3DSolid; } }
	}
}
