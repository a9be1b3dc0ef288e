using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace CADImport
{
	/// <summary>
	/// The object that store common presenter settings.
	/// </summary>
	public class CADPresenterSettings : ICloneable, IAssign<CADPresenterSettings>, IDisposable
	{
		/// <summary>
		/// Starts true and is set by every setter that changes a value. Only the SettingsModifided
		/// setter clears it.
		/// </summary>
		protected bool ModifiedFlag = true;

		//Settings

		/// <summary>
		/// Current color.
		/// </summary>
		protected int DefaultColorValue;

		/// <summary>
		/// Current background color.
		/// </summary>
		protected int BackgroundColorValue;

		/// <summary>
		/// Text visibility mode.
		/// </summary>
		protected bool TextVisibleValue = true;

		/// <summary>
		/// 3D axes drawing mode.
		/// </summary>
		protected bool Draw3DAxesValue = false;

		/// <summary>
		/// TTF smoothing mode.
		/// </summary>
		protected TTFSmoothing TtfSmoothingValue;

		/// <summary>
		/// TTF smoothing style.
		/// </summary>
		protected TextRenderingHint TtfRenderingHintValue = TextRenderingHint.AntiAlias;

		/// <summary>
		/// Draw labels mode.
		/// </summary>
		protected bool DimensionsVisibleValue = true;

		/// <summary>
		/// Draw background mode.
		/// </summary>
		protected bool ShowBackgroundValue = true;

		/// <summary>
		/// Line weight display mode.
		/// </summary>
		protected bool ShowLineWeightValue = true;

		/// <summary>
		/// Line width when width is zero.
		/// </summary>
		protected float NullWidthValue;

		/// <summary>
		/// Line width scale factor value.
		/// </summary>
		protected double LineWeightScaleValue = 1;

		/// <summary>
		/// Size of borders in centimeters.
		/// </summary>
		protected double BorderSizeValue = 0.125d;

		/// <summary>
		/// Border draw mode.
		/// </summary>
		protected CADBorderType BorderTypeValue;

		/// <summary>
		/// Object movement drawing mode.
		/// </summary>
		protected CADDrawMode DrawModeValue;

		/// <summary>
		/// Default angle of view direction.
		/// </summary>
		protected float DefaultAngleValue;

		CADPresenterSettings parent;

		/// <summary>
		/// Marks the settings as modified.
		/// </summary>
		protected void MarkModified()
		{
			ModifiedFlag = true;
		}

		internal CADPresenterSettings Parent
		{
			get { return parent; }
			set 
			{ 
				// A parent is copied into the local fields only when one is first attached. Moving
				// from one parent to another skips the copy, so the fields keep the first parent's
				// values.
				if (parent == null && value != null)
				{
					// Assign runs while parent is still null, so its setters write the local
					// fields. Any later setter call that detaches then falls back to this
					// snapshot, not to the parent's current values.
					Assign(value);
				}

				parent = value; 
			}
		}

		internal bool SettingsModifided
		{
			get { return ModifiedFlag; }
			set { ModifiedFlag = value; }
		}

		#region Properties

		/// <summary>
		/// Gets or sets the default angle value of view direction.
		/// <value>The default angle.</value>
		/// </summary>
		public float DefaultAngle
		{
			get
			{
				if (parent != null)
				{
					return parent.DefaultAngle;
				}

				return DefaultAngleValue;
			}
			set
			{
				// The check is against this object's own field, not the inherited value. Setting a
				// value equal to the local field leaves the parent link and the modified flag
				// unchanged, even if the parent reports something else.
				if (DefaultAngleValue != value)
				{
					MarkModified();

					DefaultAngleValue = value;
					// Any real change detaches from the parent. All other settings then come from
					// the local fields, not the parent.
					parent = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets the background color for the presenter.
		/// <remarks>Default value is white.</remarks>
		/// <seealso cref="DefaultColor"/>
		/// </summary>
		public int BackgroundColor
		{
			get
			{
				if (parent != null)
				{
					return parent.BackgroundColor;
				}

				return BackgroundColorValue;
			}
			set
			{
				if (BackgroundColorValue != value)
				{
					BackgroundColorValue = value;
					parent = null;
					MarkModified();
				}
			}
		}

		/// <summary>
		/// Gets or sets the current color for the presenter.
		/// <remarks>Default value is black.</remarks>
		/// <seealso cref="BackgroundColor"/>
		/// </summary>
		public int DefaultColor
		{
			get
			{
				if (parent != null)
				{
					return parent.DefaultColor;
				}

				return DefaultColorValue;
			}
			set
			{
				if (DefaultColorValue != value)
				{
					DefaultColorValue = value;
					parent = null;
					MarkModified();
				}
			}
		}

		/// <summary>
		/// Gets or sets the size of borders in centimeters.
		/// 
		/// <remarks> Default is 0.125 cm.</remarks>
		/// <seealso cref="BorderType"/>
		/// </summary>
		public double BorderSize
		{
			get
			{
				if (parent != null)
				{
					return parent.BorderSize;
				}

				return BorderSizeValue;
			}
			set
			{
				if (BorderSizeValue != value)
				{
					BorderSizeValue = value;
					parent = null;
					MarkModified();
				}
			}
		}

		/// <summary>
		/// Gets or sets a border drawing mode.
		/// 
		/// <seealso cref="CADBorderType"/>
		/// </summary>
		public CADBorderType BorderType
		{
			get
			{
				if (parent != null)
				{
					return parent.BorderType;
				}

				return BorderTypeValue;
			}
			set
			{
				if (BorderTypeValue != value)
				{
					BorderTypeValue = value;
					parent = null;
					MarkModified();
				}
			}
		}

		/// <summary>
		/// Gets or sets a labels drawing mode.
		/// 
		/// <remarks> Default is <see langword="true"/>.</remarks>
		/// </summary>
		public bool DimensionsVisible
		{
			get
			{
				if (parent != null)
				{
					return parent.DimensionsVisible;
				}

				return DimensionsVisibleValue;
			}
			set
			{
				if (DimensionsVisibleValue != value)
				{
					DimensionsVisibleValue = value;
					parent = null;
					MarkModified();
				}
			}
		}

		/// <summary>
		/// Gets or sets movement drawing mode.
		/// <value><see cref="CADDrawMode">DrawMode</see> enumeration value.</value>
		/// <see cref="CADDrawMode"/>
		/// </summary>
		public CADDrawMode DrawMode
		{
			get
			{
				if (parent != null)
				{
					return parent.DrawMode;
				}

				return DrawModeValue;
			}
			set
			{
				if (DrawModeValue != value)
				{
					DrawModeValue = value;
					parent = null;
					MarkModified();
				}
			}
		}

		/// <summary>
		/// Gets or sets a 3D axes drawing mode.
		/// <value><see langword="true"/> if 3D axes must be drawing; otherwise, <see langword="false"/>.</value>
		/// <remarks>Default is <see langword="false"/>.</remarks>
		/// </summary>
		public bool IsDraw3DAxes
		{
			get
			{
				if (parent != null)
				{
					return parent.IsDraw3DAxes;
				}

				return Draw3DAxesValue;
			}
			set
			{
				if (Draw3DAxesValue != value)
				{
					Draw3DAxesValue = value;
					parent = null;
					MarkModified();
				}
			}
		}

		/// <summary>
		/// Gets or sets a background drawing mode.
		/// 
		/// <remarks> Default is <see langword="true"/>.</remarks>
		/// </summary>
		public bool IsShowBackground
		{
			get
			{
				if (parent != null)
				{
					return parent.IsShowBackground;
				}

				return ShowBackgroundValue;
			}
			set
			{
				if (ShowBackgroundValue != value)
				{
					ShowBackgroundValue = value;
					parent = null;
					MarkModified();
				}
			}
		}

		/// <summary>
		/// Gets or sets the value that indicates whether the line width must be scale or not.
		///
		/// <remarks> 
		/// Default is <c>true</c> - line weight scaling is enabled.
		/// </remarks>
		/// <seealso cref="LineWeightScale"/>
		/// </summary>
		public bool IsShowLineWeight
		{
			get
			{
				if (parent != null)
				{
					return parent.IsShowLineWeight;
				}

				return ShowLineWeightValue;
			}
			set
			{
				if (ShowLineWeightValue != value)
				{
					ShowLineWeightValue = value;
					parent = null;
					MarkModified();
				}
			}
		}

		/// <summary>
		/// Alias kept for callers of the old name. It reads and writes IsShowLineWeight, including
		/// its parent delegation.
		/// </summary>
		[Obsolete("use IsShowLineWeight")]
		public bool LineScaled
		{
			get
			{
				return IsShowLineWeight;
			}
			set
			{
				IsShowLineWeight = value;
			}
		}

		/// <summary>
		/// Gets or sets the line width when width is zero.
		/// </summary>
		public float NullWidth
		{
			get
			{
				if (parent != null)
				{
					return parent.NullWidth;
				}

				return NullWidthValue;
			}
			set
			{
				if (NullWidthValue != value)
				{
					NullWidthValue = value;
					parent = null;
					MarkModified();
				}
			}
		}

		/// <summary>
		/// Gets or sets the line weight scale factor (multiplication value for line width).
		/// </summary>
		public double LineWeightScale
		{
			get
			{
				if (parent != null)
				{
					return parent.LineWeightScale;
				}

				return LineWeightScaleValue;
			}
			set
			{
				if (LineWeightScaleValue != value)
				{
					LineWeightScaleValue = value;
					parent = null;
					MarkModified();
				}
			}
		}

		/// <summary>
		/// Gets or sets the value indicating whether the texts must be displayed or not.
		/// <remarks>Default value is <see langword="true" /> - texts are visible.</remarks>
		/// </summary>
		public bool TextVisible
		{
			get
			{
				if (parent != null)
				{
					return parent.TextVisible;
				}

				return TextVisibleValue;
			}
			set
			{
				if (TextVisibleValue != value)
				{
					TextVisibleValue = value;
					parent = null;
					MarkModified();
				}
			}
		}

		/// <summary>
		/// Gets or sets the anti-alias mode for TTF fonts.
		/// </summary>
		public TTFSmoothing TTFSmoothing
		{
			get
			{
				if (parent != null)
				{
					return parent.TTFSmoothing;
				}

				return TtfSmoothingValue;
			}
			set
			{
				if (TtfSmoothingValue != value)
				{
					TtfSmoothingValue = value;
					parent = null;
					MarkModified();
				}
			}
		}

		/// <summary>
		/// Gets or sets the text anti-alias mode.
		/// </summary>
		public TextRenderingHint TTFSmoothingStyle
		{
			get
			{
				if (parent != null)
				{
					return parent.TTFSmoothingStyle;
				}

				return TtfRenderingHintValue;
			}
			set
			{
				if (TtfRenderingHintValue != value)
				{
					TtfRenderingHintValue = value;
					parent = null;
					MarkModified();
				}
			}
		}

		#endregion

		#region ICloneable Members
		public object Clone()
		{
			// The copy has no parent and an empty saved-parameter stack. Only the effective
			// setting values are copied.
			return new CADPresenterSettings(this);
		}

		#endregion

		#region IAssign<CADPresenterSettings> Members
		/// <summary>
		/// Reads go through the source's getters, so values it inherits from its own parent are
		/// copied as seen. Writes go through this object's setters, so each differing value
		/// detaches this object from its parent and marks it modified. A null entity is ignored.
		/// </summary>
		public virtual void Assign(CADPresenterSettings entity)
		{
			if (entity != null)
			{
				BackgroundColor = entity.BackgroundColor;
				BorderSize = entity.BorderSize;
				BorderType = entity.BorderType;
				DefaultAngle = entity.DefaultAngle;
				DefaultColor = entity.DefaultColor;
				DimensionsVisible = entity.DimensionsVisible;
				DrawMode = entity.DrawMode;
				IsDraw3DAxes = entity.IsDraw3DAxes;
				IsShowBackground = entity.IsShowBackground;
				IsShowLineWeight = entity.IsShowLineWeight;
				LineWeightScale = entity.LineWeightScale;
				NullWidth = entity.NullWidth;
				TextVisible = entity.TextVisible;
				TTFSmoothing = entity.TTFSmoothing;
				TTFSmoothingStyle = entity.TTFSmoothingStyle;
			}
		}
		#endregion

		/// <summary>
		/// Stack of snapshots. SaveParams pushes and RestoreParams pops the most recent one.
		/// </summary>
		List<CADPresenterSettings> savedParams = new List<CADPresenterSettings>();

		/// <summary>
		/// Save current parameters of data presenter.
		/// </summary>
		public void SaveParams()
		{
			savedParams.Add((CADPresenterSettings)Clone());
		}

		/// <summary>
		/// Restore last saved parameters of data presenter.
		/// </summary>
		public void RestoreParams()
		{
			// Restoring with nothing saved does nothing.
			if (savedParams.Count > 0)
			{
				int n = savedParams.Count - 1;
				// Restoring goes through Assign, so it can detach from the parent like any setter.
				Assign(savedParams[n]);
				savedParams.RemoveAt(n);
			}
		}

		/// <summary>
		/// savedParams is null after this, so SaveParams and RestoreParams must not be called on a
		/// disposed instance.
		/// </summary>
		public void Dispose()
		{
			parent = null;
			savedParams.Clear();
			savedParams = null;
		}

		/// <summary>
		/// Create presenter settings instance.
		/// </summary>
		public CADPresenterSettings()
		{
			// ARGB values with full alpha. unchecked is needed because 0xFF000000 and 0xFFFFFFFF
			// exceed int.MaxValue and become negative ints.
			DefaultColorValue = unchecked((int)0xFF000000); // Black;
			BackgroundColorValue = unchecked((int)0xFFFFFFFF); // White;
		}

		/// <summary>
		/// Create parameters for data presenter.
		/// </summary>
		public CADPresenterSettings(CADPresenterSettings settings)
		{
			// Assign overwrites every setting, including the colors, so this constructor does not
			// need the defaults the parameterless one sets.
			if (settings != null)
			{
				Assign(settings);
			}
		}
	}

	/// <summary>
	/// Structure that defines the coordinates of the upper-left and lower-right corners of a rectangle.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public Int32 left;
		public Int32 top;
		public Int32 right;
		public Int32 bottom;

		public RECT(Int32 left1, Int32 top1, Int32 right1, Int32 bottom1)
		{
			left = left1;
			top = top1;
			right = right1;
			bottom = bottom1;
		}

		/// <summary>
		/// Width and height become edges, not sizes. For example, x=10 and width=30 give right=40.
		/// </summary>
		public static RECT FromXYWH(Int32 x, Int32 y, Int32 width, Int32 height)
		{
			return new RECT(x, y, x+width, y+height);
		}
	}
}
