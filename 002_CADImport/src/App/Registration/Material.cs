namespace App.Registration
{
    /// <summary>
    /// Material of a layout's 3D view for OpenGL lighting: ambient, diffuse and specular RGBA colours and shininess
    /// </summary>
    internal class Material
    {
        internal float[] AmbientLight;
        internal float[] DiffuseReflection;
        internal float[] SpecularHighlight;
        internal float Shininess;
    }
}
