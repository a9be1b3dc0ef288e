/*
 * Element data types for texture coordinate arrays, matching VertexPointerType value for value.
 */
using System;


namespace OpenGL
{
    public enum TexCoordPointerType
    {
        Short = 0x1402,
        Int = 0x1404,
        Float = 0x1406,
        Double = 0x140A,
        HalfFloat = 0x140B
    }
}
