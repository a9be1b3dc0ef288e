/*
 * Node in a backward-linked chain of palette states, each holding bitmap settings, a palette and a
 * link to the previous node. Dispose passes the palette and the previous node to
 * CADConst.DisposeObject and then clears both links.
 */
namespace CADImport.HpglInternal
{
	using CADImport;
	using CADImport.HPGL2;
	using System;

	internal class PaletteNode : IDisposable
	{
		public PaletteNode previous;
		private HpBmpData data;
		private Palette palette;

		/// <summary>
		/// HpBmpData is a struct, so the getter returns a copy; changing a field of that copy
		/// leaves the node unchanged until the copy is assigned back.
		/// </summary>
		public HpBmpData Data
		{
			get
			{
				return this.data;
			}
			set
			{
				this.data = value;
			}
		}

		public Palette Pal
		{
			get
			{
				return this.palette;
			}
			set
			{
				this.palette = value;
			}
		}

		public void Dispose()
		{
			CADConst.DisposeObject(this.Pal);
			CADConst.DisposeObject(this.previous);
			this.Pal = null;
			this.previous = null;
		}
	}
}
