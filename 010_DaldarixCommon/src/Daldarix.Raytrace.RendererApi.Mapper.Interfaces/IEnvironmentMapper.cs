using Daldarix.Raytrace.RendererApi.Mapper.Mappers;

namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
    /// <summary>
    /// The environment of a renderer scene: the shader that lights it and, for image
    /// environments, the texture mapper of the image.
    /// </summary>
    public interface IEnvironmentMapper
    {
        string ActiveEnvironmentShader { get; }

        /// <summary>
        /// Null when the environment is not an image.
        /// </summary>
        TextureMapper TextureMapper { get; }
    }
}
