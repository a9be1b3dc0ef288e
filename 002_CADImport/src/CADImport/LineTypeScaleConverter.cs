using System.Collections;

namespace CADImport
{
    /// <summary>
    /// Масштаб типа линии: обычные значения списком, любое число - вводом
    /// </summary>
    public class LineTypeScaleConverter : NameListConverter
    {
        private static readonly string[] scales = { "0.25", "0.5", "1", "2", "4", "10" };

        protected override ICollection Names
        {
            get { return scales; }
        }

        protected override bool Exclusive
        {
            get { return false; }
        }
    }
}
