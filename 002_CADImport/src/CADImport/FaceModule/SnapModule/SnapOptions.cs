namespace CADImport.FaceModule.SnapModule
{
    /// <summary>
    /// Включенные виды привязки (по умолчанию - все)
    /// </summary>
    public class SnapOptions
    {
        private SnapMode options = SnapMode.Point | SnapMode.Middle | SnapMode.Center | SnapMode.Quadrant | SnapMode.Intersection
            | SnapMode.Intersection_apparent | SnapMode.Insertion | SnapMode.Object;

        public bool OptionActive(SnapMode mode)
        {
            return mode != SnapMode.None && (options & mode) == mode;
        }

        /// <summary>
        /// Вид привязки, который сообщается для найденной точки вида mode (None, если он выключен)
        /// </summary>
        public SnapMode ResolveOption(SnapMode mode)
        {
            return OptionActive(mode) ? mode : SnapMode.None;
        }

        /// <summary>
        /// Включает вид привязки; (SnapMode)(-1) - "без привязки" - ничего не включает
        /// </summary>
        public void EnableOption(SnapMode mode)
        {
            if ((int)mode > 0)
                options |= mode;
        }

        public void DisableOption(SnapMode mode)
        {
            options &= ~mode;
        }
    }
}
