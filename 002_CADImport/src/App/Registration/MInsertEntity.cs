/*
 * Extends the insert wrapper for a multiple insert, adding read-only column and row counts and an
 * angle override. The override repeats the base rotation of attributes about the insertion point,
 * with the entity cast to CADMInsert.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using CADImport.FaceModule;
using CADImport;

namespace App.Registration
{
	class MInsertEntity : InsertEntity //CADMInsert Class
	{

		private ushort m_numCols;
		private ushort m_numRows;
		private double m_colSpace;
		private double m_rowSpace;
		private double m_angle;

        [Description("Gets or sets a column number of the minsert.")]
        [Category("Geometry")]
        public ushort NumCols
        {
            // Read straight from the entity; there is no setter.
            get { return ((CADMInsert)entity).NumCols; }
        }
        [Description("Gets or sets a rows number of the minsert.")]
        [Category("Geometry")]
        public ushort NumRows
        {
            get { return ((CADMInsert)entity).NumRows; }
        }
        [Description("Gets or sets an angle of the minsert.")]
        [Category("Geometry")]
        public override float Angle
        {
            get
            {
                CADMInsert ins = ((CADMInsert)entity);
                return RoundFloat(ins.Angle);
            }
            // Follows the same steps as the base setter: the delta is taken before Of_angle, then
            // each attribute is rotated about First_point. Because of the cast, a wrapped entity
            // that is not a CADMInsert throws InvalidCastException here.
            set
            {
                CADMInsert ent = ((CADMInsert)entity);
                CADAttrib att;
                float delta = value - ent.Angle;
                ent.Of_angle(value);
                ApplyChanges();
                for (int j = 0; j < ent.Attribs.Count; j++)
                {
                    att = (CADAttrib)ent.Attribs[j];
                    att.First_angle += delta;
                    att.First_point = OffsetPoint(att.First_point, ent.First_point, false);
                    att.First_point = RotatePoint(att.First_point, delta);
                    att.First_point = OffsetPoint(att.First_point, ent.First_point, true);
                    if (att.HasSecond)
                    {
                        att.Second_point = OffsetPoint(att.Second_point, ent.First_point, false);
                        att.Second_point = RotatePoint(att.Second_point, delta);
                        att.Second_point = OffsetPoint(att.Second_point, ent.First_point, true);
                    }
                    cadImage.Converter.Loads(att);
                }
            }
        }

        /// <summary>
        /// Passes the entity up, so base construction runs Initialize and builds the location and
        /// scale wrappers.
        /// </summary>
        internal MInsertEntity(CADMInsert ent)
            : base(ent)
        {
        }
	}
}
