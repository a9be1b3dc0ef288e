/*
 * Exposes an MPolygon's fill color to a property grid both as a concrete color and as a color-type
 * name. Fill_color resolves the ByLayer marker to the layer's color and the None marker to the
 * painter's default color. Fill_color_type maps the stored marker to one of four names and back.
 * Both setters finish with ApplyChanges.
 */
namespace App.Registration
{
	using CADImport;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing;

	internal class MPolygonWrapper : EntityProperties
	{
		internal MPolygonWrapper(CADMPolygon entity)
			: base(entity)
		{

		}

		#region Properties

		#region Appearance

		[Description("Gets or sets a filling color for this MPolygon."), Category("Common")]
		public System.Drawing.Color Fill_color
		{
			get
			{
				System.Drawing.Color clr = (entity as CADMPolygon).FillColor;
				if (clr == CADConst.clByLayer)
					clr = entity.Layer.Color;
				if (clr == CADConst.clNone)
					clr = System.Drawing.Color.FromArgb(cadImage.Painter.Settings.DefaultColor);
				return clr;
			}
			set
			{
				(entity as CADMPolygon).FillColor = value;
				ApplyChanges();
			}
		}

		[Description("Gets or sets a fill color type for this MPolygon."), Category("Common"),
		TypeConverter(typeof(ColorTypeConverter))]
		public string Fill_color_type
		{
			get
			{
				Color c = (entity as CADMPolygon).FillColor;
				// Index 1 stands for ByLayer, 2 for ByBlock, 3 for None, and 0 for any explicit
				// color.
				if (c == CADConst.clByLayer)
					return ObjEntity.colorTypeNames[1];
				else if (c == CADConst.clByBlock)
					return ObjEntity.colorTypeNames[2];
				else if (c == CADConst.clNone)
					return ObjEntity.colorTypeNames[3];
				else
					return ObjEntity.colorTypeNames[0];
			}
			set
			{
				if (value == ObjEntity.colorTypeNames[1])
					(entity as CADMPolygon).FillColor = CADConst.clByLayer;
				if (value == ObjEntity.colorTypeNames[2])
					(entity as CADMPolygon).FillColor = CADConst.clByBlock;
				if (value == ObjEntity.colorTypeNames[3])
					(entity as CADMPolygon).FillColor = CADConst.clNone;
				// Choosing index 0 stores the color resolved by Fill_color, so a ByLayer fill
				// becomes the layer's actual color.
				if (value == ObjEntity.colorTypeNames[0])
					(entity as CADMPolygon).FillColor = this.Fill_color;
				ApplyChanges();
			}
		}

		#endregion

		#endregion
	}

}
