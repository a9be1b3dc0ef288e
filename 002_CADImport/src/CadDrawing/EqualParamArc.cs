/*
 * Arc whose paramEq is true only when normalized start and end parameters are exactly equal.
 */
using System;
using CADImport;

namespace CadDrawing
{
    /// <summary>
    /// Дуга
    /// </summary>
    [Serializable]
    internal class EqualParamArc : CADArc
    {
        protected override bool paramEq { get => normStartParam == normEndParam; }

    }

}
