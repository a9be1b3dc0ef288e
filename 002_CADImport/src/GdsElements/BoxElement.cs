/*
 * Box element that only adds a stored box type; points and conversion come unchanged from
 * PointElement.
 */
using System;
using CADImport;
using CADImport.GDS;

namespace GdsElements
{
    [Serializable]
	class BoxElement : PointElement
	{
		short boxType;
        public BoxElement(double Units)
			: base(Units)
		{
		}

		public short BoxType {
			get { return boxType; }
			set { boxType = value; }
		}
	}
}
