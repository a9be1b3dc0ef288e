/*
 * Painter for GDS images that draws zero-height texts inside the viewport and disposes block
 * painters that are editing an insert.
 */
using System;
using CADImport;
using System.Drawing;
using CADImport.GDS;

namespace GdsElements
{
	[Serializable()]
	internal class GdsPainter : CADGraphicsGDI
	{
		public GdsPainter()
		{
			HBase = 0;
		}

		internal override bool ShouldDisposeInsert(CADInsert l, CADInsert m)
		{
			bool locked = l.Block.Painter.IsEqualsBlockEdit(l);
			if (locked)
				l.Block.Painter.Dispose();
			
			return locked;
		}

		protected override CADImport.CADPresenter.CADViewMode IsInViewVolume(CADEntity Ent)
		{
			CADText txt = Ent as CADText;
			if (txt != null)
				if ((txt.BaseHeight <= 0) && Image.Converter.Params.ViewPort.Contains(Image.GetPoint(txt.CenterPt)))
					return CADPresenter.CADViewMode.Draw;
			return base.IsInViewVolume(Ent);
		}
	}
}
