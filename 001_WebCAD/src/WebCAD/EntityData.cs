using WebCAD.Engines;

namespace WebCAD
{
    /// <summary>
    /// Result of an entity look-up: result (non-zero when found) and the entity's box
    /// </summary>
    public class EntityData
    {
        public int result;
        public FRect box;
    }
}
