/*
 * Exposes a block insert to a property grid: location, scale, rotation, block name and attribute
 * texts. Location and scale are Point3D wrappers whose change events write back to the entity.
 * Moving or rotating the insert also moves or rotates each attribute, so the labels stay with the
 * block. Attribute edits are added, overwritten or trimmed in place, and each is passed to a Loads
 * call before ApplyChanges reloads or reverts the entity and rebuilds the wrappers.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using CADImport.FaceModule;
using CADImport;

namespace App.Registration
{
    class InsertEntity : EntityProperties //CADInsert Class
    {
        /// <summary>
        /// Rounded copy of First_point, replaced on every Initialize.
        /// </summary>
        internal Point3D locationPoint;
        /// <summary>
        /// Rounded copy of the Scale factors, held as a point.
        /// </summary>
        internal Point3D scalePoint;

        [Description("Gets or sets attributes for the insert.")]
        [Category("Specific")]
        public virtual string[] Attribs
        {
            // Returns each attribute's Text in order. It returns null when the entity is not a
            // CADInsert or has no attribute list.
            get
            {
                CADInsert ins = (entity as CADInsert);
                if (ins == null) return null;
                if (ins.Attribs == null) return null;
                int count = ins.Attribs.Count;
                string[] strs = new string[count];
                for (int i = 0; i < count; i++)
                {
                    strs[i] = (ins.Attribs[i] as CADAttrib).Text;
                }
                return strs;
            }
            // Existing attributes get the new Value. Entries past the current count become new
            // visible CADAttribs with their Text set, and are appended. Example: with three
            // attributes and a one-string value, the first is updated and the loop below removes
            // the other two.
            set
            {
                CADInsert ins = (entity as CADInsert);
                if (ins == null) return;
                if (ins.Attribs == null) return;
                CADAttrib att;
                for (int i = 0; i < value.Length; i++)
                {
                    if (i < ins.Attribs.Count)
                    {
                        att = (ins.Attribs[i] as CADAttrib);
                        att.Value = value[i];
                        cadImage.abo.Loads(att);
                    }
                    else
                    {
                        att = new CADAttrib();
                        att.Visible = true;
                        att.Text = value[i];
                        cadImage.abo.Loads(att);
                        ins.Attribs.Add(att);
                    }
                }
                // Attribs is re-read on each pass and RemoveAt shrinks the list, so the loop stops
                // as soon as the counts match.
                while (value.Length < Attribs.Length)
                {
                    ins.Attribs.RemoveAt(ins.Attribs.Count - 1);
                }
                ApplyChanges();
                cadImage.GetExtents();
            }
        }

        internal InsertEntity(CADInsert ent)
            : base(ent)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            locationPoint = new Point3D(((CADInsert)entity).First_point);

            locationPoint.RoundCoordinates();
            locationPoint.ChangeValue += new PointValueChange(PointChange);

            scalePoint = new Point3D(((CADInsert)entity).Scale);
            scalePoint.RoundCoordinates();
            scalePoint.ChangeValue += new PointValueChange(ScaleChange);
        }
        /// <summary>
        /// Moves the insert and carries its attributes along by the same offset.
        /// </summary>
        private void PointChange(Point3D p)
        {
            CADInsert sNew = (entity as CADInsert);

            // The offsets are old minus new, so they must be taken before First_point is
            // overwritten. Example: moving from (10,0,0) to (12,0,0) gives _dx = -2, so an
            // attribute at (11,1,0) ends at (13,1,0).
            double _dx = sNew.First_point.X - p.X;
            double _dy = sNew.First_point.Y - p.Y;
            double _dz = sNew.First_point.Z - p.Z;
            sNew.First_point = new DPoint(p.X, p.Y, p.Z);

            CADAttrib att;
            for (int i = 0; i < sNew.Attribs.Count; i++)
            {
                att = (CADAttrib)sNew.Attribs[i];
                // Both attribute points shift by the same amount, so their alignment stays intact.
                att.Point = new DPoint(att.Point.X - _dx, att.Point.Y - _dy, att.Point.Z - _dz);
                att.Point1 = new DPoint(att.Point1.X - _dx, att.Point1.Y - _dy, att.Point1.Z - _dz);
                cadImage.Converter.Loads(att);
            }
            ApplyChanges();
        }
        private void ScaleChange(Point3D p)
        {
            ((CADInsert)entity).Scale = new DPoint(p.X, p.Y, p.Z);
            ApplyChanges();
        }

        [Description("Gets or sets a location point of the insert.")]
        [Category("Geometry")]
        public Point3D Location
        {
            get { return locationPoint; }
            set
            {
                locationPoint.X = value.X;
                locationPoint.Y = value.Y;
                locationPoint.Z = value.Z;
                PointChange(value);
            }
        }
        [Description("Gets or sets a scale point of the insert.")]
        [Category("Geometry")]
        public Point3D Scale
        {
            get { return scalePoint; }
            set
            {
                scalePoint.X = value.X;
                scalePoint.Y = value.Y;
                scalePoint.Z = value.Z;
                ScaleChange(value);
            }
        }
        [Description("Gets or sets an angle of the insert.")]
        [Category("Geometry")]
        public virtual float Angle
        {
            get
            {
                CADInsert ins = ((CADInsert)entity);
                return RoundFloat(ins.Angle);
            }
            // Rotates the insert and turns each attribute about the insert's location by the
            // change in angle.
            set
            {
                CADInsert ent = ((CADInsert)entity);
                CADAttrib att;
                // The delta is taken from the old angle before Of_angle changes it; going from 30
                // to 45 gives 15.
                float delta = value - ent.Angle;
                ent.Of_angle(value);
                ApplyChanges();
                for (int j = 0; j < ent.Attribs.Count; j++)
                {
                    att = (CADAttrib)ent.Attribs[j];
                    att.First_angle += delta;
                    // Translates so the insertion point is the origin, rotates, then translates
                    // back. This makes the attribute swing around the insert rather than around
                    // the drawing origin.
                    att.First_point = OffsetPoint(att.First_point, ent.First_point, false);
                    att.First_point = RotatePoint(att.First_point, delta);
                    att.First_point = OffsetPoint(att.First_point, ent.First_point, true);
                    // Second_point is moved only when the attribute reports that it has one.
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
        /// Adds p2 to p1 when Add is true and subtracts it otherwise. It is used as a matched pair
        /// around a rotation.
        /// </summary>
        protected DPoint OffsetPoint(DPoint p1, DPoint p2, bool Add)
        {
            if (Add) return new DPoint(p1.X + p2.X, p1.Y + p2.Y, p1.Z + p2.Z);
            return new DPoint(p1.X - p2.X, p1.Y - p2.Y, p1.Z - p2.Z);
        }
        /// <summary>
        /// Rotates counterclockwise about the origin in the XY plane, after converting the angle
        /// with CADMath.Radian; Z is kept. Example: a quarter turn takes (1,0) to (0,1).
        /// </summary>
        protected DPoint RotatePoint(DPoint p, double angle)
        {
            angle = CADMath.Radian(angle);
            double sin = Math.Sin(angle);
            double cos = Math.Cos(angle);
            return new DPoint(0, 0, 0)
            {
                X = cos * p.X - sin * p.Y,
                Y = sin * p.X + cos * p.Y,
                Z = p.Z
            };
        }
        [Description("Gets a block name of the insert.")]
        [Category("Specific")]
        public string Block_name
        {
            get
            {
                CADInsert ins = ((CADInsert)entity);
                // Returns an empty string when the insert has no block.
                if (ins.Block != null) return ins.Block.Name;
                return string.Empty;
            }
        }

    }
}
