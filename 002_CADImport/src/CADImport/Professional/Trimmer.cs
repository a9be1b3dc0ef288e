using System;
using CADImport;
using System.Windows.Forms;
using CADImport.FaceModule;
using System.Drawing;
using App.Trimming;

namespace CADImport.Professional
{
    /// <summary>
    /// Настройки для инструментов.
    /// </summary>
    public static class ToolsSettings
    {
        public static byte Precision
        {
            get { return precision; }
            set
            {
                if (value < 0)
                    precision = 0;
                else if (value > 15)
                    precision = 15;
                else
                    precision = value;
            }
        }
        /// <summary>
        /// Get/Set для свойства SingleTrim.
        /// </summary>
        public static bool SingleTrim { get { return singleTrim; } set { singleTrim = value; } }

        /// <summary>
        /// Get/Set для свойства ShowJoinErrorMessage.
        /// </summary>
        public static bool ShowJoinErrorMessage { get { return showJoinErrorMessage; } set { showJoinErrorMessage = value; } }

        /// <summary>
        /// Если true, инструмент обрезки завершает работу после одной обрезки
        /// </summary>
        static bool singleTrim = false;

        /// <summary>
        /// точность для окружности, дуги, плоскости
        /// </summary>
        static byte precision = 1;


        /// <summary>
        /// Выдает ошибку при невозможности объединить два обьекта
        /// </summary>
        static bool showJoinErrorMessage = false;
    }

    /// <summary>
    /// Абстрактный класс, реализующий базовые методы и свойства для для всех инструментов
    /// </summary>
    public abstract class Tool
    {
        /// <summary>
        /// Объект, с которым предполагается работать
        /// </summary>
        protected CADImage cadImage;
        /// <summary>
        /// Флаг инициализации инструмента
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Объект, отображающий инструмент
        /// </summary>
        protected Control DrawingControl;

        /// <summary>
        /// Запускает инструмент
        /// </summary>
        public abstract bool ActivateTool();

        /// <summary>
        /// Состояние вызова методов завершения работы в родительском объекте
        /// </summary>
        public delegate void deactivated();
        /// <summary>
        /// Событие вызова methodов завершения работы в родительском context
        /// </summary>
        public event Tool.deactivated Deactivated;

        /// <summary>
        /// Конструктор по умолчанию, выделен в отдельный метод для того, чтобы каждый наследник Tool
        /// был вынужден реализовывать собственный конструктор
        /// </summary>
        /// <param name="image">Объект, с которым предполагается работать</param>
        public Tool(CADImage image, Control drawingControl)
        {
            Image = image;
            DrawingControl = drawingControl;
        }
        /// <summary>
        /// Объект, с которым предполагается работать
        /// </summary>
        public CADImage Image
        {
            get { return cadImage; }
            set
            {
                cadImage = value;
                if (cadImage == null)
                    initialized = false;
            }
        }
        /// <summary>
        /// Определяет, необходимо ли подписаться на событие или отписаться от него
        /// </summary>
        /// <param name="subscribe">Указывает, следует подписаться на событие или отписаться от него</param>
        protected virtual void SetHandlerSubscribe(bool subscribe)
        {
            if (DrawingControl == null)
                return;
            if (subscribe)
                DrawingControl.MouseDown += new MouseEventHandler(Control_MouseDown);
            else
                DrawingControl.MouseDown -= new MouseEventHandler(Control_MouseDown);
        }
        /// <summary>
        /// Обработчик вешаемый на событие MouseDown на заранее известном объекте
        /// </summary>
        protected virtual void Control_MouseDown(object sender, MouseEventArgs e) { }

        /// <summary>
        /// Завершение работы с инструментом и вызов соответсвующего события
        /// </summary>
        public virtual void DeactivateTool()
        {
            SetHandlerSubscribe(false);
            if (Deactivated != null)
                Deactivated();
        }
        /// <summary>
        /// Метод преобразования сплайна в полилинию.
        /// Используется только в расширенном режиме вычисления границ
        /// </summary>
        /// <param name="s">Сплайн, который преобразуется в полилинию</param>
        /// <returns>Полилиния</returns>
        public static CADPolyLine ConvertSplineToPoly(CADSpline s)
        {
            CADPolyLine result = new CADPolyLine();
            result.AssignEntity(s);
            for (int i = 0; i < s.PolyPoints.Count; i++)
            {
                CADVertex v = new CADVertex();
                v.Point = s.PolyPoints[i];
                result.Vertexes.Add(v);
            }
            return result;
        }
    }


    public class TrimTool : TwoEntitiesTool
    {
        public TrimTool(CADImage image, Control control)
            : base(image, control)
        { }

        protected override void Control_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {

            if (cadImage.SelectedEntities.Count == 1)
            {
                this.Trim(cadImage.SelectedEntities[0], cadImage.SnapRealPoint);
                cadImage.ClearMarkers();
                cadImage.ClearSelection();
                if (ToolsSettings.SingleTrim)
                    DeactivateTool();
                else
                {
                    diu.Selected = true;
                    (cadImage as CADImage).RefreshCurrentLayout();
                }
            }
        }
        /// <summary>
        /// Функция для обрезки кривой, объектом diu
        /// </summary>
        /// <param name="entityToTrim">Сущность, которая будет обрезаться</param>
        /// <param name="mousePoint">Точка, указывающая на "ненужную", в которую поместили курсор</param>
        /// <returns>Признак удачного выполнения дейтсвия</returns>
        public bool Trim(CADEntity entityToTrim, DPoint mousePoint)
        {
            if (cadImage == null || diu == null || diu.Handle == entityToTrim.Handle || entityToTrim.Layer.Locked)
                return false;
            if (diu.Box.Intersect(entityToTrim.Box) < 0)
                return false;
            cadImage.Selector.bvn.RecordEntityChange(entityToTrim, Operation.Change);
            Trimmer t = Trimmer.GetTrimmer(cadImage, diu);
            if (t == null)
                return false;
            bool result = t.Trim(entityToTrim, mousePoint);
            if (!result)
                cadImage.Selector.bvn.UndoCollection.RemoveAt(cadImage.Selector.bvn.UndoCollection.Count - 1);
            return result;
        }
    }
}
