/*
 * Material parameters for glMaterial; Ambient, Diffuse and Specular share values with
 * LightParameter.
 */
namespace OpenGL
{
    /// <summary>
    /// Material parameters
    /// </summary>
    public enum MaterialParameter
    {
        Ambient = 0x1200,
        Diffuse = 0x1201,
        Specular = 0x1202,
        Shininess = 0x1601
    }
}
