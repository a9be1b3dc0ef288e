/*
 * Holds the gradient fill settings of a polygon entity (tint, name, value and flag) on top of the
 * base polygon. AssignEntity copies these settings after the base copy, and the name is turned
 * into a gradient type or a small index when another part of the program needs it.
 */
using System;
using System.Drawing;

namespace CADImport
{
	[Serializable()]
	/// «<summary>»
	/// Класс: CADGradientPolygon
	/// «</summary>»
	public class CADGradientPolygon : CADPolyPolygon
{
	string gradientName;
	internal double GradientValue;
	internal bool GradientFlag;
	/// <summary>
	/// Starts as Color.Empty; the GradientColor property reads and writes this same field.
	/// </summary>
	internal Color GradientTint = System.Drawing.Color.Empty;

	/// «<summary>»
	/// Очищает все ресурсы, использованные сущностью.
	/// «</summary>»
	public override void Dispose()
	{
		this.gradientName = null;

		base.Dispose();
	}

	/// «<summary>»
	/// AssignEntity
	///  Метод AssignEntity копирует параметры CADGradientPolygon.
	/// «</summary>»
	/// «<param name="source">»
	/// CADEntity - сущьность.
	/// «</param>»
	public override void AssignEntity(CADEntity source)
	{
		// The base copy runs first, so base fields are copied even when the source is not a
		// gradient polygon; in that case the gradient fields keep their current values.
		base.AssignEntity(source);

		if (!(source is CADGradientPolygon))
			return;

		CADGradientPolygon f = (CADGradientPolygon) source;
		this.GradientTint = f.GradientTint;
		this.gradientName = f.gradientName;
		this.GradientValue = f.GradientValue;
		this.GradientFlag = f.GradientFlag;
	}

	/// «<summary>»
	/// Тип сущности.
	/// «</summary>»
	public override  EntityType EntType
	{
		get
		{
			return EntityType.GradientPolygon;
		}
	}

	/// «<summary>»
	/// Цвет градиентной заливки объекта.
	/// «</summary>»
	public System.Drawing.Color GradientColor
	{
		get { return this.GradientTint; }
		set { this.GradientTint = value; }
	}

	/// «<summary>»
	/// Имя градиентной заливки.
	/// «</summary>»
	public string GradientName
	{
		get { return this.gradientName; }
		set { this.gradientName = value; }
	}

	internal CADGradientType ParseGradientType()
	{
		CADGradientType gradientType = CADGradientType.gtNone;
		// The name must be non-null here. Upper-casing makes the match case-insensitive, so
		// "linear" gives gtLinear. An empty name gives gtNone, and any other unlisted name gives
		// gtOther.
		string upperName = this.gradientName.ToUpper();
		if (upperName.Length > 0)
		{
			if (upperName == "CURVED")
				gradientType = CADGradientType.gtCurved;
			else if (upperName == "CYLINDER")
				gradientType = CADGradientType.gtCylinder;
			else if (upperName == "HEMISPHERICAL")
				gradientType = CADGradientType.gtHemiSpherical;
			else if (upperName == "LINEAR")
				gradientType = CADGradientType.gtLinear;
			else if (upperName == "SPHERICAL")
				gradientType = CADGradientType.gtSpherical;
			else if (upperName == "INVCURVED")
				gradientType = CADGradientType.gtInvCurved;
			else if (upperName == "INVCYLINDER")
				gradientType = CADGradientType.gtInvCylinder;
			else if (upperName == "INVHEMISPHERICAL")
				gradientType = CADGradientType.gtInvHemiSpherical;
			else if (upperName == "INVSPHERICAL")
				gradientType = CADGradientType.gtInvSpherical;
			else
				gradientType = CADGradientType.gtOther;
		}
		return gradientType;
	}

	internal int GetGradientIndex()
	{
		// Only an exactly empty name gives 0. "SPHERICAL" in any letter case gives 2, and every
		// other name gives 1; for example, "Linear" gives 1 and "spherical" gives 2.
		if (this.gradientName == "")
			return 0;
		else
		{
			if (this.gradientName.ToUpper() != "SPHERICAL")
				return 1;
			else
				return 2;
		}
	}

}
}
