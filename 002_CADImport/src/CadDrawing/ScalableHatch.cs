/*
 * Hatch whose ApplyScale resets each pattern offset to its sign times ten times the scale, then
 * rebuilds the hatch lines.
 */
using System;
using CADImport;

namespace CadDrawing
{
    /// <summary>
    /// Штриховка.
    /// </summary>
    internal class ScalableHatch : CADHatch
    {
        /// <summary>
        /// Масштабирование смещений шаблона штриховки.
        /// </summary>
        internal override void ApplyScale(double i)
        {
            // Scales below 1E-09, including zero and negatives, change nothing.
            if (i < 1E-09)
            {
                return;
            }
            minSegmentLength = i;
            i = i * 10;
            foreach (HatchPatternData offfSet in patternDataItems)
            {
                // Only the old sign survives: at scale 0.5, offset (-3, 0) becomes (-5, 0).
                offfSet.offset.X = (int)Math.Sign(offfSet.offset.X) * i;
                offfSet.offset.Y = (int)Math.Sign(offfSet.offset.Y) * i;
            }
            // пересчитать линии штриховки.
            base.ParseLines();
        }
    }

}
