using System;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using DwgObjects;

namespace CADImport.DWG
{
	///<summary>
	///	Image loaded from *.dwg drawing files.
	///</summary>
	[XmlRoot("ICADImage")]
	public class DWGImage : CADImage
	{
		#region Public methods
		
		/// <summary>
		/// Creates a DWGImage instance
		/// </summary>
		public DWGImage()
		{
		}

		/// <summary>
		/// Releases the resources of the image
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
		}

		/// <summary>
		/// Create a DWG converter
		/// </summary>
		protected override CADConverter CreateConverter()
		{
			return new DWGConverter();
		}
		#endregion


		/// <summary>
		/// Load a CAD image from a stream
		/// </summary>
		/// <param name="str">stream</param>
		public override void LoadFromStream(Stream str)
		{
			// The reader is released in the finally block whether reading succeeds or throws.
			// Exceptions reach the caller unchanged.
			DwgReader r = null;
			try
			{
				r = new DwgReader(base.converter);
				if (CADImage.UseTablesInfoCache())
				{
					m_not_replace_xref_indexes = true;
				}
				// The readDone flag and the SHX parameters are set on the converter before the
				// stream is parsed.
				base.converter.readDone = true;
				r.mapObjects.Clear();
				base.converter.ApplySHXParams();

				r.ReadStream(str);
				r.Converter.FinalizeEntities();
				// Extents and raster layers are built only after the entities are finalized and
				// the converter is applied.
				ApplyConverter(base.Converter);
				GetExtents();
				CreateRasterLayers();
				return;
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				CADConst.DisposeObject(r);
				r = null;
			}
		}

	}		// end DWGImage
}
