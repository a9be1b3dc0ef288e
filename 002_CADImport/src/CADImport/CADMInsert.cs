/*
 * Represents a block reference repeated in a grid of NumRows by NumCols cells, spaced by
 * RowSpacing and ColSpacing. Box widens the base box to cover the last cell. ExplodeArray walks
 * the cells, rewriting the translation of the converter's matrix before each base._ForMatrix call
 * and restoring it afterwards. The remaining helpers answer size queries about the grid.
 */
using System;
namespace CADImport
{
	/// <summary>
	/// Representsmultiple insert reference. The reference of entity.
	/// </summary>
	[Serializable]
	public class CADMInsert: CADInsert
	{
		ushort numCols;
		ushort numRows;
		double colSpacing;
		double rowSpacing;
		double maxSpacing;
		DRect bound => box;

		public CADMInsert()
		{
			// A default of one row and one column makes the grid a single insert.
			numCols = 1;
			numRows = 1;
		}

		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			CADMInsert dXF = (source as CADMInsert);
			if (dXF != null)
			{
				this.NumCols = dXF.NumCols;
				this.NumRows = dXF.NumRows;
				this.ColSpacing = dXF.ColSpacing;
				this.RowSpacing = dXF.RowSpacing;
			}
		}

		#region Properties

		public override DRect Box
		{
			get 
			{
				DPoint Delta;
				Delta = new DPoint();
				DPoint tmp1 = new DPoint(bound.TopLeft);
				DPoint tmp2 = new DPoint(bound.BottomRight);

				// Example: box (0,0)–(10,10) with 3 columns at 20 and 2 rows at 15 gives Delta
				// (40, 15), and the result spans 0–50 in X and 0–25 in Y.
				Delta.X = ColSpacing * (NumCols - 1);
				Delta.Y = RowSpacing * (NumRows - 1);
				tmp1 += Delta;
				tmp2 += Delta;
				DRect Result = bound;
				Result.Expand(tmp1);
				Result.Expand(tmp2);
				return Result; 
			}
		}

		public ushort NumCols
		{
			get { return numCols; }
			set { numCols = value; }
		}

		public ushort NumRows
		{
			get { return numRows; }
			set { numRows = value; }
		}

		public double ColSpacing
		{
			get { return colSpacing; }
			set { colSpacing = value; }
		}

		public double RowSpacing
		{
			get { return rowSpacing; }
			set { rowSpacing = value; }
		}

		#endregion

		public override EntityType EntType
		{
			get { return EntityType.MInsert; }
		}

		public override void Loaded(CADConverter AConverter) 
		{
			base.Loaded(AConverter);
			// maxSpacing is set only here, so HasSpacingUpTo returns false until the entity is
			// loaded.
			maxSpacing = Math.Max(Math.Abs(colSpacing), Math.Abs(rowSpacing));
		}

		internal override object ProcessEntity(CADConverter AConverter, CADEntityProc e, CADEntityProc withoutTransformProc)
		{
			object result;

			// With matrix2 set, the whole entity goes to e once instead of through the base
			// processing.
			if (AConverter.Params.matrix2 != null)
			{
				e(this);
				result = null;
				return result;
			}
			result = base.ProcessEntity(AConverter, e, withoutTransformProc);
			return result;
		}
		
		internal override object ExplodeArray(CADConverter AConverter, CADEntityProc e, CADEntityProc withoutTransformProc, CADInsert.LoopComplete internalDo)
		{
			// The clone's translation is cleared so that Right and Up carry only the matrix's
			// linear part; the original translation becomes the grid origin.
			CADMatrix matr = (CADMatrix)AConverter.Params.matrix.Clone();			
			DPoint oldCenter = matr[12];
			DPoint center = oldCenter;
			matr[12] = DPoint.Empty;

			DPoint Right = DPoint.XMat(new DPoint(ColSpacing, 0, 0),
				matr);
			DPoint Up = DPoint.XMat(new DPoint(0, RowSpacing, 0), 
				matr);

			// firstClient starts with 2147483647 in every coordinate. After each drawn cell it
			// holds that cell's position: RowClient, or its XMatrix4 result when matrix2 is set. A
			// cell whose XMatrix4 result equals firstClient is skipped.
			DPoint firstClient = new DPoint(2147483647, 2147483647, 2147483647);
			for (int rowNum = 0; rowNum < numRows; rowNum++)
			{	
				// processing row
				DPoint RowClient = center;
				DPoint Client = RowClient.XMatrix4();
				if (Client != firstClient)
				{
					for (int colNum = 0; colNum < numCols; colNum++)
					{
						// processing column
						Client = RowClient.XMatrix4();
						if (Client != firstClient)
						{
							if (AConverter.Params.matrix2 == null)
								firstClient = RowClient;
							else
								firstClient = Client;
							// The live matrix, not the clone, is shifted so that base._ForMatrix
							// draws the block at this cell.
							AConverter.Params.matrix[12] = firstClient;
							base._ForMatrix(AConverter, e, withoutTransformProc, internalDo);
						}
						RowClient += Right;
					}
				}
				center += Up;
			}
			// Restores the caller's translation, which the loop left at the last drawn cell.
			AConverter.Params.matrix[12] = oldCenter;
			return null;
		}

		internal bool HasSpacingUpTo(double SpacingCheck)
		{
			bool result;
			// Example: spacings 5 and −8 give maxSpacing 8, so a check of 10 returns true and a
			// check of 6 returns false.
			result = maxSpacing > 0 && maxSpacing <= SpacingCheck;
			return result;
		}

		internal override bool HasMoreCells(int count)
		{
			return numCols * numRows > count;
		}

		internal override bool IsSmallCell(System.Drawing.Rectangle viewRect, System.Drawing.Rectangle procRect)
		{
			// Only the processed rectangle's size is compared; both its sides must be below
			// CADConst.TinyInsertCheck2.
			return procRect.Width < CADConst.TinyInsertCheck2 && procRect.Height < CADConst.TinyInsertCheck2;
		}
    }
}
