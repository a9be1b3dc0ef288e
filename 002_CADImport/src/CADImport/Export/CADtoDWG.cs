using System.IO;

using Cgm;

namespace CADImport.Export
{
	/// <summary>
	/// Summary description for CADtoDWG.
	/// </summary>
	public class CADtoDWG : CADExportFrame
	{
		/// <summary>
		/// Saves CAD-image as dwg file
		/// </summary>
		/// <param name="image"></param>
		/// <param name="fileName"></param>
		/// <param name="exportParams"></param>
		/// <returns></returns>
		internal static bool SaveDwgFile(CADImage image,
			string fileName, CADExportFrameParams exportParams)
		{
			// Both save paths hand off to fdn with the DWG frame type; the result of fdn is
			// returned unchanged.
			return CADExportFrame.fdn(image, fileName, CADExportFrame.CADExportFrameType.ftDWG,
				exportParams);
		}

		/// <summary>
		/// Saves CAD-image as dwg to stream
		/// </summary>
		internal static void WriteDwgStream(CADImage image, Stream stream, CADExportFrameParams exportParams)
		{
			CADExportFrame.fdn(image, stream, CADExportFrame.CADExportFrameType.ftDWG, exportParams);
		}

		/// <summary>
		/// SaveAsDWG
		/// </summary>
		/// <param name="image"></param>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static bool SaveAsDWG(CADImage image, string fileName)
		{
			// Passes null export parameters, so what happens without parameters is decided by fdn.
			return SaveDwgFile(image, fileName, null);
		}

		/// <summary>
		/// SaveToStream
		/// </summary>
		/// <param name="image"></param>
		/// <param name="s"></param>
		public static void SaveToStream(CADImage image, Stream s)
		{
			WriteDwgStream(image, s, null);
		}
	}
}
