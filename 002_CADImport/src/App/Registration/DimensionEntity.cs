/*
 * Exposes a dimension entity to a property grid: its text, its color and its first point. Text and
 * color are pushed into the entities of the dimension's block, and each one is passed to
 * cadImage.abo.Loads. The control point follows the same Point3D-with-change-event path as the
 * other wrappers and ends in ApplyChanges.
 */
using System.Windows.Forms;
using System.ComponentModel;
using CADImport.FaceModule;
using CADImport;
using System.Drawing;

namespace App.Registration
{
    class DimensionEntity : EntityProperties //CADDimension Class
    {

        Point3D m_control;
        [Description("Gets or sets a text of a dimension.")]
        [Category("Text")]
        public virtual string Contents
        {
            // Returns the text of the first CADMText found in the block's aik list. It returns an
            // empty string when there is no block or no such entity.
            get
            {
                CADDimension dim = (entity as CADDimension);
                if (dim.Block == null) return string.Empty;
                CADEntity ent;
                for (int i = 0; i < dim.Block.aik.Count; i++)
                {
                    ent = dim.Block.aik[i];
                    if (ent is CADMText) return (ent as CADMText).Text;
                }
                return string.Empty;
            }
            // Only the first CADMText is changed. After loading it, GetExtents recomputes the
            // drawing bounds and the loop returns at once. Without a block, or without any
            // CADMText, nothing changes.
            set
            {
                CADDimension dim = (entity as CADDimension);
                if (dim.Block == null) return;
                CADEntity ent;
                CADMText mtext;
                for (int i = 0; i < dim.Block.aik.Count; i++)
                {
                    ent = dim.Block.aik[i];
                    if (ent is CADMText)
                    {
                        mtext = (ent as CADMText);
                        mtext.Text = value;
                        cadImage.abo.Loads(mtext);
                        cadImage.GetExtents();
                        return;
                    }
                }
            }
        }

        [Description("Gets or sets a color of an entity.")]
        [Category("Common")]
        public override Color Color
        {
            // Read through the base getter, so ByLayer and none resolve to the layer or default
            // color.
            get
            {
                return base.Color;
            }
            // Sets the dimension's own color, then repaints each entity of its block with the same
            // value and loads it. This path does not go through ApplyChanges.
            set
            {
                CADDimension dim = (entity as CADDimension);
                dim.Color = value;
                if (dim.Block == null) return;
                CADEntity ent;
                for (int i = 0; i < dim.Block.Count; i++)
                {
                    ent = dim.Block.aik[i];
                    ent.Color = value;
                    cadImage.abo.Loads(ent);
                }
            }
        }

        internal DimensionEntity(CADDimension ent)
            : base(ent)
        {
        }

        /// <summary>
        /// Wraps First_point in a rounded Point3D whose change event writes back through
        /// ControlChange.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            m_control = new Point3D(((CADDimension)entity).First_point);

            m_control.RoundCoordinates();
            m_control.ChangeValue += new PointValueChange(ControlChange);
        }

        private void ControlChange(Point3D p)
        {
            ((CADDimension)entity).First_point = new DPoint(p.X, p.Y, p.Z);
            ApplyChanges();
        }

        [Description("Gets or sets a control point of the dimension.")]
        [Category("Geometry")]
        public Point3D Control_point
        {
            get { return m_control; }
            // Copies the coordinates into the held point, then writes them through to the entity.
            set
            {
                m_control.X = value.X;
                m_control.Y = value.Y;
                m_control.Z = value.Z;
                ControlChange(value);
            }
        }
    }
}
