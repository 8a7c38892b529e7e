/*
 * Creates a point light in the Stellar scene and keeps its transform current. The constructor
 * picks one of three native lights. If the light's material names a shader graph with an
 * ies_profile, it uses that profile's resolved file. If the file does not exist, it falls back to
 * Star.ies under the configured shaders path. Otherwise it creates a plain point light.
 * WorldTransformChanged pushes the light's Position, turned 180° about X, to the native light.
 */
using System.IO;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using Daldarix.Raytrace.Stellar.Adapter.Utilities;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public class StellarVizPointLight : StellarVizSimpleLight
    {
        public StellarVizPointLight(string name, StellarVizContext context, Light light, StellarVizShaderGraphs shaderGraphs)
            : base(name, context.Scene, light, 1.0f, shaderGraphs, StellarLightUnit.Point)
        {
            ShaderGraph shaderGraph = null;
            string shader_name = light.GetString("material");
            // A null or empty material name skips the graph lookup, which leads to a light without
            // a profile.
            if (!string.IsNullOrEmpty(shader_name))
            {
                shaderGraph = shaderGraphs.Get(shader_name);
            }

            if (shaderGraph != null && shaderGraph.HasEntry("ies_profile"))
            {
                string ies_profile = shaderGraph.GetString("ies_profile");
                string path = StellarVizScene.Iesprofiles.Get(ies_profile);
                // File.Exists returns false for a null path, so an unresolved profile name also
                // takes the fallback branch.
                if (File.Exists(path))
                {
                    Handle = StellarVizScene.StellarScene.CreatePointLight(Spectrum, Emission, path);
                }
                else
                {
                    Log.Warn("IES file does not exist at path " + path);
                    Log.Info("Loading default Star.ies");
                    // The fallback file's existence is not checked before it is passed on.
                    Handle = StellarVizScene.StellarScene.CreatePointLight(Spectrum, Emission, Path.Combine(context.ConfigData.Configuration.ShadersPath, "Star.ies"));
                }
            }
            else
            {
                Handle = StellarVizScene.StellarScene.CreatePointLight(Spectrum, Emission);
            }
        }

        public override unsafe void WorldTransformChanged()
        {
            // Position is turned 180° about X before conversion. The native matrix is disposed
            // right after Transform reads it.
            Matrix34 worldMatrix = Position.RotateOrientation180AboutX();
            Matrix44 mat = worldMatrix.ToMatrix44();
            using (var matrix = StellarMatrixStruct.ToStellarMatrixStruct(mat))
            {
                Handle.Transform((float*)matrix.StructPtr);
            }
        }
    }
}
