/*
 * Tessellator callback identifiers, declared out of numeric order.
 */
namespace OpenGL
{
    public enum TessCallback
    {
        /// <summary>
        /// Each Data member is six above its plain counterpart, e.g. TessEdgeFlag 100104 and
        /// TessEdgeFlagData 100110.
        /// </summary>
        TessEdgeFlagData = 100110,
        TessError = 100103,
        TessCombine = 100105,
        TessEndData = 100108,
        TessBeginData = 100106,
        TessErrorData = 100109,
        TessVertexData = 100107,
        TessVertex = 100101,
        TessEdgeFlag = 100104,
        TessEnd = 100102,
        TessBegin = 100100,
        TessCombineData = 100111
    }
}
