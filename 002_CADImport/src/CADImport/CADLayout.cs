using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Интерфейс (пространство модели или лист): блок с объектами и его границы
    /// </summary>
    [Serializable]
    public class CADLayout : CADEntity
    {
        internal string name = "Model";
        internal CADBlock paperSpaceBlock;
        private object imageObject;
        private object layoutObject;
        private CADSpace space;
        internal App.Registration.PlotSettings plotSettings;
        internal int PlotPaperUnits;
        internal DPoint UCSOrigin;
        internal DPoint UCSXDir = new DPoint(1.0, 0.0, 0.0);
        internal DPoint UCSYDir = new DPoint(0.0, 1.0, 0.0);
        internal int tabOrder;
        internal int atj;
        internal bool atu;
        /// <summary>Материал трехмерного вида интерфейса (OpenGL)</summary>
        internal App.Registration.Material ati;
        /// <summary>Интерфейсы, материал первого из которых берет трехмерный вид OpenGL (CADImage.acf)</summary>
        internal CADLayout[] atp;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        internal override string KeyName
        {
            get { return name; }
        }

        /// <summary>
        /// Блок с объектами интерфейса (создается при первом обращении)
        /// </summary>
        public CADBlock PaperSpaceBlock
        {
            get
            {
                if (paperSpaceBlock == null)
                    paperSpaceBlock = new CADBlock();
                return paperSpaceBlock;
            }
            set { paperSpaceBlock = value; }
        }

        /// <summary>
        /// Блок интерфейса без создания (null, если его нет)
        /// </summary>
        internal CADBlock LayoutBlock
        {
            get { return paperSpaceBlock; }
        }

        public override CADEntityCollection Entities
        {
            get { return PaperSpaceBlock.Entities; }
        }

        public override bool AddEntity(CADEntity entity)
        {
            return PaperSpaceBlock.AddEntity(entity);
        }

        /// <summary>
        /// Границы объектов интерфейса
        /// </summary>
        public DRect LayoutBox
        {
            get { return box; }
            set { box = value; }
        }

        /// <summary>
        /// Пространство модели (первый интерфейс конвертера или блок *MODEL_SPACE)
        /// </summary>
        public bool IsModel
        {
            get
            {
                if (aia != null && aia.LayoutsCount > 0 && aia.Layouts[0] == this)
                    return true;
                return paperSpaceBlock != null && paperSpaceBlock.Name.ToUpper() == CADConst.StrSPACE;
            }
        }

        public CADSpace Space
        {
            get { return space; }
            set { space = value; }
        }

        /// <summary>
        /// Чертеж (CADImage), добавленный как интерфейс
        /// </summary>
        public object ImageObject
        {
            get { return imageObject; }
            set { imageObject = value; }
        }

        /// <summary>
        /// Объект LAYOUT, связанный с интерфейсом
        /// </summary>
        public object LayoutObject
        {
            get { return layoutObject; }
            set { layoutObject = value; }
        }

        internal App.Registration.PlotSettings PlotSettings
        {
            get
            {
                if (plotSettings == null)
                    plotSettings = new App.Registration.PlotSettings();
                return plotSettings;
            }
            set { plotSettings = value; }
        }

        /// <summary>
        /// Границы: объединение видимых объектов блока интерфейса или границы добавленного чертежа
        /// </summary>
        public override void Loaded(CADConverter converter)
        {
            base.Loaded(converter);
            CADImage image = imageObject as CADImage;
            if (image != null)
            {
                box = image.Extents;
                return;
            }
            if (paperSpaceBlock == null)
            {
                box = DRect.BadRect;
                return;
            }
            converter.Loads(paperSpaceBlock);
            box = paperSpaceBlock.Box;
        }

        internal override void Iterate(CADConverter conv, CADEntityProc proc, CADEntityProc finishProc)
        {
            if (paperSpaceBlock != null)
                paperSpaceBlock.Iterate(conv, proc, finishProc);
        }

        /// <summary>
        /// Освобождает вычисленную геометрию объектов интерфейса
        /// </summary>
        public void DoErase()
        {
            box = DRect.BadRect;
            if (paperSpaceBlock != null)
                paperSpaceBlock.m_fDone = false;
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADLayout layout = source as CADLayout;
            if (layout == null)
                return;
            name = layout.name;
            paperSpaceBlock = layout.paperSpaceBlock;
            imageObject = layout.imageObject;
            space = layout.space;
        }
    }
}
