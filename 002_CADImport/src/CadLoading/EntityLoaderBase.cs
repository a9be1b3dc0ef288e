/*
 * Collects the group pairs of one DXF object into numbered cells, then copies them into the
 * CADEntity bound in dlp. GroupCode calls ReadCode for each pair, FinishGroup at the next group 0,
 * and AssignDocument once the object is attached to its owner. Each call runs a chain of virtual
 * methods: ReadCode to ReadRecord, FinishGroup to Apply, and AssignDocument to dml. A subclass can
 * override any step of these chains. Cells keep the last value written, so a repeated code
 * overwrites the earlier one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CADImport;

namespace CadLoading
{
    /// <summary>
    /// Загрузчик объекта DXF: собирает значения групп в ячейки и переносит их в объект
    /// </summary>
    internal class EntityLoaderBase
    {
        internal CADEntity dlp;
        /// <summary>
        /// String cells for codes 0-9 start empty, so Apply can tell whether layer (8) and line
        /// type (6) were given.
        /// </summary>
        internal string[] dlq = new string[10];
        /// <summary>
        /// Point cells: code 10+n sets X of point n, 20+n sets Y and 30+n sets Z.
        /// </summary>
        internal DPoint[] dlr = new DPoint[10];
        /// <summary>
        /// Double cells for codes 40-59, stored at index code-40.
        /// </summary>
        internal double[] dls = new double[20];
        /// <summary>
        /// Integer cells for codes 60-79, stored at index code-60.
        /// </summary>
        internal int[] dlt = new int[20];
        /// <summary>
        /// Extrusion from codes 210, 220 and 230; it defaults to the Z axis.
        /// </summary>
        internal DPoint dlv = new DPoint(0.0, 0.0, 1.0);
        internal float dlx;
        internal int dlu;
        /// <summary>
        /// Combined with code 60 in Apply to decide Visibility.
        /// </summary>
        internal bool dlz = true;
        /// <summary>
        /// True color from code 420; Color.Empty means none was read, so Apply falls back to the
        /// index color.
        /// </summary>
        internal Color dmb = Color.Empty;
        internal List<ulong> dmd = new List<ulong>();
        /// <summary>
        /// Handles from code 330 read inside a 102 group; a 330 outside such a group goes to dmf
        /// instead.
        /// </summary>
        internal List<ulong> dme = new List<ulong>();
        internal ulong dmf;
        /// <summary>
        /// -1 means no code 370 was read; Apply passes values up to 0 through unchanged.
        /// </summary>
        internal int lineWeight = -1;
        internal double elevation;
        internal int intValue;
        internal bool cached;
        private bool inGroup;

        public EntityLoaderBase()
        {
            for (int i = 0; i < dlq.Length; i++)
                dlq[i] = string.Empty;
            // Index 2 is code 62, and 256 keeps the color by-layer when no 62 appears; index 8 of
            // the doubles is code 48, the line type scale, which defaults to 1.
            dlt[2] = 256;
            dls[8] = 1.0;
        }

        #region readable names of the same storage
        internal CADEntity section
        {
            get { return dlp; }
            set { dlp = value; }
        }

        internal string[] strings
        {
            get { return dlq; }
        }

        internal DPoint[] points
        {
            get { return dlr; }
        }

        internal double[] doubles
        {
            get { return dls; }
        }

        internal int[] ints
        {
            get { return dlt; }
        }

        internal DPoint extrusion
        {
            get { return dlv; }
        }

        internal float thickness
        {
            get { return dlx; }
        }

        /// <summary>
        /// Интерфейс объекта (67): 0 - модель, 1 - лист
        /// </summary>
        internal int dma
        {
            // Both dma and owner read code 67 from index 7.
            get { return dlt[7]; }
        }

        internal int owner
        {
            get { return dlt[7]; }
        }
        #endregion

        /// <summary>
        /// Пара (код, значение): дескриптор, владелец, реакторы, расширенные данные, затем разбор по ячейкам
        /// </summary>
        internal virtual void ReadCode(GroupCode r)
        {
            int code = r.Code;
            switch (code)
            {
                case 5:
                case 105:
                    // A handle already set is kept, so the first of 5 or 105 wins.
                    if (dlp.Handle == 0)
                        dlp.Handle = r.ULongValue;
                    break;
                case 102:
                    // A 102 value starting with "{" opens a group, and any other 102 value, such
                    // as "}", closes it.
                    inGroup = r.Value.StartsWith("{");
                    break;
                case 330:
                    if (inGroup)
                        dme.Add(r.ULongValue);
                    else
                        dmf = r.ULongValue;
                    break;
                default:
                    // Codes 1000 and above are extended data. Like every pair handled above, they
                    // still continue to ReadDimensionCode, where ReadRecord ignores them.
                    if (code >= 1000)
                        AddRecord(new Xdata(code, XdataValue(r)));
                    break;
            }
            ReadDimensionCode(r);
        }

        private static object XdataValue(GroupCode r)
        {
            int code = r.Code;
            // Values are typed by code: 1004 hex text becomes bytes, 1005 becomes a handle,
            // 1010-1059 a double, 1060-1070 a short, 1071 an int, and any other code stays a
            // string. For example, 1040 "2.5" gives 2.5.
            if (code == 1004)
                return r.dln();
            if (code == 1005)
                return r.ULongValue;
            if (code >= 1010 && code < 1060)
                return r.DoubleValue;
            if (code >= 1060 && code <= 1070)
                return (short)r.IntValue;
            if (code == 1071)
                return r.IntValue;
            return r.Value;
        }

        internal virtual void ReadDimensionCode(GroupCode r)
        {
            ReadGroup(r);
        }

        internal virtual void ReadGroup(GroupCode r)
        {
            ReadRecord(r);
        }

        /// <summary>
        /// Ячейки: 0-9 строки, 10-38 точки, 39 толщина, 40-59 числа, 60-79 целые, 210-230 выдавливание...
        /// </summary>
        internal virtual void ReadRecord(GroupCode r)
        {
            int code = r.Code;
            // Example: code 8 fills dlq[8], code 21 sets dlr[1].Y, code 41 fills dls[1] and code
            // 62 fills dlt[2].
            if (code < 10)
                dlq[code] = r.Value;
            else if (code < 39)
            {
                double v = r.DoubleValue;
                if (code < 20)
                    dlr[code - 10].X = v;
                else if (code < 30)
                    dlr[code - 20].Y = v;
                else
                    dlr[code - 30].Z = v;
                // Code 38 is both the Z of point 8 and the elevation.
                if (code == 38)
                    elevation = v;
            }
            else if (code == 39)
                dlx = r.FloatValue;
            else if (code < 60)
                dls[code - 40] = r.DoubleValue;
            else if (code < 80)
                dlt[code - 60] = r.IntValue;
            else
                switch (code)
                {
                    case 210:
                        dlv.X = r.DoubleValue;
                        break;
                    case 220:
                        dlv.Y = r.DoubleValue;
                        break;
                    case 230:
                        dlv.Z = r.DoubleValue;
                        break;
                    case 290:
                        dlu = r.IntValue;
                        // Code 290 sets both dlu and intValue, while 280 sets only intValue, so
                        // whichever comes last decides intValue.
                        intValue = dlu;
                        break;
                    case 280:
                        intValue = r.IntValue;
                        break;
                    case 370:
                        lineWeight = r.IntValue;
                        break;
                    case 420:
                        // The alpha is forced to 255, so 0x00FF0000 becomes opaque red.
                        dmb = Color.FromArgb(255, Color.FromArgb(r.IntValue));
                        break;
                }
        }

        /// <summary>
        /// Вызывается на следующей группе 0: значения переносятся в объект
        /// </summary>
        internal virtual void FinishGroup(GroupCode r)
        {
            AssignToEntity(r);
        }

        internal virtual void AssignToEntity(GroupCode r)
        {
            Apply(r);
        }

        /// <summary>
        /// Общие свойства: слой, тип линии, цвет, вес линии, масштаб типа линии, видимость
        /// </summary>
        internal virtual void Apply(GroupCode r)
        {
            CADConverter conv = r.dkw;
            // Layer and line type are replaced only when their codes were read; otherwise the
            // entity keeps what it had.
            conv.SetHandle(dlp);
            if (dlq[8] != string.Empty)
                dlp.Layer = conv.LayerByName(dlq[8]);
            if (dlq[6] != string.Empty)
                dlp.SetLType(conv.LTypeByName(dlq[6]));
            // True color from code 420 wins over the index color from code 62.
            dlp.Color = dmb.IsEmpty ? CADConverter.IntToColor(dlt[2]) : dmb;
            // Positive weights are hundredths, so 35 becomes 0.35; -1 and other values up to 0 are
            // kept as read.
            dlp.LineWeight = lineWeight <= 0 ? lineWeight : 0.01 * lineWeight;
            dlp.LineTypeScale = dls[8];
            // The entity is visible only while dlz is true and code 60 is 0.
            dlp.Visibility = dlz && dlt[0] == 0;
        }

        /// <summary>
        /// Вызывается после добавления объекта к владельцу
        /// </summary>
        internal virtual void AssignDocument(GroupCode r, CADEntity e)
        {
            ProcessDocument(r, e);
        }

        internal virtual void ProcessDocument(GroupCode r, CADEntity e)
        {
            Attach(r, e);
        }

        internal virtual void Attach(GroupCode r, CADEntity e)
        {
            AddToEntity(r, e);
        }

        internal virtual void AddToEntity(GroupCode r, CADEntity e)
        {
            dml(r, e);
        }

        /// <summary>
        /// Сообщает конвертеру о прочитанном объекте
        /// </summary>
        internal void dml(GroupCode r, CADEntity e)
        {
            // OnRead is raised only for a non-null entity.
            if (e != null)
                r.dkw.OnRead(e);
        }

        internal void dml(int index, ulong handle)
        {
            // Routes the handle to AddNamedHandle, which does nothing in this class.
            AddNamedHandle(index, handle);
        }

        /// <summary>
        /// Именованная ссылка (запись словаря); обрабатывают загрузчики словарей
        /// </summary>
        internal virtual void AddNamedHandle(int index, ulong link)
        {
        }

        /// <summary>
        /// Расширенные данные: 1001 открывает приложение, остальные записи добавляются к нему
        /// </summary>
        protected virtual void AddRecord(Xdata x)
        {
            // The 1001 cast to string holds because XdataValue returns Value for 1001. Later
            // records go to dlp.lastTome, and records read while it is null are dropped.
            if (x.bpq == 1001)
                dlp.ExtendedData.AddTome(new Xtome((string)x.bpr));
            else if (dlp.lastTome != null)
                dlp.lastTome.Items.Add(x);
        }

        /// <summary>
        /// Добавляет объект дочернего загрузчика к объекту этого загрузчика (блок, таблица, секция, полилиния)
        /// </summary>
        public virtual bool AddEntity(EntityLoaderBase child)
        {
            // Returns false when this loader has no entity; otherwise the owner entity's AddEntity
            // decides.
            return dlp != null && dlp.AddEntity(child.dlp);
        }
    }
}
