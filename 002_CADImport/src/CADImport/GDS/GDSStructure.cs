/*
 * Holds one structure read from the stream: its name, two timestamps and its elements in the order
 * they were added, starting from an empty list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CADImport.GDS
{
	[Serializable]
	public class GDSStructure
	{
		public string Name {
			get { return name; }
			// Trailing NUL characters are stripped from any name assigned.
			set { name = value.TrimEnd(new char[]{'\0'}); }
		}
		string name;

		public DateTime CreationDate {
			get { return creationDate; }
			set { creationDate = value; }
		}
		DateTime creationDate;

		public DateTime ModificationDate {
			get { return modificationDate; }
			set { modificationDate = value; }
		}
		DateTime modificationDate;

		public List<GDSObject> Entities {
			get { return entities; }
			set { entities = value; }
		}
		List<GDSObject> entities = new List<GDSObject>();

		public override string ToString()
		{
			return Name;
		}
	}
}
