/*
 * Base for the per-kind readers that DwgFileReader creates in NewObject. ReadEntities sets Reader,
 * Flag, Opts and, when present, Z from the record header, then calls ReadData to fill Entity from
 * the stream and GetOwner to choose where the entity goes; subclasses override one or both. The
 * helpers read points and strings in the record's byte layout.
 */
using CADImport;
using CADImport.DWG;
using System;
using System.Text;
using FaceModule = CADImport.FaceModule;
namespace DwgObjects
{
	class EntityReader
	{
		private CADEntity entity;
		private DwgFileReader reader;
		private double z;
		private ushort opts;
		private byte flag;
		private bool delay;
		internal CADEntity Entity {
			get { return entity; }
			set { entity = value; }
		}
		internal DwgFileReader Reader {
			get { return reader; }
			set { reader = value; }
		}
		public double Z {
			get { return z; }
			set { z = value; }
		}
		public ushort Opts {
			get { return opts; }
			set { opts = value; }
		}
		public byte Flag {
			get { return flag; }
			set { flag = value; }
		}
		public bool Delay {
			get { return delay; }
			set { delay = value; }
		}
		/// <summary>
		/// Reads x and y; z is read too when ext is true, otherwise it is the elevation Z, which
		/// stays 0 when the header carried none.
		/// </summary>
		protected DPoint ReadPoint(bool ext) {
			double[] array = new double[3];
			array[0] = Reader.ReadDouble();
			array[1] = Reader.ReadDouble();
			if (ext) {
				array[2] = Reader.ReadDouble();
			}
			else {
				array[2] = Z;
			}
			return new DPoint(array[0], array[1], array[2]);
		}

		/// <summary>
		/// A 16-bit little-endian length, then that many single-byte characters; bytes 192 to 255
		/// become chars 1040 to 1103, and other bytes keep their value.
		/// </summary>
		protected string ReadLengthPrefixedString() {
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Length = (int)Reader.ReadUShort(Reader.fStream);
			for (int i = 0; i < stringBuilder.Length; i++) {
				byte b = (byte)Reader.fStream.ReadByte();
				if (b >= 192 && b <= 255) {
					stringBuilder[i] = (char)(b + 848);
				}
				else {
					stringBuilder[i] = (char)b;
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Records this entity as LastOwner so following vertex, attribute or seqend records can
		/// find it, and returns the open block during the block pass or the Entities section
		/// otherwise.
		/// </summary>
		public virtual CADEntity GetOwner() {
			Reader.LastOwner = Entity;
			CADEntity cADEntity = Reader.PendingBlock;
			if (cADEntity == null) {
				cADEntity = Reader.Converter.GetSection(FaceModule.ConvSection.Entities);
			}
			return cADEntity;
		}

		public virtual void ReadData() {
		}

		/// <summary>
		/// Extended data is skipped whole: a 16-bit length and that many bytes.
		/// </summary>
		public virtual void ReadXData() {
			int num = Reader.ReadUShort(Reader.fStream);
			Reader.fStream.Position += num;
		}
	}
}
