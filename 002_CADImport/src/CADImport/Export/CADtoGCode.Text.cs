/*
 * Turns visible texts into polylines. The converter's iteration parameters are swapped for an
 * identity matrix, and each text, including those nested in MTEXT, is iterated so that the matrix
 * accumulated for it places the glyph outlines. The saved parameters are restored even when an
 * exception is thrown.
 */
using System.Collections.Generic;

namespace CADImport.Export
{
    public partial class CADtoGCode
    {
        /// <summary>
        /// Texts (TEXT, and the texts of MTEXT) as polylines along their glyphs (SHX strokes, TrueType contours closed)
        /// in the coordinates of the list's owner
        /// </summary>
        private List<CADPenLine> getinsTransformedEnts(CADEntityCollection texts)
        {
            var res = new List<CADPenLine>();
            var conv = FImage.Converter;
            var saved = conv.Params;
            // Starting from Identity is what leaves the points in the coordinates of the list's
            // owner.
            conv.Params = new CADIterate { matrix = CADMatrix.Identity, convertor = conv };
            try
            {
                foreach (var entity in texts)
                    entity.IterateEntity(conv, e =>
                    {
                        var text = e as CADText;
                        // Parts that are not texts, and hidden texts, produce nothing.
                        if (text == null || !text.Visibility)
                            return;
                        var matrix = conv.Params.matrix;
                        foreach (var outline in conv.GetPointsFromCADText(text, text.IsSHXFont))
                        {
                            // An outline with fewer than two points cannot form a segment.
                            if (outline.Count < 2)
                                continue;
                            var pl = new CADPolyLine();
                            foreach (var p in outline)
                            {
                                var v = new CADVertex();
                                v.Point = matrix.PtXMat(p);
                                pl.Vertexes.Add(v);
                            }
                            // SHX strokes stay open, while TrueType contours are closed.
                            pl.Closed = !text.IsSHXFont;
                            pl.Layer = text.Layer;
                            pl.Loaded(conv);
                            res.Add(pl);
                        }
                    }, null);
            }
            finally
            {
                // The converter's previous parameters are put back here, so later drawing is not
                // left with the identity matrix.
                conv.Params = saved;
            }
            return res;
        }
    }
}
