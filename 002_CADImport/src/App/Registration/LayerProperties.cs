using System.ComponentModel;
using CADImport;

namespace App.Registration
{
    /// <summary>
    /// Wraps a CADLayer. Members that do not apply to a layer are overridden.
    /// </summary>
    internal class LayerProperties : EntityProperties
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LayerProperties"/> class.
        /// </summary>
        /// <param name="layer">The layer.</param>
        internal LayerProperties(CADLayer layer)
            : base(layer)
        {
        }

        /// <summary>
        /// Gets a name of the linetype for this layer.
        /// </summary>
        /// <value>The name of the linetype.</value>
        [Description("Gets a name of the linetype for this layer.")]
        [Category("Common")]
        public override string Line_type
        {
            get
            {
                // A layer with no linetype shows an empty name.
                if (entity.LineType == null)
                {
                    return "";
                }
                else
                {
                    return entity.LineType.Name;
                }
            }
            // Assignments have no effect.
            set
            {
            }
        }

        /// <summary>
        /// Hidden from the property grid and always reads as empty.
        /// </summary>
        [Browsable(false)]
        public override string Layer
        {
            get
            {
                return string.Empty;
            }
        }
    }
}
