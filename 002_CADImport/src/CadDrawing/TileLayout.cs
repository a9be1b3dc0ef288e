/*
 * Holds the mutable state of a tile layout: position, direction, tile and cell counts, cell size,
 * image offset and cell count, row padding and a bitmap. Each is exposed through a plain get/set
 * property with no validation, and IsSupported is the only derived value.
 */
using System.Drawing;
using CADImport;

namespace CadDrawing
{
    internal class TileLayout
    {
        DPoint position;
        System.Drawing.Point direction;
        int currentNumberTile;
        /// <summary>
        /// A value of zero or below makes IsSupported false whatever CurrentNumberTile holds.
        /// </summary>
        int supportedTiles;
        System.Drawing.Point numberOfTiles;
        System.Drawing.Point numberOfCells;
        DPoint cellSize;
        System.Drawing.Point imageOffset;
        System.Drawing.Point imageNumberOfCells;
        int rowPadding;
        /// <summary>
        /// The bitmap is only stored here; this class never creates, copies or disposes it.
        /// </summary>
        private System.Drawing.Bitmap image;
        public DPoint Position { get => position; set => position = value; }
        public System.Drawing.Point Direction { get => direction; set => direction = value; }
        public int CurrentNumberTile { get => currentNumberTile; set => currentNumberTile = value; }
        public int SupportedTiles { get => supportedTiles; set => supportedTiles = value; }
        public bool IsSupported
        {
            get
            {
                // Both checks matter: with 0 and 0 the counts match but the result is false, while
                // with 4 and 4 it is true.
                return (currentNumberTile == supportedTiles) && (supportedTiles > 0);
            }
        }
        public System.Drawing.Point NumberOfTiles { get => numberOfTiles; set => numberOfTiles = value; }
        public System.Drawing.Point NumberOfCells { get => numberOfCells; set => numberOfCells = value; }
        public DPoint CellSize { get => cellSize; set => cellSize = value; }
        public System.Drawing.Point ImageOffset { get => imageOffset; set => imageOffset = value; }
        public System.Drawing.Point ImageNumberOfCells { get => imageNumberOfCells; set => imageNumberOfCells = value; }
        public int RowPadding { get => rowPadding; set => rowPadding = value; }
        public System.Drawing.Bitmap Image { get => image; set => image = value; }
    }
}
