using System;

using DN = CADImport.FaceModule;

namespace CADImport
{
	///<summary>Grx Surface (SURFACE)</summary>
	[Serializable]
	public class CADSurface : CADACISEntity
	{
		///<summary>ENTITY TYPE: Surface</summary>
		public override EntityType EntType { get { return EntityType.Surface; } }
	}
}
