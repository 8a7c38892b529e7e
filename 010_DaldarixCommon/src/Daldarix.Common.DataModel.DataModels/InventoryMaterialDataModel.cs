/*
 * Settable inventory material: the material definition plus one texture per map kind. Each map
 * stays null until it is assigned.
 */
using System;
using Daldarix.Common.Graphics.Material;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// A material of the project inventory.
    /// </summary>
    public class InventoryMaterialDataModel : IInventoryMaterialDataModel
    {
        /// <summary>
        /// Each new instance gets a fresh Guid, so the value must be set explicitly to keep an
        /// item's identity when it is recreated.
        /// </summary>
        public Guid Guid { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public UserMaterial Material { get; set; }

        public IInventoryTextureDataModel DiffuseMap { get; set; }

        public IInventoryTextureDataModel SpecularMap { get; set; }

        public IInventoryTextureDataModel TransparencyMap { get; set; }

        public IInventoryTextureDataModel AnisotropicMap { get; set; }

        public IInventoryTextureDataModel BumpMap { get; set; }

        public bool BumpAsDisplacement { get; set; }
    }
}
