using System;

using DN = CADImport.FaceModule;

namespace CADImport
{
	///<summary>Grx Surface (SURFACE)</summary>
	[Serializable]
	public class CADSurface : CADACISEntity
	{
		///<summary>ENTITY TYPE: Surface</summary>
		public override CADEntity.EntityType EntType { get { return CADEntity.EntityType.Surface; } }
	}
}
