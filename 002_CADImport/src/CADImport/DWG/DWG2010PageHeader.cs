namespace CADImport.DWG
{
    using System;

    internal struct DWG2010PageHeader
    {
		internal uint PageType;			// Page type value
		internal uint SectionId;
		internal uint DataSize;			// Decompressed Data Size in bytes
		internal uint PageSize;			// Total Page Size
		internal ulong StartOffset;		// Page starting offset in file
		internal uint CRC1;
		internal uint CRC2;

		/// <summary>
		/// Reads seven fields from the start of arr, 32 bytes in all (4×4 + 8 + 2×4). BitConverter
		/// throws if arr is shorter.
		/// </summary>
		public void Parse(byte[] arr)
        {
            int i = 0;
			PageType = BitConverter.ToUInt32(arr, i);
            i += 4;
			SectionId = BitConverter.ToUInt32(arr, i);
			i += 4;
			DataSize = BitConverter.ToUInt32(arr, i);
			i += 4;
			PageSize = BitConverter.ToUInt32(arr, i);
			i += 4;
			StartOffset = BitConverter.ToUInt64(arr, i);
			i += 8;
			CRC1 = BitConverter.ToUInt32(arr, i);
			i += 4;
			CRC2 = BitConverter.ToUInt32(arr, i);
		}
    }
}
