/*
 * Loads an IES light profile's text from a file path when one is given. A read failure is logged
 * with the profile name and path and leaves Data null.
 */
using LANLETRA.ProRender.Common;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;
using System;
using System.Numerics;

namespace LANLETRA.ProRender.Adapter.Viz
{
    class VizLightProfile
    {
        public string Path { get; }
        public string ShaderGraphName { get; }
        public string Data { get; }

        /// <summary>
        /// True only when text was read and is not blank.
        /// </summary>
        public bool HasData => !String.IsNullOrWhiteSpace(Data);

        public VizLightProfile(string name, string shaderGraphName, string path)
        {
            ShaderGraphName = shaderGraphName;
            Path = path;
            
            if (!String.IsNullOrWhiteSpace(path))
            {
                try
                {
                    Data = System.IO.File.ReadAllText(path);
                }
                catch (Exception ex)
                {
                    RprLog.Logger.Error($"Unable to read IES profile {name} at {path}. {ex}");
                }                
            }
        }
    }
}
