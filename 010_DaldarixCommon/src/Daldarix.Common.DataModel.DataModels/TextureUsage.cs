namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// The material map a texture is used as.
    /// </summary>
    public enum TextureUsage
    {
        Diffuse,
        Specular,
        Transparency,
        Anisotropic,
        Bump
    }
}
