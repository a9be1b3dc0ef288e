/*
 * Gives the base converter the shared ObjEntity.LayersList as its allowed values.
 */
using System.Collections;

namespace CADImport
{
    /// <summary>
    /// Имена слоев чертежа
    /// </summary>
    public class LayerConverter : NameListConverter
    {
        /// <summary>
        /// If the list is null, the base converter shows an empty list.
        /// </summary>
        protected override ICollection Names
        {
            get { return ObjEntity.LayersList; }
        }
    }
}
