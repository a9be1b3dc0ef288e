/*
 * Holds the in-memory model of a drawing. This covers its sections and tables (blocks, layouts,
 * layers, line types, text and dimension styles, viewports, multiline and image definitions), a
 * map from handles to objects, header variables and the split counts used to turn curves into
 * points. Construction runs Allocation, which creates a model and a paper layout plus the section
 * tree via Initialize and InitializeSections, then InitHeadVars; DeAllocation tears the state down
 * for Dispose and ResetState. The ByName lookups find entries through upper-cased keys and, for
 * layers, text styles and dimension styles, create a missing entry on the spot. Most geometry work
 * goes through Loads, which calls an entity's Loaded and discards any exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using CADImport.FaceModule;
using App.Registration;
using TT = b;

namespace CADImport
{
    /// <summary>
    /// В модуле Converter будем в основном работать с объектом CADConverter
    /// </summary>
    public class CADConverter : IDisposable
    {
        /// <summary>
        /// SHX font settings, created in Allocation and reset by ApplySHXParams; SHXSettings and
        /// SHXFonts read straight from it, so they fail after DeAllocation sets it to null.
        /// </summary>
        private FontsParameters fontsParameters;
        private bool autoInsert;
        internal CADSection blocksSection;
        internal CADTable blockRecordTable;
        /// <summary>
        /// -1 means "not chosen yet"; Allocation sets it, and the DefaultLayoutIndex getter
        /// replaces it with 0 or 1 on first read and caches that value.
        /// </summary>
        private int defaultLayoutIndex;
        internal CADTable dimStyleTable;
        internal DWGProps dwgProps;
        private DRect extents;
        private ImportMode importMode;
        private bool loadXrefs;
        private bool hasActiveVPort;
        private CADVPort openVPort;
        /// <summary>
        /// Selects which of the first two layouts Block uses: false gives layout 0, true gives
        /// layout 1. Entities and GetSection(ConvSection.Entities) follow the same choice.
        /// </summary>
        private bool paperSpace;
        /// <summary>
        /// Highest handle seen or issued so far; SetHandle and NextHandle raise it to each explicit
        /// handle and use it + 1 for objects without one.
        /// </summary>
        private ulong maxHandle;
        internal CADTable layerTable;
        internal CADLayoutCollection layoutCollection;
        internal CADTable imageDefTable;
        internal double lengthScale;
        internal CADTable lineTypeTable;
        internal CADTable mlineTable;
        /// <summary>
        /// Lookup from handle to object. FindEntry resolves dictionary items through it, and
        /// PruneDictionaries treats its keys as the set of handles that exist.
        /// </summary>
        internal Dictionary<ulong, HandledObject> entityByHandle;
        private CADSection mainSection;
        /// <summary>
        /// Number of segments per spline and per circle; Allocation sets 24 and 47, and the
        /// setters, aga and ApplyPolylineSplitCounts replace values below 2 with these same
        /// defaults.
        /// </summary>
        private int splinePartsCount;
        private int circlePartsCount;
        /// <summary>
        /// Static, so every converter instance reads and writes the same value through the CodePage
        /// property.
        /// </summary>
        internal static int codePageValue;
        private CADIterate iterateParams;
        internal int pointDisplayModeValue;
        private string source;
        internal CADTable styleTable;
        private CADSection tablesSection;
        /// <summary>
        /// Starts as DRect.BadRect in Allocation, the value DRect.IsBadRect tests for elsewhere.
        /// </summary>
        internal DRect extentsRect;
        internal bool viewPortCutFlag;
        /// <summary>
        /// Rebuilt by UpdateViewTwistMatrix from the active viewport, with the Y axis flipped
        /// unless crossoverMatrix is set.
        /// </summary>
        internal CADMatrix viewTwistMatrix;
        private CADEntityCollection xrefs;
        internal List<string> namesList;
        internal bool pendingFlag;
        private bool crossoverMatrix;
        internal System.IO.StreamReader inputReader;
        /// <summary>
        /// Read by the DefaultLayoutIndex getter: 0 here, with more than one layout, makes layout 1
        /// the default.
        /// </summary>
        internal int layoutModeIndex;
        internal float scaleFactorX;
        internal float scaleFactorY;
        /// <summary>
        /// Sort tables applied by SortEntities; each is matched to a block through its owner
        /// handle.
        /// </summary>
        internal CADCollection<CADSortEntsTable> sortTables;
        internal bool sortedFlag;
        /// <summary>
        /// True only while DoExtents is loading the layouts; extentsDone is set once that pass
        /// ends.
        /// </summary>
        internal bool extentsBusy;
        internal int versionNumber;
        internal HeadVarStruct headerVars;
        private CADVPort activeVPort;
        private CADTable vportTable;
        internal bool extentsDone;
        /// <summary>
        /// Each handle here is appended as XData (code 330) to every object an
        /// "ACDB_RECOMPOSE_DATA" dictionary item points to, in PruneDictionaries.
        /// </summary>
        internal List<ulong> recomposeHandles;
        /// <summary>
        /// OnBeforeRead clears this and OnAfterRead sets it, so it is false between the two calls.
        /// </summary>
        internal bool readDone;

        /// <summary>
        /// Параметры для шрифтов в SHX формате
        /// </summary>
        public FontsParameters SHXSettings { get { return fontsParameters; } }

        /// <summary>
        /// Resets the font parameters to the defaults and then adds the folder of the last loaded
        /// file, with a trailing backslash, to the SHX search path.
        /// </summary>
        internal void ApplySHXParams()
        {
            fontsParameters.SetParams(CADConst.DefaultSHXParameters);
            // The path comes from a static on CADImage, so it reflects whichever file was loaded
            // last, not necessarily this converter's source.
            fontsParameters.SHXFonts.SearchPath.Add(CADImage.LastLoadedFilePath + @"\");
        }

        /// <summary>
        /// Возникает после чтения формата
        /// </summary>
        public event EventHandler AfterReadEvent;

        /// <summary>
        /// Возникает перед чтением формата
        /// </summary>
        public event EventHandler BeforeReadEvent;

        /// <summary>
        /// Метод используется для получения контура текста
        /// </summary>
        /// <param name="text">Объект текста DWG</param>
        /// <param name="useSHXFonts">Способ получения контура текста True - геометрическим способом (SHX) False - с помощью WindowsForms</param>
        /// <returns>Коллекция с полилиниями</returns>
        public CADCollection<CADCollection<DPoint>> GetPointsFromCADText(CADText text, bool useSHXFonts = false)
        {
            // A null text gives null, while a text that yields no contours gives an empty
            // collection.
            if (text == null) return null;
            CADCollection<CADCollection<DPoint>> lres = new CADCollection<CADCollection<DPoint>>();
            if (useSHXFonts)
            {
                // The SHX route builds the outlines itself from the cached SHX fonts, with no
                // transform (identity matrix) and appends each contour to lres.
                text.BuildOutlines(this.SHXFonts, lres, CADMatrix.Identity, null);
            }
            else
            {
                // Looks up a glyph renderer in a shared container keyed by font name and text
                // style; the lookup may yield null.
                TT.GlyphRenderer sg = TT.TextGlyphContainer.containerOfTextGlyphs[text.FontName, text.TextStyle];
                // Unicode text is used when the text is flagged as Unicode, otherwise the plain
                // text.
                string ts = text.IsUnicodeText ? text.UnicodeText : text.Text;
                // With no renderer or an empty Text, nothing is added and the empty lres is
                // returned.
                if (sg != null && text.Text.Length > 0)
                    sg.GetPolyPolyline(ts, text.GlyphTransform, lres);
            }
            return lres;
        }

        /// <summary>
        /// Преобразует данные полилинии FlatPoly в список вершин
        /// </summary>
        /// <param name="flatPoly">Входные данные</param>
        /// <returns>Список вершин</returns>
        public List<List<DPoint>> GetListPointsFromFlatPoly(FlatPoly flatPoly)
        {
            // Splits the flat point array into one list per contour: Counts[j] holds how many
            // consecutive points belong to contour j.
            List<DPoint> lres;
            List<List<DPoint>> lresList = new List<List<DPoint>>();
            int count = flatPoly.PCount();
            int countPoint = 0;
            int i = 0;
            // i runs across all contours, so each contour starts where the previous one stopped.
            // For Counts = [4, 3] and 7 points, points 0–3 form the first list and 4–6 the second,
            // and the loop ends with i = 7.
            while (i < count)
            {
                for (int j = 0; j < flatPoly.Counts.Count; j++)
                {
                    lres = new List<DPoint>();
                    countPoint = flatPoly.Counts[j];
                    for (int k = 0; k < countPoint; k++)
                    {
                        lres.Add(flatPoly.GetXY(i));
                        i++;
                    }
                    lresList.Add(lres);
                }
            }
            return lresList;
        }

        /// <summary>
        /// Возвращает по имени ID стрелки
        /// </summary>
        /// <param name="str">Имя стрелки, например, name = "dot"</param>
        /// <param name="defVal">Если нужное имя стрелки не найдено</param>
        /// <returns>ID стрелки</returns>
        public byte GetArrowTypeByName(string str, byte defVal)
        {
            // defVal is returned for an empty name or when no entry matches; str itself must not
            // be null because its Length is read.
            byte lres = defVal;
            string ls = str;
            if (str.Length > 0)
            {
                // The match is case-insensitive and a missing leading underscore is added: "dot"
                // becomes "_DOT" before the search.
                ls = ls.ToUpper();
                if (str[0] != '_')
                    ls = "_" + ls;
                // The ID is the position of the name in CADConst.BlockNames, cast to byte, and the
                // first match wins.
                for (int i = 0; i < CADConst.BlockNames.Length; i++)
                    if (ls == CADConst.BlockNames[i])
                    {
                        lres = (byte)i;
                        break;
                    }
            }
            return lres;
        }

        /// <summary>
        /// Searches a dictionary record for an object of the given type. It goes through the
        /// record's items plus its extension dictionary, and recurses into nested dictionaries.
        /// With a null name the first object of that type is returned. Otherwise the name is
        /// matched, and the search repeats with the name stored in that object's XData, so a chain
        /// of matches ends at the last one found.
        /// </summary>
        private HandledObject FindEntry(EntityRecord adict, SpecialType specialType, string name)
        {
            HandledObject lres = null;
            List<HandleTextItem> aexObjHandles = new List<HandleTextItem>();
            for (int i = 0; i < adict.Items.Count; i++)
                aexObjHandles.Add(adict.Items[i]);
            // The extension dictionary joins the list with an empty name, so it is searched like
            // any other item.
            if (adict.XDictionaryHandle > 0) aexObjHandles.Add(new HandleTextItem(string.Empty, adict.XDictionaryHandle));
            for (int i = 0; i < aexObjHandles.Count; i++)
            {
                if (this.entityByHandle.ContainsKey(aexObjHandles[i].Handle))
                {
                    HandledObject astrobj = this.entityByHandle[aexObjHandles[i].Handle];
                    // A nested dictionary is replaced by the result of searching it, which may be
                    // null.
                    if (astrobj.ObjectType == SpecialType.Dictionary)
                        astrobj = FindEntry(astrobj as EntityRecord, specialType, name);
                    if (astrobj != null && astrobj.ObjectType == specialType)
                    {
                        if (name == null)
                        {
                            // Without a name, the first object of the requested type ends the
                            // search at once.
                            return astrobj;
                        }
                        else if (astrobj.MatchesName(name, aexObjHandles[i].Name, headerVars.Version))
                        {
                            // The matched object's own name is read from its XData; only when one
                            // exists does the match count.
                            string sname = (string)astrobj.GetXDataValue(new IntPredicate(astrobj.IsNameCode));
                            if (sname != null)
                            {
                                lres = astrobj;
                                name = CADConst.GetUpperName(sname);
                                aexObjHandles.RemoveAt(i);
                                // The matched item is removed and the name is replaced by the
                                // upper-cased XData name. Setting i to -1 restarts the scan at
                                // index 0 after the loop's increment, so the next link of the
                                // chain is looked up among the remaining items.
                                i = -1;
                            }
                        }
                    }
                }
            }
            // Holds the last object matched by name, or null when nothing matched.
            return lres;
        }

        /// <summary>
        /// Handle 0 or a handle not in entityByHandle gives null; otherwise the stored object is
        /// treated as a dictionary record and searched.
        /// </summary>
        internal HandledObject FindEntry(ulong dictHandle, SpecialType specialType, string name)
        {
            if (dictHandle == 0)
                return null;
            if (this.entityByHandle.ContainsKey(dictHandle))
            {
                // The cast through object is an explicit cast, so a stored object that is not an
                // EntityRecord throws InvalidCastException rather than giving null.
                EntityRecord lo = (EntityRecord)(object)this.entityByHandle[dictHandle];
                return FindEntry(lo, specialType, name);
            }
            else
                return null;
        }

        /// <summary>
        /// Возвращает номер кодовой страницы по имени кодировки
        /// </summary>
        /// <param name="str">Имя кодировки</param>
        /// <returns>Если не удается определить кодировку, то возвращается 0</returns>
        public int GetDWGCodePage(string str)
        {
            // Returns the code page number embedded in an encoding name, or 0 when no known prefix
            // is found or the digits do not parse.
            int lres = 0;
            string upp = str.ToUpper();
            int indOfBegin = upp.IndexOf("ANSI_");
            if (indOfBegin >= 0)
                lres = CADConst.StrToIntDef(upp.Substring(indOfBegin + 5, upp.Length - indOfBegin - 5), 0);
            else
                if ((indOfBegin = upp.IndexOf("DOS")) >= 0)
                    lres = CADConst.StrToIntDef(upp.Substring(indOfBegin + 3, upp.Length - indOfBegin - 3), 0);
                else
                    if ((indOfBegin = upp.IndexOf("ISO")) >= 0)
                    {
                        int n = -1;
                        // For ISO names, the number between "ISO" and the first '-' is read, then
                        // the rest starting at the '-' itself.
                        if ((n = upp.IndexOf('-', 0)) >= 0)
                        {
                            indOfBegin += 3;
                            lres = CADConst.StrToIntDef(upp.Substring(indOfBegin, n - indOfBegin), 0);
                            n = CADConst.StrToIntDef(upp.Substring(n, upp.Length - n), 0);
                            if (lres == 8859)
                            {
                                // Because the second substring keeps the minus sign, a part number
                                // parsed as negative is added here. "ISO8859-1" gives n = -1 and
                                // 28590 - (-1) = 28591.
                                lres = 28590 - n;
                            }
                        }
                    }
            // Side effect: the result is also stored in the static CADConst.CodePage, truncated to
            // ushort, whatever the caller does with the return value.
            CADConst.CodePage = (ushort)lres;
            return lres;
        }

        /// <summary>
        /// Возвращает по имени номер версии в DWG формате
        /// </summary>
        /// <param name="str">Имя формата</param>
        /// <returns>Если не удается определить формат, то возвращается 255</returns>
        public byte GetDWGVersion(string str)
        {
            byte lres = 0;
            try
            {
                // A name must start with "AC"; the next four characters are read as a number, so
                // "AC1015" gives 1015.
                if (str[0] == 'A' && str[1] == 'C')
                {
                    // Substring(2, 4) throws for names shorter than six characters, which lands in
                    // the catch and returns 255.
                    int i = CADConst.StrToIntDef(str.Substring(2, 4), 0);
                    switch (i)
                    {
                        case 1002:
                        case 1003:
                        case 1004:
                            lres = 0;
                            break;
                        case 1006:
                            lres = 1;
                            break;
                        case 1009:
                            lres = 3;
                            break;
                        case 1012:
                            lres = 4;
                            break;
                        case 1013:
                        case 1014:
                            lres = 5; // R13
                            break;
                        case 1015:
                            lres = 6; // R2000
                            break;
                        case 1018:
                            lres = 7; // R2004
                            break;
                        case 1021:
                            lres = 8; // R2007
                            break;
                        case 1024:
                            lres = 9; // R2010
                            break;
                        case 1027:
                            lres = 10; // R2013
                            break;
                        case 1032:
                            lres = 11; // R2018
                            break;
                        default:
                            // Any other number maps to 3 when positive and to 2 when it is 0 or
                            // failed to parse (StrToIntDef default).
                            lres = (byte)(2 + Convert.ToByte(i > 0));
                            break;
                    }
                }
                else
                    lres = 1;
                return lres;
            }
            catch (Exception)
            {
                // 255 marks a name too short to index, as the summary says.
                lres = 255;
                return lres;
            }
        }


        /// <summary>
        /// Это свойство говорит, должны ли быть спрятаны объекты типа "wipeout". Если значение истинно, объекты типа "wipeout" спрятаны.
        /// </summary>
        public bool IsHideWipeouts
        {
            get { return hideWipeOuts; }
            set { hideWipeOuts = value; }
        }
        bool hideWipeOuts;
        /// <summary>
        /// Вызывается после создания секции
        /// </summary>
        public event EventHandler OnCreateEvent;
        /// <summary>
        /// Вызывается после вставки нового примитива
        /// </summary>
        public event EventHandler OnInsertEvent;
        /// <summary>
        /// Вызывается после чтения свойств
        /// </summary>
        internal event EventHandler OnReadEvent;
        /// <summary>
        /// Вызывается при необходимости разрешить путь к внешней ссылке
        /// </summary>
        public static event CADXRefResolver OnResolveXRefEvent;
        /// <summary>
        /// Вызывается при работе с видом, если используется ViewPortCut
        /// </summary>
        public event EventHandler OnViewPortEvent;
        /// <summary>
        /// Вызывается при работе с ссылками
        /// </summary>
        internal event EventHandler OnXRefEvent;

        /// <summary>
        /// Максимальный дескриптор
        /// </summary>
        public ulong MaxHandle
        {
            get { return maxHandle; }
            set { maxHandle = value; }
        }

        /// <summary>
        /// Переменные заголовка
        /// </summary>
        public HeadVarStruct HeadStruct
        {
            get { return headerVars; }
            set { headerVars = value; }
        }

        
        /// <summary>
        /// Присваивает объекту следующий дескриптор, если он не задан
        /// </summary>
        /// <param name="ent">Объект, на который ссылается указатель</param>
        public void SetHandle(CADEntity ent)
        {
            // A null entity is ignored and maxHandle stays unchanged.
            if (ent == null)
                return;
            ulong ul = ent.Handle;
            if (ul == 0)
            {
                // Entities with handle 0 get the next free handle: with maxHandle 10, the entity
                // gets 11 and maxHandle becomes 11.
                maxHandle++;
                ent.Handle = maxHandle;
            }
            else
            {
                // An explicit handle only raises maxHandle: a handle of 25 with maxHandle 10
                // leaves the entity at 25 and makes the next fresh handle 26.
                if (maxHandle < ul)
                    maxHandle = ul;
            }
        }

        /// <summary>
        /// Всегда ли читать дуги в виде B-сплайнов (true) или как кривые дуг (false)?
        /// </summary>
        public bool AllArcsAsCurves
        {
            get { return allArcsAsCurves; }
            set { allArcsAsCurves = value; }
        }
        bool allArcsAsCurves;

        /// <summary>
        /// Секция BLOCK
        /// </summary>
        public CADBlock Block
        {
            // Convert.ToInt32(paperSpace) picks layout 0 (false) or 1 (true); both layouts must
            // exist, which Allocation ensures.
            get { return Layouts[Convert.ToInt32(paperSpace)].PaperSpaceBlock; }
        }

        /// <summary>
        /// Угол активного ВИДА
        /// </summary>
        public float Angle
        {
            // Goes through ActiveVPort, so the first read or write creates a viewport and adds it
            // to the VPorts table.
            get { return ActiveVPort.ViewTwistAngle; }
            set { ActiveVPort.ViewTwistAngle = value; }
        }

        /// <summary>
        /// Если параметр равен True, то автоматически выполняться разборка блоков.
        /// </summary>
        public bool AutoInsert
        {
            get { return autoInsert; }
            set { autoInsert = value; }
        }

        /// <summary>
        /// Секция BLOCKS
        /// </summary>
        public CADEntityCollection Blocks
        {
            get { return blocksSection.Entities; }
        }

        /// <summary>
        /// Направление ВИДА
        /// </summary>
        public DPoint VPort
        {
            get { return ActiveVPort.ViewDirection; }
            set { ActiveVPort.ViewDirection = value; }
        }

        /// <summary>
        /// Секция VPORTS
        /// </summary>
        public CADEntityCollection VPorts
        {
            get { return vportTable.Entities; }
        }


        /// <summary>
        /// Кодировка DWG
        /// </summary>
        public int CodePage
        {
            // Writes go to the static field, so they change the code page for every converter
            // instance.
            get { return codePageValue; }
            set { codePageValue = value; }
        }


        /// <summary>
        /// Индекс текущего интерфейса, с которым работает DWG
        /// </summary>
        public int DefaultLayoutIndex
        {
            get
            {
                // Chosen on first read only; after that the cached value is returned until the
                // setter changes it.
                if (defaultLayoutIndex == -1)
                {
                    // Layout 1 is picked when layoutModeIndex is 0 and there are at least two
                    // layouts, otherwise layout 0.
                    if (layoutModeIndex == 0 && layoutCollection.Count > 1)
                        defaultLayoutIndex = 1;
                    else
                        defaultLayoutIndex = 0;
                }
                return defaultLayoutIndex;
            }
            set { defaultLayoutIndex = value; }
        }

        /// <summary>
        /// Свойства DWG файла
        /// </summary>
        public DWGProps DWGPROPS
        {
            get { return dwgProps; }
        }

        /// <summary>
        /// Секция DIMSTYLES
        /// </summary>
        public CADEntityCollection DimensionStyles
        {
            get { return dimStyleTable.Entities; }
        }

        /// <summary>
        /// Если значение ложно, матрица вида отражается по оси Y
        /// </summary>
        public bool IsCrossoverMatrix
        {
            get { return crossoverMatrix; }
            set { crossoverMatrix = value; }
        }

        /// <summary>
        /// Разрешается ли загрузка внешних ссылок?
        /// </summary>
        public bool IsLoadXrefs
        {
            get { return loadXrefs; }
            set { loadXrefs = value; }
        }


        /// <summary>
        /// Загружаются ли настройки VPORT-таблицы
        /// </summary>
        public bool HasActiveVPort
        {
            get { return hasActiveVPort; }
            set { hasActiveVPort = value; }
        }

        internal bool PaperSpace
        {
            get { return paperSpace; }
            set { paperSpace = value; }
        }


        /// <summary>
        /// Секция ENTITIES
        /// </summary>
        public CADEntityCollection Entities
        {
            // These are the entities of whichever layout block paperSpace selects, not of a
            // separate ENTITIES section.
            get { return Block.Entities; }
        }

        /// <summary>
        /// Размеры чертежа
        /// </summary>
        public DRect Extents
        {
            get { return extents; }
            set { extents = value; }
        }

        /// <summary>
        /// Режим импорта
        /// </summary>
        internal ImportMode ImportMode
        {
            get { return importMode; }
            set { importMode = value; }
        }

        /// <summary>
        /// Создано ли изображение из 3D-объекта?
        /// </summary>
        public bool Is3D
        {
            // True when the view direction has any X or Y component, that is, when the view does
            // not look straight along Z; reading it may create the active viewport.
            get { return VPort.X != 0 || VPort.Y != 0; }
        }

        /// <summary>
        /// Секция LAYER
        /// </summary>
        public CADEntityCollection Layers
        {
            get
            {
                // Null when no layer table exists, unlike Blocks or Tables, which read their
                // section directly.
                if (layerTable != null)
                    return layerTable.Entities;
                else
                    return null;
            }
        }

        /// <summary>
        /// Свойства раскладки
        /// </summary>
        public CADLayoutCollection Layouts
        {
            get { return layoutCollection; }
        }

        /// <summary>
        /// Секция с описаниями используемых изображений
        /// </summary>
        public CADEntityCollection ImageDefs
        {
            get { return imageDefTable.Entities; }
        }

        /// <summary>
        /// Количество интерфейсов в DWG
        /// </summary>
        public int LayoutsCount
        {
            get { return layoutCollection.Count; }
        }

        /// <summary>
        /// Глобальный масштаб примитива типа "штрих-пунктир"
        /// </summary>
        public double LScale
        {
            get { return headerVars.LScale; }
            set { headerVars.LScale = value; }
        }

        /// <summary>
        /// Секция LTYPE
        /// </summary>
        public CADEntityCollection LTypes
        {
            get
            {
                if (lineTypeTable != null)
                    return lineTypeTable.Entities;
                else
                    return null;
            }
        }

        /// <summary>
        /// Главная секция DWG
        /// </summary>
        public CADSection Main
        {
            get { return mainSection; }
        }

        /// <summary>
        /// Количество отрезков в B-сплайне
        /// </summary>
        public int NumberOfPartsInSpline
        {
            get { return splinePartsCount; }
            // Setting the count also reloads the affected entities; see SetSplineParts.
            set { this.SetSplineParts(value); }
        }

        /// <summary>
        /// Количество отрезков в окружности
        /// </summary>
        public int NumberOfPartsInCircle
        {
            get { return circlePartsCount; }
            set { this.SetCircleParts(value); }
        }

        /// <summary>
        /// Пересчитывает точки кривой poly с circleParts отрезками на окружность и splineParts на сплайн
        /// (остальные объекты разбиение не меняют); null - ничего
        /// </summary>
        internal void aga(CADPolylineBase poly, int circleParts, int splineParts)
        {
            // Recomputes poly with the given split counts and then puts the converter's own counts
            // back, so the change affects only this one polyline.
            if (poly == null)
                return;
            int circle = circlePartsCount, spline = splinePartsCount;
            circlePartsCount = circleParts;
            splinePartsCount = splineParts;
            try
            {
                // Loads already discards exceptions; the finally block still guarantees that the
                // saved counts are restored.
                Loads(poly);
            }
            finally
            {
                circlePartsCount = circle;
                splinePartsCount = spline;
            }
        }


        /// <summary>
        /// Параметры обработки объектов чертежа
        /// </summary>
        public CADIterate Params
        {
            get { return iterateParams; }
            set { iterateParams = value; }
        }

        /// <summary>
        /// Режим отображения точек
        /// </summary>
        public int PointDisplayMode
        {
            get { return pointDisplayModeValue; }
            set { pointDisplayModeValue = value; }
        }

        /// <summary>
        /// Название файла
        /// </summary>
        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        /// <summary>
        /// Секция STYLE
        /// </summary>
        public CADEntityCollection Styles
        {
            get
            {
                if (styleTable != null)
                    return styleTable.Entities;
                else
                    return null;
            }
        }

        /// <summary>
        /// Секция TABLES
        /// </summary>
        public CADEntityCollection Tables
        {
            get { return tablesSection.Entities; }
        }

        /// <summary>
        /// Выполняется отсечение с помощью вида
        /// </summary>
        public bool ViewPortCut
        {
            get { return viewPortCutFlag; }
        }

        /// <summary>
        /// Коллекция внешних ссылок
        /// </summary>
        public CADEntityCollection XRefs
        {
            get { return xrefs; }
        }

        /// <summary>
        /// Кэш для контуров SHX-шрифтов для простоты работы с ними
        /// </summary>
        public SHXFontList SHXFonts
        {
            get { return fontsParameters.SHXFonts; }
        }

        /// <summary>
        /// Выбор активного ВИДА
        /// </summary>
        public CADVPort ActiveVPort
        {
            get
            {
                // Created on first access: a new viewport is added to the VPorts table, and the
                // table is created first if it is missing.
                if (activeVPort == null)
                {
                    activeVPort = new CADVPort();
                    if (vportTable == null)
                    {
                        this.SetSection(ConvSection.VPorts, new CADTable());
                    }
                    vportTable.AddEntity(activeVPort);
                }
                return activeVPort;
            }
            set
            {
                // Assigning a viewport rebuilds viewTwistMatrix at once, so the matrix always
                // matches the active viewport.
                activeVPort = value;
                UpdateViewTwistMatrix();
            }
        }

        internal CADVPort OpenVPort
        {
            get { return openVPort; }
            set { openVPort = value; }
        }

        protected void UpdateViewTwistMatrix()
        {
            // Without an active viewport the identity matrix is used; ActiveVPort is not read in
            // that case, so no viewport is created.
            if (activeVPort != null)
                viewTwistMatrix = ActiveVPort.GetViewTwistMatrix();
            else
                viewTwistMatrix = CADMatrix.Identity;
            // Unless crossoverMatrix is set, the matrix is multiplied by a scale of (1, -1, 1),
            // which mirrors Y.
            if (!IsCrossoverMatrix)
                viewTwistMatrix *= CADMatrix.MatByScales(1, -1, 1);
        }

        private void Allocation()
        {
            // Font parameters come first because SHXSettings is read further down in this method.
            fontsParameters = new FontsParameters();
            fontsParameters.SetParams(CADConst.DefaultSHXParameters);
            xrefs = new CADEntityCollection();
            namesList = new List<string>();
            splinePartsCount = 24; //Количество отрезков в B-сплайне
            circlePartsCount = 47; //Количество отрезков в окружности
            // -1 makes DefaultLayoutIndex choose a layout on its next read.
            defaultLayoutIndex = -1;
            pointDisplayModeValue = 0;
            layoutCollection = new CADLayoutCollection();
            imageDefTable = new CADTable();
            loadXrefs = true;
            // Two layouts are always created: index 0 serves as the model layout (ModelLayout) and
            // index 1 gets the default layout name. Block, SortEntities and CleaningLayouts rely
            // on these two positions.
            this.AddLayout(new CADLayout());
            this.AddLayout(new CADLayout());
            layoutCollection[layoutCollection.Count - 1].Name = CADConst.DefaultLayoutName;

            //Создаем основные секции DWG
            Initialize();
            extentsRect = DRect.BadRect;
            viewPortCutFlag = false;
            viewTwistMatrix = default(CADMatrix);
            viewTwistMatrix.IdentityMat();
            // The decimal separator is set on a shared CADConst format object, so the change holds
            // for every converter.
            CADConst.FmtInfo.NumberDecimalSeparator = ".";

            //Это объект в котором описываются параметры обработки
            iterateParams = new CADIterate();
            // Searching for SHX paths switches crossoverMatrix on, so the Y flip in
            // UpdateViewTwistMatrix is skipped.
            if (SHXSettings.SearchSHXPaths) crossoverMatrix = true;
            entityByHandle = new Dictionary<ulong, HandledObject>();
            dwgProps = new DWGProps();
            recomposeHandles = new List<ulong>();
        }

        private void DeAllocation()
        {
            // Disposes each owned section, table and collection, then drops the references.
            // dwgProps is only cleared, and header variables, maxHandle and the split counts are
            // left as they are.
            CADConst.DisposeObject(layoutCollection);
            CADConst.DisposeObject(blocksSection);
            CADConst.DisposeObject(dimStyleTable);
            CADConst.DisposeObject(layerTable);
            CADConst.DisposeObject(imageDefTable);
            CADConst.DisposeObject(lineTypeTable);
            CADConst.DisposeObject(mlineTable);
            CADConst.DisposeObject(mainSection);
            CADConst.DisposeObject(styleTable);
            CADConst.DisposeObject(tablesSection);
            CADConst.DisposeObject(xrefs);
            CADConst.DisposeObject(sortTables);
            CADConst.DisposeObject(vportTable);
            CADConst.DisposeObject(iterateParams);
            CADConst.DisposeObject(fontsParameters);
            CADConst.DisposeObject<Dictionary<ulong, HandledObject>>(ref entityByHandle);
            inputReader = null;
            blocksSection = null;
            dimStyleTable = null;
            layerTable = null;
            layoutCollection = null;
            imageDefTable = null;
            lineTypeTable = null;
            mlineTable = null;
            mainSection = null;
            styleTable = null;
            tablesSection = null;
            xrefs = null;
            namesList = null;
            sortTables = null;
            vportTable = null;
            inputReader = null;
            iterateParams = null;
            fontsParameters = null;
            dwgProps.Clear();
        }

        internal void ResetState()
        {
            // Rebuilds all sections and layouts from scratch. InitHeadVars is not called, so
            // header variables survive a reset.
            DeAllocation();
            Allocation();
        }

        /// <summary>
        /// Created once with the instance and not recreated by ResetState; Dispose sets it to null.
        /// </summary>
        internal EntityHolder entityHolder = new EntityHolder();

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public CADConverter() { Allocation(); InitHeadVars(); }

        /// <summary>
        /// Fills headerVars with defaults, so a converter that reads nothing still has layer "0",
        /// colour and line type ByLayer, "STANDARD" text and dimension styles, millimetre units and
        /// unit scales.
        /// </summary>
        private void InitHeadVars()
        {
            headerVars = new HeadVarStruct();
            headerVars.color = CADConst.clByLayer;
            headerVars.layer = "0";
            headerVars.ELType = CADConst.StrByLayer;
            headerVars.ELTScale = 1.0;
            headerVars.ELWeight = -1;
            headerVars.CodePage = 0;
            headerVars.DimStyle = "STANDARD";
            headerVars.DimTextStyle = "STANDARD";
            headerVars.DimStyleStruct.AltF = -1;
            headerVars.DimStyleStruct.Alt = false;
            headerVars.DimStyleStruct.Asz = 2.5;
            headerVars.DimStyleStruct.Blk = 0;
            headerVars.DimStyleStruct.Blk1 = 255;
            headerVars.DimStyleStruct.Blk2 = 255;
            headerVars.DimStyleStruct.LrBlk = 255;
            headerVars.DimStyleStruct.Cen = 0;
            headerVars.DimStyleStruct.ClrD = CADConst.clByBlock;
            headerVars.DimStyleStruct.ClrE = CADConst.clByBlock;
            headerVars.DimStyleStruct.ClrT = CADConst.clByBlock;
            headerVars.DimStyleStruct.SD1 = false;
            headerVars.DimStyleStruct.SD2 = false;
            headerVars.DimStyleStruct.SE1 = false;
            headerVars.DimStyleStruct.SE2 = false;
            headerVars.DimStyleStruct.Dec = 4;
            headerVars.DimStyleStruct.Exe = 2.5;
            headerVars.DimStyleStruct.Exo = 1.1;
            headerVars.DimStyleStruct.Gap = 1.1;
            headerVars.DimStyleStruct.LFac = 1;
            headerVars.DimStyleStruct.LwD = -1;
            headerVars.DimStyleStruct.LwE = -1;
            headerVars.DimStyleStruct.Post = string.Empty;
            headerVars.DimStyleStruct.Scale = 1.0;
            headerVars.DimStyleStruct.Tad = 0;
            headerVars.DimStyleStruct.Tih = false;
            headerVars.DimStyleStruct.Tix = 0;
            headerVars.DimStyleStruct.Toh = false;
            headerVars.DimStyleStruct.Txt = 2.5;
            headerVars.TextStyle = "STANDARD";
            headerVars.FilledRadius = 0.5;
            headerVars.InsUnits = InsUnitsStruct.Millimeters;
            headerVars.LScale = 1.0;
            headerVars.Measurement = true;
            headerVars.LUPrec = CADConst.LUPrec;
            headerVars.PointDisplayMode = 0;
            headerVars.PointDisplaySize = 0;
            headerVars.TextSize = 2.5;
            headerVars.TileMode = 1;
            headerVars.UCSORG = DPoint.Empty;
            headerVars.UCSXDir = new DPoint(1.0, 0.0, 0.0);
            headerVars.UCSYDir = new DPoint(0.0, 1.0, 0.0);
            headerVars.Version = 0;
        }

        /// <summary>
        /// Секция интерфейса, содержащая общую графическую информацию о чертеже 
        /// </summary>
        public CADLayout ModelLayout
        {
            // Index 0 is the model layout, kept there by Allocation, AddOrReplaceLayout and
            // InsertLayoutFirst.
            get { return layoutCollection[0]; }
        }

        internal void AddOrReplaceLayout(CADLayout aRecord)
        {
            aRecord.Converter = this;
            // A layout whose block is named like CADConst.StrSPACE replaces slot 0 and keeps its
            // Space value; every other layout gets CADSpace.Undefined.
            if (aRecord.PaperSpaceBlock.Name.ToUpper() == CADConst.StrSPACE)
            {
                ReplaceLayoutAt(0, aRecord);
                layoutCollection.HandlesMap.AddItem(aRecord);
                return;
            }
            aRecord.Space = CADSpace.Undefined;
            // A layout named like CADConst.StrPSPACE replaces slot 1; any other name is appended
            // after the first two. In every case the layout is also registered in HandlesMap.
            if (aRecord.PaperSpaceBlock.Name.ToUpper() == CADConst.StrPSPACE)
                ReplaceLayoutAt(1, aRecord);
            else
                AddLayout(aRecord);
            layoutCollection.HandlesMap.AddItem(aRecord);
        }

        internal void ReplaceLayoutAt(int AIndex, CADLayout ALayout)
        {
            // An index past the end appends the layout instead of replacing anything.
            if (AIndex >= layoutCollection.Count)
            {
                layoutCollection.Entities.Add(ALayout);
                return;
            }
            // The new layout inherits the layout object of the one it replaces; when there is
            // none, its block's BlockRecordIndex is set to -1.
            ALayout.LayoutObject = layoutCollection[AIndex].LayoutObject;
            layoutCollection[AIndex] = ALayout;
            if (layoutCollection[AIndex].LayoutObject == null)
                layoutCollection[AIndex].PaperSpaceBlock.BlockRecordIndex = -1;
        }

        /// <summary>
        /// Возвращает по имени объект типа CADBlock
        /// </summary>
        /// <param name="AName">Имя блока в виде строки</param>
        /// <returns>Ссылка на блок типа CADBlock</returns>
        public CADBlock BlockByName(string AName)
        {
            CADEntity lres = null;
            // Lookup is case-insensitive through the upper-cased key; a null name or a missing or
            // non-block entry gives null.
            if (AName != null) blocksSection.HandlesMap.TryGetValue(AName.ToUpper(), out lres);
            return lres as CADBlock;
        }

        /// <summary>
        /// Возвращает по имени объект типа CADLayout
        /// </summary>
        /// <param name="AName">Имя объекта типа CADLayout</param>
        /// <returns></returns>
        public CADLayout LayoutByName(string AName)
        {
            CADEntity lres = null;
            // Case-insensitive lookup in the layout map; AName must not be null.
            layoutCollection.HandlesMap.TryGetValue(AName.ToUpper(), out lres);
            return lres as CADLayout;
        }

        /// <summary>
        /// Возвращает количество объектов в определенной секции
        /// </summary>
        /// <param name="aInd">Номер секции</param>
        /// <returns>Количество объектов</returns>
        public int GetCounts(ConvSection aInd)
        {
            // -1 means the section does not exist, which keeps it apart from an existing but empty
            // section (0).
            CADGroup cadSection = GetSection(aInd);
            if (cadSection != null)
                return cadSection.Count;
            else
                return -1;
        }

        /// <summary>
        /// Возвращает объект типа CADSection по его индексу (аналог УП)
        /// </summary>
        /// <param name="Index">Индекс секции</param>
        /// <returns>Объект типа CADSection. Если такой секции нет, то он будет равен null</returns>
        public CADGroup GetSection(ConvSection Index)
        {
            switch (Index)
            {
                case ConvSection.Tables:
                    return tablesSection;
                case ConvSection.Blocks:
                    return blocksSection;
                case ConvSection.DimStyles:
                    return dimStyleTable;
                case ConvSection.Entities:
                    // Entities is not stored as a field: it resolves to the block of the current
                    // space via Block.
                    return Block;
                case ConvSection.LTypes:
                    return lineTypeTable;
                case ConvSection.Layers:
                    return layerTable;
                case ConvSection.Styles:
                    return styleTable;
                case ConvSection.VPorts:
                    return vportTable;
                case ConvSection.BlockRecords:
                    return blockRecordTable;
                case ConvSection.MLine:
                    return mlineTable;
                case ConvSection.ImageDefs:
                    return imageDefTable;
                case ConvSection.Layouts:
                    return layoutCollection;
            }
            // Any other value returns null.
            return null;
        }

        /// <summary>
        /// Изменяет значение секции по ее индексу
        /// </summary>
        /// <param name="Index">Индекс секции</param>
        /// <param name="Value">Значение секции</param>
        public void SetSection(ConvSection Index, CADPlotEntity Value)
        {
            // Each value is converted with 'as', so passing an object of the wrong type stores
            // null. ConvSection.Entities has no case and is ignored.
            switch (Index)
            {
                case ConvSection.Tables:
                    tablesSection = Value as CADSection;
                    break;
                case ConvSection.Blocks:
                    blocksSection = Value as CADSection;
                    break;
                case ConvSection.DimStyles:
                    dimStyleTable = Value as CADTable;
                    break;
                case ConvSection.LTypes:
                    lineTypeTable = Value as CADTable;
                    break;
                case ConvSection.Layers:
                    layerTable = Value as CADTable;
                    break;
                case ConvSection.Styles:
                    styleTable = Value as CADTable;
                    break;
                case ConvSection.VPorts:
                    vportTable = Value as CADTable;
                    break;
                case ConvSection.BlockRecords:
                    blockRecordTable = Value as CADTable;
                    break;
                case ConvSection.MLine:
                    mlineTable = Value as CADTable;
                    break;
                case ConvSection.ImageDefs:
                    imageDefTable = Value as CADTable;
                    break;
                case ConvSection.Layouts:
                    layoutCollection = Value as CADLayoutCollection;
                    break;
            }
        }

        internal void ApplyPolylineSplitCounts(CADPolylineBase aentity, int ncount, int cncount)
        {
            // The old counts are kept as divisors, with values below 2 replaced by 47 and 24. The
            // new counts are stored with the same rule and stay in place afterwards, unlike in
            // aga.
            double aaxnumberOfElements = (circlePartsCount < 2) ? 47 : circlePartsCount;
            circlePartsCount = (ncount < 2) ? 47 : ncount;
            double aval = (splinePartsCount < 2) ? 24 : splinePartsCount;
            splinePartsCount = (cncount < 2) ? 24 : cncount;
            // Only unlocked entities that already have result points, fewer than
            // CADConst.MaxPointCountForHatch, are recomputed.
            if (aentity != null && !aentity.IsLocked() && aentity.ResultPoints != null && aentity.ResultPoints.Count < CADConst.MaxPointCountForHatch)
            {
                // Split factors are integer ratios of the requested to the old counts. With an old
                // circle count of 47 and ncount = 94, the factor is 2, and with both spline counts
                // at 24 it is 1.
                aentity.SetSplitFactors((int)(ncount / aaxnumberOfElements), (int)(cncount / aval));
                // Single-arc mode is on only for circles.
                aentity.UseSingleArc = aentity is CADCircle;
                Loads(aentity);
            }
        }


        /// <summary>
        /// Stores the count (values of 1 or less become 24), then reloads splines and external
        /// references in the current space and splines inside every block.
        /// </summary>
        private void SetSplineParts(int value)
        {
            splinePartsCount = value;
            if (splinePartsCount <= 1) splinePartsCount = 24;
            int counts = GetCounts(ConvSection.Entities);
            for (int i = 0; i < counts; i++)
                if (Entities[i] is CADSpline || Entities[i] is CADXRef)
                    Loads(Entities[i]);
            counts = GetCounts(ConvSection.Blocks);
            for (int i = 0; i < counts; i++)
            {
                CADBlock tpBlock = (CADBlock)Blocks[i];
                int blockCount = tpBlock.Count;
                for (int j = 0; j < blockCount; j++)
                {
                    if (tpBlock.Entities[j] is CADSpline)
                        Loads(tpBlock.Entities[j]);
                    else
                        if (tpBlock.Entities[j] is CADXRef && ((CADXRef)tpBlock.Entities[j]).CADImage != null)
                        ((CADXRef)tpBlock.Entities[j]).CADImage.Converter.splinePartsCount = value;
                }
            }
        }

        /// <summary>
        /// Same pass as SetSplineParts, for circles: values of 1 or less become 47, circles and
        /// external references are reloaded, and nested converters get the raw value.
        /// </summary>
        private void SetCircleParts(int value)
        {
            circlePartsCount = value;
            if (circlePartsCount <= 1) circlePartsCount = 47;
            int counts = GetCounts(ConvSection.Entities);
            for (int i = 0; i < counts; i++)
                if (Entities[i] is CADCircle || Entities[i] is CADXRef)
                    Loads(Entities[i]);
            counts = GetCounts(ConvSection.Blocks);
            for (int i = 0; i < counts; i++)
            {
                CADBlock tpBlock = (CADBlock)Blocks[i];
                int blockCount = tpBlock.Count;
                for (int j = 0; j < blockCount; j++)
                {
                    if (tpBlock.Entities[j] is CADCircle)
                        Loads(tpBlock.Entities[j]);
                    else
                        if (tpBlock.Entities[j] is CADXRef && ((CADXRef)tpBlock.Entities[j]).CADImage != null)
                        ((CADXRef)tpBlock.Entities[j]).CADImage.Converter.circlePartsCount = value;
                }
            }
        }

        /// <summary>
        /// Метод вызывается перед вставкой образца блока в чертеж. То есть при добавлении образца блока в слой, объекта типа CADInsert
        /// </summary>
        /// <param name="Sender">Объект, который вызывает событие</param>
        public virtual void OnInsert(object Sender)
        {
            if (OnInsertEvent != null)
                OnInsertEvent(Sender, EventArgs.Empty);
        }


        /// <summary>
        /// Разрешение пути до ссылки
        /// </summary>
        /// <param name="xrefPath">Путь к ссылке</param>
        public virtual void OnResolveXRef(ref string xrefPath)
        {
            // The handler is static and receives the path by reference, so it can rewrite the path
            // before it is used; with no handler the path stays as it is.
            if (OnResolveXRefEvent != null)
                OnResolveXRefEvent(ref xrefPath);
        }

        /// <summary>
        /// Метод вызывается при добавлении объекта типа CADViewport
        /// </summary>
        /// <param name="Sender"></param>
        public virtual void OnViewPort(object Sender)
        {
            if (OnViewPortEvent != null)
                OnViewPortEvent(Sender, EventArgs.Empty);
        }

        /// <summary>
        /// Метод вызывается при добавлении объекта типа CADXRef
        /// </summary>
        /// <param name="Sender"></param>
        public virtual void OnXRef(object Sender)
        {
            if (OnXRefEvent != null)
                OnXRefEvent(Sender, EventArgs.Empty);
        }

        /// <summary>
        /// Перед чтением
        /// </summary>
        /// <param name="Sender"></param>
        public virtual void OnBeforeRead(object Sender)
        {
            if (BeforeReadEvent != null)
                BeforeReadEvent(Sender, EventArgs.Empty);
            // readDone is cleared after the handlers run, so BeforeReadEvent handlers still see
            // the previous state.
            readDone = false;
        }

        /// <summary>
        /// После чтения
        /// </summary>
        /// <param name="Sender"></param>
        public virtual void OnAfterRead(object Sender)
        {
            if (AfterReadEvent != null)
                AfterReadEvent(Sender, EventArgs.Empty);
            // Handlers run before readDone is set and before EnsureDefaultTables, so they see the
            // drawing without the default entries added below.
            readDone = true;
            EnsureDefaultTables();
        }

        internal void EnsureDefaultTables()
        {
            // Makes sure the line type table exists and holds ByLayer, ByBlock and Continuous,
            // adding and loading each one that is missing.
            if (GetSection(ConvSection.LTypes) == null)
                lineTypeTable = new CADTable();
            if (LTypeByName(CADConst.StrByLayer) == null)
            {
                CADLineType aCADLineType = new CADLineType();
                aCADLineType.Name = CADConst.StrByLayer;
                Loads(aCADLineType);
                GetSection(ConvSection.LTypes).AddEntity(aCADLineType);
            }
            if (LTypeByName(CADConst.StrByBlock) == null)
            {
                CADLineType aCADLineType = new CADLineType();
                aCADLineType.Name = CADConst.StrByBlock;
                Loads(aCADLineType);
                GetSection(ConvSection.LTypes).AddEntity(aCADLineType);
            }
            if (LTypeByName(CADConst.StrContinuous) == null)
            {
                CADLineType aCADLineType = new CADLineType();
                aCADLineType.Name = CADConst.StrContinuous;
                Loads(aCADLineType);
                GetSection(ConvSection.LTypes).AddEntity(aCADLineType);
            }
            // These lookups are called for their side effect: StyleByName and DimensionStyleByName
            // create a "STANDARD" entry when none exists.
            StyleByName(CADConst.StrStandart);
            DimensionStyleByName(CADConst.StrStandart);

            //создаем высокоуровневые секции
            for (ConvSection innderSect = ConvSection.Tables; innderSect <= ConvSection.VPorts; innderSect++)
            {
                // Walks the ConvSection values from Tables to VPorts in enum order, skipping
                // Entities because that one is a layout block, not a table.
                if (innderSect != ConvSection.Entities)
                {
                    //создаем секцию
                    if (GetSection(innderSect) == null)
                    {
                        // A missing section is filled with an empty table, and then every section
                        // in the range is passed to Loads.
                        SetSection(innderSect, new CADTable());
                    }
                    //инициализируем секцию
                    if (GetSection(innderSect) != null)
                        Loads(GetSection(innderSect));
                }
            }
        }

        /// <summary>
        /// Вызывается после создания объекта типа CADEntity
        /// </summary>
        /// <param name="Sender">Объект, который вызывает событие</param>
        public virtual void OnCreate(object Sender)
        {
            if (OnCreateEvent != null)
                OnCreateEvent(Sender, EventArgs.Empty);
        }

        internal virtual void OnRead(object Sender)
        {
            if (OnReadEvent != null)
                OnReadEvent(Sender, EventArgs.Empty);
        }


        /// <summary>
        /// Инициализирует таблицы, блоки и чертеж
        /// </summary>
        public virtual void Initialize()
        {
            // New empty sections replace any previous ones before the tables are built under
            // TABLES.
            tablesSection = new CADSection();
            blocksSection = new CADSection();
            mainSection = new CADSection();
            // The tables must be created after tablesSection exists, because each one is added as
            // a child of the TABLES section.
            InitializeSections();
        }

        /// <summary>
        /// Инициализирует главные секции чертежа и делает их доступными для формата
        /// </summary>
        public void InitializeSections()
        {
            //секции
            string[] sections = new string[] { "TABLES", "BLOCKS", "ENTITIES", "LTYPE", "LAYERS", "STYLE", "DIMSTYLE", "BLOCK_RECORD", "VPORTS", "MLINESTYLES" };

            //таблицы
            SetSection(ConvSection.LTypes, (CADGroup)CreateChild((CADEntity)GetSection(ConvSection.Tables), typeof(CADTable)));
            // Each table is created as a child of TABLES; if TABLES refuses the child, CreateChild
            // returns null and the section is set to null.
            SetSection(ConvSection.Layers, (CADGroup)CreateChild((CADEntity)GetSection(ConvSection.Tables), typeof(CADTable)));
            SetSection(ConvSection.Styles, (CADGroup)CreateChild((CADEntity)GetSection(ConvSection.Tables), typeof(CADTable)));
            SetSection(ConvSection.DimStyles, (CADGroup)CreateChild((CADEntity)GetSection(ConvSection.Tables), typeof(CADTable)));
            SetSection(ConvSection.BlockRecords, (CADGroup)CreateChild((CADEntity)GetSection(ConvSection.Tables), typeof(CADTable)));
            SetSection(ConvSection.VPorts, (CADGroup)CreateChild((CADEntity)GetSection(ConvSection.Tables), typeof(CADTable)));
            SetSection(ConvSection.MLine, (CADGroup)CreateChild((CADEntity)GetSection(ConvSection.Tables), typeof(CADTable)));
            // Only TABLES and BLOCKS go into the main section.
            Main.AddEntity(GetSection(ConvSection.Tables));
            Main.AddEntity(GetSection(ConvSection.Blocks));
            // Each section name comes from the sections array at the enum's numeric value, so the
            // array order must match ConvSection from Tables to MLine.
            for (ConvSection sctn = ConvSection.Tables; sctn <= ConvSection.MLine; sctn++)
                if (sctn != ConvSection.Entities)
                    ((CADTable)GetSection(sctn)).Section = sections[(int)sctn];
        }
        private CADEntity CreateChild(CADEntity FOneEntity, Type aconstructor)
        {
            // Creates an instance of the given type; a type that is not a CADEntity, or a child
            // the parent refuses, gives null.
            object anewEntity = Activator.CreateInstance(aconstructor);
            if (anewEntity is CADEntity)
            {
                if (!FOneEntity.AddEntity((CADEntity)anewEntity)) return null;
                return (CADEntity)anewEntity;
            }
            return null;
        }

        /// <summary>
        /// Возвращает коллекцию с именами слоев
        /// </summary>
        /// <param name="S">Коллекция для заполнения</param>
        /// <param name="DoClear">Очистить коллекцию перед заполнением</param>
        /// <param name="IncludeUnused">Включать неиспользуемые слои</param>
        public void GetLayerNames(ArrayList S, bool DoClear, bool IncludeUnused)
        {
            // Any exception is swallowed, so S may hold only the names collected before the
            // failure.
            try
            {
                if (DoClear) S.Clear();
                CADLayer aLayer;
                int count = GetCounts(ConvSection.Layers);
                for (int i = 0; i < count; i++)
                {
                    aLayer = (CADLayer)layerTable.Entities[i];
                    // Unused layers are skipped unless IncludeUnused is set; names are added in
                    // table order.
                    if (IncludeUnused || aLayer.Used)
                        S.Add(aLayer.Name);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Возвращает по имени слой
        /// </summary>
        /// <param name="AName">Имя слоя</param>
        /// <returns>Если слой не найден, то он создается</returns>
        public CADLayer LayerByName(string AName)
        {
            // Creates the layer table if it is missing, then looks the layer up by upper-cased
            // name.
            if (layerTable == null)
                layerTable = new CADTable();
            CADEntity tpEntity = null;
            //используется хэш таблица
            if (!layerTable.HandlesMap.TryGetValue(AName.ToUpper(), out tpEntity))
            {
                // A missing layer is created with the name exactly as given and added to the
                // table, so this method never returns null for a found-or-new layer of the right
                // type.
                CADLayer lres = new CADLayer();
                lres.Name = AName;
                layerTable.AddEntity(lres);
                return lres;
            }
            else
            {
                return tpEntity as CADLayer;
            }
        }

        /// <summary>
        /// Возвращает по имени стиль текста
        /// </summary>
        /// <param name="aName">Имя стиля текста</param>
        /// <returns>Если стиль текста отсутствует, то он создается</returns>
        public CADStyle StyleByName(string aName)
        {
            // An empty name means the standard style.
            if (aName == string.Empty) aName = CADConst.StrStandart;
            if (styleTable == null)
                styleTable = new CADTable();
            CADEntity tpEntity = null;
            if (!styleTable.HandlesMap.TryGetValue(aName.ToUpper(), out tpEntity))
            {
                CADStyle lres = new CADStyle();
                lres.Name = aName;
                // A new style gets the format's default font and is loaded before it is added to
                // the table.
                lres.PrimaryFont = DefaultFontName;
                Loads(lres);
                styleTable.AddEntity(lres);
                return lres;
            }
            else
            {
                return tpEntity as CADStyle;
            }
        }

        //В каждом формате переопределяется данное поле
        internal virtual string DefaultFontName
        {
            // Value used by StyleByName as the primary font of styles it creates.
            get { return "txt"; }
        }


        /// <summary>
        /// Позволяет работать с элементами одного интерфейса
        /// </summary>
        /// <param name="convProc">Метод, в котором описываются действия применительно к какомуто объекту чертежа</param>
        /// <param name="finishProc">Метод, в котором описываются действия, которые необходимо произвести после того, как прочитан весь интерфейс</param>
        /// <param name="Params">Параметры для обработки и выполнения операций</param>
        [System.Obsolete("Converter.Iterate is obsolete. Please use iterate layouts CADImport.CADLayout.CADIterate instead.", false)]
        public void Iterate(CADEntityProc convProc, CADEntityProc finishProc, CADIterate Params)
        {
            // The supplied parameters become the converter's own, and their insert, colour and
            // scale fields are reset before the current space's block is walked.
            iterateParams = Params;
            Params.insert = null;
            Params.color = CADConst.clByLayer;
            Params.xScale = 0;
            Params.yScale = 0;
            Block.Iterate(this, convProc, finishProc);
        }

        internal void RaiseEvent(EventHandler acad)
        {
            // Invokes the handler directly, so acad must not be null.
            acad(this, EventArgs.Empty);
        }

        /// <summary>
        /// Позволяет быстро преобразовать целое число (из DWG) в цвет объекта (из Windows)
        /// </summary>
        /// <param name="Value">Число, содержащее нужный цвет в 16-ном виде</param>
        /// <returns>Объект типа System.Drawing.Color (Windows) с заданным цветом</returns>
        public static Color IntToColor(int Value)
        {
            return CADConst.IntToArgb(Value);
        }

        /// <summary>
        /// Вызывает метод Loaded
        /// </summary>
        /// <param name="E">Объект, которому необходим вызов метода Loaded</param>
        public void Loads(CADEntity E)
        {
            // Any exception thrown by Loaded is discarded, so a failed load leaves the entity as
            // it was with no sign to the caller.
            try
            {
                E.Loaded(this);
            }
            catch
            { }
        }

        internal string GetBlockRecordName(ulong H)
        {
            // Looks the block record up by handle and returns its upper-cased name, or an empty
            // string when there is no table or no record.
            if (blockRecordTable == null) return string.Empty;
            CADBlockRecord cADBlockRecord = (CADBlockRecord)blockRecordTable.Entities[H];
            if (cADBlockRecord != null) return cADBlockRecord.Name.ToUpper();
            return string.Empty;
        }

        internal void InsertLayoutFirst(CADLayout aRecord)
        {
            // The current first layout is removed from the list before the new one is inserted, so
            // the count stays the same; HandlesMap is not touched.
            if (layoutCollection.Count != 0)
                RemoveFirstLayout();
            layoutCollection.Entities.Insert(0, aRecord);
        }

        private void RemoveFirstLayout()
        {
            if (layoutCollection.Count > 0)
                layoutCollection.Entities.RemoveAt(0);
        }
        private void RemoveSecondLayout()
        {
            if (layoutCollection.Count > 1)
            {
                // The layout at index 1 is removed from both the name map and the list.
                layoutCollection.HandlesMap.Remove(layoutCollection[1].Name.ToUpper());
                layoutCollection.Entities.RemoveAt(1);
            }
        }

        /// <summary>
        /// Вычисляет границы всех интерфейсов чертежа и удаляет пустые интерфейсы
        /// </summary>
        public void DoExtents()
        {
            // The view matrix is refreshed first, and extentsBusy stays true while each layout is
            // loaded.
            UpdateViewTwistMatrix();
            extentsBusy = true;
            for (int i = 0; i < LayoutsCount; i++)
                Loads(Layouts[i]);
            // The paper layout (index 1) is dropped too when its box is still a bad rect after
            // loading.
            if (LayoutsCount > 1 && Layouts[1] != null)
                CleaningLayouts(DRect.IsBadRect(Layouts[1].LayoutBox));
            extentsBusy = false;
            extentsDone = true;
        }

        /// <summary>
        /// Выполняется анализ данных интерфейса для удаления лишних
        /// </summary>
        /// <param name="ADeletePSpace">Если параметр равен True, то удаляется интерфейс PSPACE</param>
        public void CleaningLayouts(bool ADeletePSpace)
        {
            // Layouts 0 and 1 are never removed here. From index 2 on, every layout with a bad box
            // is removed from the map and the list.
            int i = 2;
            int last = layoutCollection.Count - 1;
            // After a removal i is not advanced, because the next layout has moved into slot i.
            // For [model, paper, A (bad), B, C (bad)], A and C go and B stays at index 2.
            while (i <= last)
            {
                if (DRect.IsBadRect(layoutCollection[i].Box))
                {
                    layoutCollection.HandlesMap.Remove(layoutCollection[i].Name.ToUpper());
                    layoutCollection.Entities.RemoveAt(i);
                    last = layoutCollection.Count - 1;
                }
                else
                    i++;
            }
            // The paper layout goes only when the caller asks.
            if (ADeletePSpace) RemoveSecondLayout();
        }

        /// <summary>
        /// Возвращает по имени объект типа SGLines
        /// </summary>
        /// <param name="AName"></param>
        /// <returns></returns>
        public SGLines LinesByName(string AName)
        {
            CADLineType ltyp = LTypeByName(AName);
            if (ltyp == null)
                return null;
            else
                return ltyp.Lines;
        }

        /// <summary>
        /// Возвращает объект типа CADStyle по имени основного шрифта
        /// </summary>
        /// <param name="aName">Имя шрифта</param>
        /// <returns>Объект типа CADStyle. Если стиль не найден, то возвращается значение Null.</returns>
        public CADStyle StyleByPrimaryFont(string aName)
        {
            CADStyle Result = null;
            // An empty name or an empty style map gives null; styleTable must exist.
            if (aName != string.Empty && styleTable.HandlesMap.Count > 0)
            {
                CADStyle aStyle;
                for (int i = 0; i < styleTable.Count; i++)
                {
                    aStyle = styleTable.Entities[i] as CADStyle;
                    // Linear scan with a case-insensitive comparison of primary fonts; the first
                    // match wins.
                    if (aStyle != null && aStyle.PrimaryFont.ToUpper() == aName.ToUpper())
                    {
                        Result = aStyle;
                        break;
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Возвращает по имени объект типа CADLType
        /// </summary>
        /// <param name="AName">Имя</param>
        /// <returns>Объект типа CADLType</returns>
        public CADLineType LTypeByName(string AName)
        {
            //конвертер чистый
            if (lineTypeTable == null) return null;
            // Null or empty names are treated as "ByLayer"; unlike LayerByName, a missing line
            // type is not created.
            if (string.IsNullOrEmpty(AName))
                AName = "ByLayer";
            CADEntity ent = null;
            lineTypeTable.HandlesMap.TryGetValue(AName.ToUpper(), out ent);
            return ent as CADLineType;
        }

        /// <summary>
        /// Возвращает размерный стиль по имени
        /// </summary>
        /// <param name="AName">Имя размерного стиля</param>
        /// <returns>Объект типа CADDimStyle</returns>
        public CADDimensionStyle DimensionStyleByName(string AName)
        {
            //Если таблицы нет, то создаем ее вручную
            if (dimStyleTable == null)
            {
                // The new table is added straight to the TABLES section's entity list.
                CADTable aCADTable = new CADTable();
                tablesSection.Entities.Add(aCADTable);
                dimStyleTable = aCADTable;
            }
            CADEntity ent = null;
            //используется хэш таблица
            if (!dimStyleTable.HandlesMap.TryGetValue(AName.ToUpper(), out ent))
            {
                // A missing dimension style is created with the given name, loaded and added, so
                // the caller always gets a style.
                CADDimensionStyle lres = new CADDimensionStyle();
                lres.Name = AName;
                Loads(lres);
                dimStyleTable.AddEntity(lres);
                return lres;
            }
            else
            {
                return ent as CADDimensionStyle;
            }
        }

        /// <summary>
        /// Добавляет интерфейс в чертеж. Это функция добавляет все объекты, содержащиеся в интерфейсе, в текущий интерфейс по умолчанию.
        /// </summary>
        /// <param name="ACADImage">Объект CADImage, который необходимо добавить из файла типа DWG</param>
        /// <param name="AName">Имя интерфейса</param>
        public void AddDrawingLayout(object ACADImage, string AName)
        {
            CADLayout aCADLayout = new CADLayout();
            // OnCreate runs before the name and image are set, so handlers see an empty layout.
            OnCreate(aCADLayout);
            aCADLayout.Name = AName;
            aCADLayout.ImageObject = ACADImage;
            Loads(aCADLayout);
            layoutCollection.Entities.Add(aCADLayout);
        }

        /// <summary>
        /// Добавляет интерфейс в коллекцию интерфейсов
        /// </summary>
        /// <param name="layout">Добавляемый интерфейс</param>
        public void AddLayout(CADLayout layout)
        {
            // The layout is attached to this converter and appended after the existing ones.
            layout.Converter = this;
            layoutCollection.Entities.Add(layout);
        }

        /// <summary>
        /// Преобразует объект внешней ссылки в блок с определенным путем и добавляет его в секцию с блоками
        /// </summary>
        /// <param name="ACADFile">Объект, который необходимо добавить</param>
        /// <param name="AName">Имя объекта</param>
        /// <param name="APos">Координаты вставки объекта</param>
        /// <param name="AScale">Масштаб объекта</param>
        /// <param name="Rotation">Угол поворота объекта</param>
        /// <returns></returns>
        private CADInsert AddXRefs(CADImage ACADFile, string AName, DPoint APos, DPoint AScale, float Rotation)
        {
            // The block name is the file name without folder and extension: for "C:\dir\part.dwg",
            // the last '\' is at 6 and the last '.' at 11, giving Substring(7, 4) = "part". This
            // runs outside the try block, and AName needs a '.' after its last '\'.
            string fn = AName.Substring(AName.LastIndexOf('\\') + 1, AName.LastIndexOf('.') - AName.LastIndexOf('\\') - 1);
            CADInsert aCADInsert = new CADInsert();
            // The insert takes the first layer of the table, or layer "0" created on demand when
            // the table is empty or missing.
            try
            {
                //Определяем, какого типа слой нужно добавить
                if (layerTable != null && GetCounts(ConvSection.Layers) > 0)
                    aCADInsert.Layer = (CADLayer)Layers[0];
                else
                    aCADInsert.Layer = LayerByName("0");
                //Заполняем секцию
                aCADInsert.Position = APos;
                aCADInsert.ScaleFactor = AScale;
                aCADInsert.Rotation = Rotation;
                // A new block holds the external reference and records its full path.
                aCADInsert.Block = new CADBlock();
                aCADInsert.Block.Layer = aCADInsert.Layer;
                aCADInsert.Block.Name = fn;
                aCADInsert.Block.XrefPath = AName;
                aCADInsert.Block.Flags = 4;
                OnCreate(aCADInsert);
                OnCreate(aCADInsert.Block);
                // The block goes into the BLOCKS section before its external reference entity is
                // built.
                blocksSection.AddEntity(aCADInsert.Block);
                //Создаем новый объект, в который будем записывать данные о внешних ссылках
                CADXRef aCADXref = new CADXRef();
                // The external reference is bound to this converter and to the loaded image before
                // Loads, and only then attached to the block.
                aCADXref.Converter = this;
                aCADXref.Layer = aCADInsert.Block.Layer;
                OnCreate(aCADXref);
                aCADXref.CADImage = ACADFile;
                aCADXref.Name = fn;
                Loads(aCADXref);
                aCADInsert.Block.XRef = aCADXref;
                aCADInsert.Block.AddEntity(aCADXref);
                // The block is loaded before the insert that refers to it.
                Loads(aCADInsert.Block);
                Loads(aCADInsert);

                //Слои внешней ссылки переносятся в блок
                ACADFile.Converter.ApplyLayersTo(this, aCADInsert.Block);
            }
            catch
            {
                // On any failure the insert is disposed and null is returned; callers then add
                // nothing.
                CADConst.DisposeObject(aCADInsert);
                aCADInsert = null;
            }
            return aCADInsert;
        }

        /// <summary>
        /// Метод добавляет блок внешней ссылки в чертеж
        /// </summary>
        /// <param name="ACADFile">Имя файла ссылки</param>
        /// <param name="AName">Имя файла ссылки (можно задавать и полный путь)</param>
        /// <param name="APos">Позиция вставки</param>
        /// <param name="AScale">Масштаб объекта</param>
        /// <param name="Rotation">Угол поворота</param>
        public void AddXRef(CADImage ACADFile, string AName, DPoint APos, DPoint AScale, float Rotation)
        {
            CADInsert lCADInsert = AddXRefs(ACADFile, AName, APos, AScale, Rotation);
            // The insert goes into the current space's block only if it was built.
            if (lCADInsert != null) Block.AddEntity(lCADInsert);
        }

        /// <summary>
        /// Функция работает также как и AddXRef, только различие состоит в том, что
        /// внешняя ссылка добавляется в определенный интерфейс
        /// </summary>
        /// <param name="ACADFile"></param>
        /// <param name="AName"></param>
        /// <param name="APos">Координата вставки объекта</param>
        /// <param name="AScale"></param>
        /// <param name="Rotation"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        public CADInsert AddXRefEx(CADImage ACADFile, string AName,
            DPoint APos, DPoint AScale, float Rotation, CADLayout layout)
        {
            CADInsert aCADInsert = AddXRefs(ACADFile, AName, APos, AScale, Rotation);
            if (aCADInsert != null)
            {
                //Следует заметить, что для корректного отображения объекта требуется 
                //вызов метода Loaded
                layout.PaperSpaceBlock.HasCondensibleGeometry = false;
                // HasCondensibleGeometry is cleared before the insert is added. The block is then
                // reloaded, and its box becomes the layout's box.
                layout.PaperSpaceBlock.AddEntity(aCADInsert);
                Loads(layout.PaperSpaceBlock);
                //Результат вызова обработчика Loaded помещаются в структуру DRect 
                layout.LayoutBox = layout.PaperSpaceBlock.Box;
            }
            return aCADInsert;
        }

        /// <summary>
        /// Выполняется сортировка объектов блоков согласно таблицам сортировки
        /// </summary>
        public void SortEntities()
        {
            string name = string.Empty;
            CADBlock ABlock = null;
            // Each sort table finds its target block through its owner handle's block record name:
            // the model or paper space name maps to layout 0 or 1, any other name to a block from
            // BLOCKS.
            if (sortTables != null && sortTables.Count > 0)
            {
                for (int i = 0; i < sortTables.Count; i++)
                {
                    name = GetBlockRecordName(sortTables[i].OwnerHandle);

                    if (name.Length > 0)
                    {
                        ABlock = null;
                        if (name == CADConst.StrSPACE)
                        {
                            if (layoutCollection != null && layoutCollection.Count > 0)
                                ABlock = layoutCollection[0].PaperSpaceBlock;
                        }
                        else if (name == CADConst.StrPSPACE)
                        {
                            if (layoutCollection != null && layoutCollection.Count > 1)
                                ABlock = layoutCollection[1].PaperSpaceBlock;
                        }
                        else
                            ABlock = BlockByName(name);
                    }
                    // Sorting runs only on blocks with at least two entities.
                    if (ABlock != null && ABlock.Entities != null && ABlock.Entities.Count > 1)
                        sortTables[i].ApplyTo(ABlock.Entities);
                }
            }
        }


        private void EraseEntityGeometry()
        {
            // Calls DoErase on every layout in list order.
            for (int i = 0; i < layoutCollection.Count; i++)
                // Стираем геометрию
                layoutCollection[i].DoErase();
        }

        private void PruneDictionaries()
        {
            List<ulong> aaluh;
            // Handles counted as existing: every key of entityByHandle plus the object handles of
            // layouts, multiline styles and image definitions.
            aaluh = new List<ulong>(entityByHandle.Keys);
            foreach (CADEntity i in GetSection(ConvSection.Layouts).Entities)
                aaluh.Add(i.ObjectHandle);
            foreach (CADEntity i in GetSection(ConvSection.MLine).Entities)
                aaluh.Add(i.ObjectHandle);
            foreach (CADEntity i in GetSection(ConvSection.ImageDefs).Entities)
                aaluh.Add(i.ObjectHandle);
            foreach (KeyValuePair<ulong, HandledObject> i in entityByHandle)
            {
                EntityRecord dictMember = (object)i.Value as EntityRecord;
                if (dictMember != null)
                {
                    int j = dictMember.Items.Count;
                    // Items are walked from the end so that RemoveAt does not shift items not yet
                    // visited.
                    while ((j -= 1) >= 0)
                    {
                        // An "ACDB_RECOMPOSE_DATA" item whose target exists gets each recompose
                        // handle added to that target's XData under code 330.
                        if (dictMember.Items[j].Name == "ACDB_RECOMPOSE_DATA" && entityByHandle.ContainsKey(dictMember.Items[j].Handle))
                        {
                            HandledObject obj = entityByHandle[dictMember.Items[j].Handle];
                            foreach (ulong iii in recomposeHandles)
                                obj.XData.Add(new KeyValuePair<int, object>(330, iii));
                        }

                        // Items pointing at a handle not in the list are dropped from the
                        // dictionary.
                        if (!aaluh.Contains(dictMember.Items[j].Handle))
                        {
                            //удаляем, если объект, на который ссылается запись, отсутствует
                            dictMember.Items.RemoveAt(j);
                        }
                    }
                }
            }
        }

        internal void FinalizeEntities()
        {
            // Sorting comes before geometry is erased, and dictionaries are pruned last.
            SortEntities();
            EraseEntityGeometry();
            PruneDictionaries();
        }

        internal CADMatrix GetLayoutMatrix(CADLayout alayout)
        {
            DPoint aorigin, aend, aend0;
            DPoint aend1 = new DPoint(0.0, 0.0, 0.0);
            // The model layout uses the header UCS, or the active viewport's UCS when that
            // viewport has UCSVP set; reading ActiveVPort may create it.
            if (alayout.IsModel)
            {
                if (!ActiveVPort.UCSVP)
                {
                    aorigin = headerVars.UCSORG;
                    aend = headerVars.UCSXDir;
                    aend0 = headerVars.UCSYDir;
                }
                else
                {
                    aorigin = ActiveVPort.UCSOrigin;
                    aend = ActiveVPort.UCSXDir;
                    aend0 = ActiveVPort.UCSYDir;
                }
            }
            else
            {
                // Other layouts use the world axes at the origin.
                aorigin = new DPoint(0, 0, 0);
                aend = new DPoint(1.0, 0, 0);
                aend0 = new DPoint(0, 1.0, 0);
            }
            // aend1 is only an output slot for the computed Z axis.
            return ExtrusionAxis(ref aorigin, ref aend, ref aend0, ref aend1);
        }
        private DPoint Cross(DPoint AOne, DPoint ATwo)
        {
            // Standard cross product: (1,0,0) × (0,1,0) gives (0,0,1).
            return new DPoint((AOne.Y * ATwo.Z) - (AOne.Z * ATwo.Y), (ATwo.X * AOne.Z) - (AOne.X * ATwo.Z), (AOne.X * ATwo.Y) - (ATwo.X * AOne.Y));
        }
        private CADMatrix ExtrusionAxis(ref DPoint aorigin, ref DPoint aend, ref DPoint aendX, ref DPoint aendZ)
        {
            CADMatrix Result = default(CADMatrix);
            // The Z axis is X × Y and is written back through aendZ.
            aendZ = Cross(aend, aendX);
            for (int i = 0; i <= 2; i++)
            {
                // Rows 0–2 hold the X, Y and Z axes; row 3 is zeroed so the next step maps the
                // origin through the axes alone.
                Result[0, i] = aend[i];
                Result[1, i] = aendX[i];
                Result[2, i] = aendZ[i];
                Result[3, i] = 0.0;
            }
            aorigin = Result.PtXMat(aorigin);
            // The translation row is the negated, axis-mapped origin, so a UCS origin at the world
            // origin gives a zero translation.
            for (int i = 0; i <= 2; i++)
                Result[3, i] = -aorigin[i];
            return Result;
        }



        internal void ApplyLayersTo(CADConverter convtrg, CADBlock Block)
        {
            // Copies each layer of this converter into the target block, named with the block name
            // and "|" as prefix; layerTable must exist.
            for (int i = 0; i < layerTable.Count; i++)
                Block.AddXRefLayer(convtrg, layerTable.Entities[i] as CADLayer, Block.Name + "|", this);
        }

        /// <summary>
        /// Деинициализация конвертера
        /// </summary>
        public virtual void Dispose()
        {
            // Releases all sections and tables. headerVars is kept, and entityHolder is dropped.
            DeAllocation();
            entityHolder = null;
        }

        internal ulong NextHandle(ulong aPredefinedHandle)
        {
            // Returns the given handle and raises MaxHandle to it if needed; 0 returns MaxHandle +
            // 1 and stores it, just as SetHandle does for entities.
            ulong lres = aPredefinedHandle;
            if (lres == 0)
            {
                ulong n = MaxHandle + 1;
                MaxHandle = n;
                lres = n;
            }
            else
                if (MaxHandle < aPredefinedHandle) MaxHandle = aPredefinedHandle;
            return lres;
        }
    }
}
