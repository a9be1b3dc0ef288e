using System;
using System.Runtime.Serialization;

namespace WebCAD
{
    /// <summary>
    /// A failure of WebCAD itself (engine not available, unknown drawing, bad argument), not of the CAD engine
    /// </summary>
    [Serializable]
    public class EngineException : Exception
    {
        public EngineException(string message) : base(message) { }
        protected EngineException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
