using System;

namespace CADImport
{
    /// <summary>
    /// Линия штриховки: отрезок P1-P2 и базовая точка шаблона BP
    /// </summary>
    [Serializable]
    public struct LineWithBaseP
    {
        /// <summary>
        /// P1 and P2 are the ends of the line. BP is the pattern base point, not an end.
        /// </summary>
        public DPoint P1;
        public DPoint P2;
        public DPoint BP;
    }
}
