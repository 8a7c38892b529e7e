/*
 * Keeps the scene's Stellar light wrappers keyed by name and disposes them together with the
 * collection. DetermineLightType classifies light data in a fixed order. It first checks the
 * shader graph named by the light's "material" string, then the light's shape, then its light
 * type. CreateLightFromLightData turns that classification into the matching wrapper, which the
 * caller can register with AddLight. Contained lights are disposed only through an explicit
 * Dispose call, never from the finalizer.
 */
using System;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Graphics;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using Daldarix.Common.Interfaces.Raytrace.Data;


namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public class StellarVizLights : VizCollection<IStellarVizLight>, IDisposable
    {
        /// <summary>
        /// Set after the first pass, so repeated Dispose calls and the later finalizer run do
        /// nothing.
        /// </summary>
        private bool _disposed;

        ~StellarVizLights()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            // Lights are disposed only when disposing is true, because during finalization they
            // may already have been finalized themselves.
            if (disposing)
                foreach (var stellarVizLight in Items)
                    stellarVizLight.Dispose();

            _disposed = true;
        }

        private static readonly ILog log = LogManager.GetLogger("Stellar");

        public void AddLight(IStellarVizLight light)
        {
            // The collection key is the light's own Name, not the name argument given to
            // CreateLightFromLightData; the shared "Stellar" logger goes to Add.
            Add(light.Name, light, log);
        }
        
        public IStellarVizLight CreateLightFromLightData(string name, StellarVizContext context, Light lightData, StellarVizShaderGraphs shaderGraphs)
        {
            StellarVizLightType type = DetermineLightType(lightData, shaderGraphs);
            switch (type)
            {
                case StellarVizLightType.Directional:
                    return new StellarVizDirectionalLight(name, context.Scene, lightData, shaderGraphs);
                case StellarVizLightType.Sphere:
                    return new StellarVizAreaLightSphere(name, context.Scene, lightData, shaderGraphs);
                case StellarVizLightType.Spot:
                    return new StellarVizAreaLightSpot(name, context.Scene, lightData, shaderGraphs);
                case StellarVizLightType.Rectangle:
                    return new StellarVizAreaLightRectangle(name, context.Scene, lightData, shaderGraphs);
                case StellarVizLightType.Cylinder:
                    return new StellarVizAreaLightCylinder(name, context.Scene, lightData, shaderGraphs);
                case StellarVizLightType.Disc:
                    return new StellarVizAreaLightDisk(name, context.Scene, lightData, shaderGraphs);
                // An IES light is built from the whole context, while every other light type
                // receives only context.Scene.
                case StellarVizLightType.Ies:
                   return new StellarVizPointLight(name,context, lightData, shaderGraphs);
                // Any enum value without a case above falls back to a directional light.
                default:
                    return new StellarVizDirectionalLight(name, context.Scene, lightData, shaderGraphs);
            }
        }

        public StellarVizLightType DetermineLightType(Light lightData, StellarVizShaderGraphs shaderGraphs)
        {
            ShaderGraph shaderGraph = null;
            // A missing or empty material leaves shaderGraph null, so only the shape and type
            // checks below can decide.
            string str = lightData.GetString("material");
            if (!string.IsNullOrEmpty(str))
                shaderGraph = shaderGraphs.Get(str);

            // The IES check comes before the shape check, so a graph with "ies_profile" wins over
            // any shape.
            if (shaderGraph != null)
            {
                // is this an IES light? (point light with IES profile)
                if (shaderGraph.HasEntry("ies_profile"))
                    return StellarVizLightType.Ies;
            }

            // is it an area light? (with or without spread -> spot)
            switch (lightData.LightShape)
            {
                case Light.LightShapes.Sphere:
                    // A sphere light whose graph has a "spread" entry becomes Spot; without a
                    // graph or that entry it stays Sphere.
                    if (shaderGraph != null && shaderGraph.HasEntry("spread")) return StellarVizLightType.Spot;
                    else return StellarVizLightType.Sphere;
                case Light.LightShapes.Rectangle:
                    return StellarVizLightType.Rectangle;
                case Light.LightShapes.Disk:
                    return StellarVizLightType.Disc;
                case Light.LightShapes.Cylinder:
                    return StellarVizLightType.Cylinder;
            }

            // Reached only for shapes outside the four cases above: non-area lights become Sphere,
            // and area lights become Directional.
            if (lightData.LightType != Light.LightTypes.Area)
                return StellarVizLightType.Sphere;
            
            return StellarVizLightType.Directional;
        }
    }
}
