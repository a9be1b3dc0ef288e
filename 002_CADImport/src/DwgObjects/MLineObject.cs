/*
 * Decodes a multiline entity. ReadEntityFields fills the CADMLine geometry and its vertices, and
 * ReadData then reads the multiline-style handle. ResolveReferences turns that handle into a
 * CADMLineStyle once the objects exist.
 */
using CADImport;
using System;
using DwgHandleReader = DwgObjects.DwgReader;

namespace DwgObjects
{
    [Serializable]
    internal class MLineObject : EntityObject
    {
		internal override void ReadData(DwgHandleReader r)
		{
			base.ReadData(r);
			byte handleCode = 0;
			// The style handle follows the data consumed by base.ReadData, so it can only be read
			// after that call returns.
			MLStyleHandle = r.ReadHandle(ref r.pointer, ref handleCode, Handle, this);
		}

		internal override void ReadEntityFields(DwgHandleReader r)
		{
			var entity = this.Entity as CADMLine;
			if (entity != null)
			{
				entity.ScaleFactor = r.ReadBD(ref r.pointer);
				entity.Justify = r.ReadRC(ref r.pointer);
				entity.Point = r.Read3D(ref r.pointer);
				entity.Extrusion = r.Read3D(ref r.pointer);
				entity.Flags = (ushort)r.ReadBS(ref r.pointer);

				// The line count is read before the vertex count, and every vertex then repeats
				// one parameter block per line.
				int numLines = r.ReadRC(ref r.pointer);

				//set numVert
				for (int i = r.ReadBL(ref r.pointer); i > 0; i--)
				{
					MVertex mv = new MVertex();
					mv.Point = r.Read3D(ref r.pointer);
					mv.Direction = r.Read3D(ref r.pointer);
					mv.Miter = r.Read3D(ref r.pointer);

					//numseg
					for (int lineIndex = 0; lineIndex < numLines; lineIndex++)
					{
						int PersonalParamCount;
						//Number of line segment parameters
						PersonalParamCount = r.ReadBS(ref r.pointer);
						mv.Complete();
						// Each line of the vertex starts a new parameter list, and its segment
						// parameters are appended to that last list.
						mv.Params.Add(new CADCollection<double>());
						for (int paramIndex = 0; paramIndex < PersonalParamCount; paramIndex++)
						{
							//Nth line segment parameter
							mv.Params[mv.Params.Count - 1].Add(r.ReadBD(ref r.pointer));
						}
						//areafillparams
						int AreaFillParamsCount;
						//Number of area fill parameters
						AreaFillParamsCount = r.ReadBS(ref r.pointer);
						// Area fill parameters are read only to advance the bit pointer; their
						// values are discarded.
						for (int j = 0; j < AreaFillParamsCount; j++)
						{
							//nth area fill parameter
							r.ReadBD(ref r.pointer);
						}
					}
					mv.Complete();
					entity.AddEntity(mv);
				}

			}
		}

		internal override void ResolveReferences(DwgHandleReader r_n)
		{
			if (MLStyleHandle != 0UL)
			{
				CADMLine mLine = this.Entity as CADMLine;
				if (mLine != null)
				{
					mLine.styleHandle = MLStyleHandle;
					mLine.Style = r_n.ObjByHandle<CADMLineStyle>(MLStyleHandle);
				}
			}
			base.ResolveReferences(r_n);
		}

		private ulong MLStyleHandle;
	}
}
