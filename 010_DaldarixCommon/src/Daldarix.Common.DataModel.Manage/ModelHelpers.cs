using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// Geometry of placed models from the meshes in the project data store. Models are placed in
    /// the project's coordinates, so a model's bounds are its world bounds.
    /// </summary>
    public class ModelHelpers : IModelHelpers
    {
        private readonly IProjectPackageDataStoreProvider projectDataStoreProvider;

        public ModelHelpers(IProjectPackageDataStoreProvider projectDataStoreProvider)
        {
            this.projectDataStoreProvider = projectDataStoreProvider;
        }

        /// <summary>
        /// Inverted when none of the model's parts has a loaded mesh.
        /// </summary>
        public AxisAlignedBoundingBox GetModelInstanceWorldSpaceBoundingBox(IModelInstanceDataModel modelInstance)
        {
            var box = new AxisAlignedBoundingBox();
            box.SetAccumulationStartValues();
            foreach (var part in modelInstance.Parts)
            {
                var meshWrapper = projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.GetValue(part.InventoryPart) as IMeshWrapper;
                if (meshWrapper?.Mesh == null)
                {
                    continue;
                }

                foreach (var vertex in meshWrapper.Mesh.Vertices)
                {
                    box.Union(new AxisAlignedBoundingBox(vertex, vertex));
                }
            }

            return box;
        }
    }
}
