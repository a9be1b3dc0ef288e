/*
 * Orders ShapeRecord objects by ascending shapeNumber and puts null records after all non-null
 * ones. Two nulls compare as equal.
 */
using System;
using System.Collections.Generic;

namespace App.Registration
{
    [Serializable]
    internal class ShapeNumberComparer : IComparer<ShapeRecord>
    {
		public int Compare(ShapeRecord x, ShapeRecord y)
		{
			if (x == null && y == null) return 0;
			if (x == null && y != null) return 1;
			if (x != null && y == null) return -1;
			if (x.shapeNumber > y.shapeNumber) return 1;
			if (x.shapeNumber == y.shapeNumber) return 0;
			return -1;
		}
	}
}
