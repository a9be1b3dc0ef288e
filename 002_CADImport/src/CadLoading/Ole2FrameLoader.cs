using CADImport;

namespace CadLoading
{
	/// <summary>
	/// OLE2FRAME: 10 upper left and 11 lower right corners, 310 the object's data in hexadecimal
	/// </summary>
	internal class Ole2FrameLoader : EntityLoaderBase
	{
		internal override void ReadCode(GroupCode ckj)
		{
			if (ckj.Code == 310)
				((CADOLE2Frame)dlp).AppendHexData(ckj.Value);
			else
				base.ReadCode(ckj);
		}

		internal override void Apply(GroupCode ckj)
		{
			base.Apply(ckj);
			CADOLE2Frame cADOLE2Frame = (CADOLE2Frame)dlp;
			cADOLE2Frame.Point = new DPoint(dlr[0]);
			cADOLE2Frame.Point1 = new DPoint(dlr[1]);
		}
	}
}
