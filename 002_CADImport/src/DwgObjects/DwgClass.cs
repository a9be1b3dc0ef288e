/*
 * Holds one class entry of a drawing (number, DXF, application and C++ names, zombie flag, item
 * class ID) and maps it to an internal type code through GetCode.
 */
using System;
using CADImport;

namespace DwgObjects
{
	///<summary>
	/// Class entry of a drawing file
	///</summary>
	[Serializable]
	internal class DwgClass
	{
		#region Private variables
		private int _ClassNumber;
		private string _DXFName;
		private string _AppName;
		private string _CppName;
		private byte _Zombie;
		private int _ItemClassID;
		#endregion

		internal int proxyFlags;

		/// <summary>
		/// Type code of the class
		/// </summary>
		public int GetCode()
		{
		  // Looks DXFName up in DXFTypes and returns the code at the same index of DependentCodes,
		  // e.g. "HATCH" at index 6 gives 78 and "DBCOLOR" at index 22 gives 96.
		  int ind = Array.IndexOf(DXFTypes, DXFName);
		  if(ind >= 0) return DependentCodes[ind];
		  // Unmatched names with ItemClassID 498 get 83; any other unmatched name gets the last
		  // DependentCodes entry, 0.
		  if(ItemClassID == 498) return 83;
		  return DependentCodes[DependentCodes.Length - 1];
		}

		#region Public properties
		/// <summary>
		/// DXFTypes and DependentCodes are parallel by index; DependentCodes has one extra trailing
		/// 0 as the fallback, so a new name needs its code inserted before that 0.
		/// </summary>
		string[] DXFTypes = new string[]
		{
			"ACIDBLOCKREFERENCE", "IMAGE", "IMAGEDEF", "SORTENTSTABLE", "OLE2FRAME", 
			"LWPOLYLINE", "HATCH", "XRECORD", "LAYOUT", "ACAD_TABLE", "WIPEOUT",
			"WIPEOUTVARIABLES", "MPOLYGON", "ARC_DIMENSION", "LARGE_RADIAL_DIMENSION",
			"HELIX", "SPATIAL_FILTER", "SCALE", "ACDB_MTEXTOBJECTCONTEXTDATA_CLASS",
			"PLANESURFACE", "MESH", "ACDBDICTIONARYWDFLT", "DBCOLOR"
		};
		int[] DependentCodes = new int[]
		{
			7, 54, 55, 58, 74, 77, 78, 79, 82, 84, 85,
			86, 87, 88, 89, 90, 91, 92, 93, 94, 95, 43, 96, 0
		};
		public int ClassNumber
		{
			get {return _ClassNumber;} 
			set {_ClassNumber = value;}
		}
		public string DXFName
		{
			get {return _DXFName;} 
			set {_DXFName = value;}
		}
		public string AppName
		{
			get {return _AppName;} 
			set {_AppName = value;}
		}
		public string CppName
		{
			get {return _CppName;} 
			set {_CppName = value;}
		}
		public byte Zombie
		{
			get {return _Zombie;} 
			set {_Zombie = value;}
		}
		public int ItemClassID
		{
			get {return _ItemClassID;} 
			set {_ItemClassID = value;}
		}
		#endregion
	}
}
