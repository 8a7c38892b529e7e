using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Material;

namespace Daldarix.Common.Project.Base
{
    /// <summary>
    /// Reduces MDL materials to the PBR values the raster preview draws with.
    /// </summary>
    public static class DistillationManager
    {
        /// <summary>
        /// Sets the PBR values of a generic MDL material from its parameters of matching names
        /// (a colour parameter named like "color" or "albedo" for the diffuse colour, and
        /// "roughness", "metallic", "ior", "transparency"); values without such a parameter stay.
        /// Other materials are left alone.
        /// </summary>
        public static void DistillSync(InventoryMaterialDataModel material)
        {
            if (!(material.Material is GenericMdlMaterial mdl))
            {
                return;
            }

            foreach (MaterialParameterItem item in mdl.MaterialParameterItemList)
            {
                string name = item.ParameterName?.ToLowerInvariant() ?? string.Empty;
                if (item.ParameterValue is Color3F color && (name.Contains("color") || name.Contains("albedo")))
                {
                    mdl.DiffuseColor = color;
                }
                else if (item.ParameterValue is float value)
                {
                    if (name.Contains("roughness"))
                    {
                        mdl.SpecularRoughness = value;
                    }
                    else if (name.Contains("metallic"))
                    {
                        mdl.PbrMetallic = value;
                    }
                    else if (name.Contains("ior"))
                    {
                        mdl.IndexOfRefraction = value;
                    }
                    else if (name.Contains("transparency"))
                    {
                        mdl.PbrTransparency = value;
                    }
                }
            }
        }
    }
}
