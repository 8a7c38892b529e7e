using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// The environment of a renderer scene: an image (through its texture mapper) or the
    /// physical sky, whichever ActiveEnvironmentShader names.
    /// </summary>
    public class EnvironmentMapper : IEnvironmentMapper
    {
        public string ActiveEnvironmentShader { get; set; }

        /// <summary>
        /// The name the physical sky shader is declared under.
        /// </summary>
        public string PhysicalSkyShader { get; set; }

        public TextureMapper TextureMapper { get; set; }

        /// <summary>
        /// The physical sun-and-sky environment function; the caller declares it.
        /// </summary>
        public Function CreatePhysicalSkyShader(ITransactionApi transaction)
        {
            return new Function { FunctionDecl = "mdl::base::sun_and_sky" };
        }
    }
}
