using CADImport;

namespace b
{
    /// <summary>
    /// Вывод элементов одного вида через рисовальщик с точками типа TPoint
    /// </summary>
    public class PainterBase<TElement, TPoint> where TElement : ElementBase
    {
        protected readonly CADPainter<TPoint> Painter;

        public PainterBase(CADPainter<TPoint> painter)
        {
            Painter = painter;
        }
    }
}
