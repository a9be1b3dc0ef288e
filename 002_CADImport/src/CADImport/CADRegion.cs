using System;
using System.Drawing;

using DN = CADImport.FaceModule;

namespace CADImport
{
	///<summary>GRX Region (REGION &amp; PLANESURFACE)</summary>
	[Serializable]
	public class CADRegion : CADACISEntity
	{
		///<summary>ENTITY TYPE: Region</summary>
		public override EntityType EntType { get { return EntityType.Region; } }
	}
}
