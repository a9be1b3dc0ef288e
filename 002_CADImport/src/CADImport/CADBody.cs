using System;

using DN = CADImport.FaceModule;

namespace CADImport
{
	///<summary>GRX Body (BODY)</summary>
	[Serializable]
	public class CADBody : CADACISEntity
	{
		///<summary>ENTITY TYPE: Body</summary>
		public override EntityType EntType { get { return EntityType.Body; } }
	}
}
