using System.Windows.Forms;

namespace CADImport.Professional
{
    /// <summary>
    /// Инструмент над двумя объектами: первый - выбранный при запуске (например, режущая кромка), второй -
    /// выбираемый щелчком на элементе управления
    /// </summary>
    public abstract class TwoEntitiesTool : Tool
    {
        /// <summary>Первый объект (выбран при запуске инструмента)</summary>
        protected CADEntity diu;

        protected TwoEntitiesTool(CADImage image, Control control)
            : base(image, control)
        {
        }

        /// <summary>
        /// Первым объектом становится единственный выбранный объект; дальше инструмент ждет щелчка
        /// </summary>
        public override bool ActivateTool()
        {
            if (cadImage == null || cadImage.SelectedEntities.Count != 1)
                return false;
            diu = cadImage.SelectedEntities[0];
            SetHandlerSubscribe(true);
            return true;
        }
    }
}
