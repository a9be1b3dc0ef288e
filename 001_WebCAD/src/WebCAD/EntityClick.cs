using System.Collections.Generic;

namespace WebCAD
{
    /// <summary>
    /// Raised when the client asks for the entity under a point (command "info"); sender is the DrawingState
    /// </summary>
    public delegate void EntityClick(object sender, List<KeyValuePair<string, object>> info);
}
