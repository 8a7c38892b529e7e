/*
 * Produces a rough cost figure between 0 and 1 for rendering the current view.
 * EstimateCurrentViewComplexity walks every part of every model in the current model set and
 * counts the triangles of meshes found in the project's asset wrapper store. It weights each
 * part's triangles by a score from EstimateMaterialComplexity. The weighted total is mapped onto a
 * logarithmic scale and multiplied by EstimateScreenCoverage, which, for cameras that are not
 * perspective, estimates how much of the view the scene bounds fill. Each call reads the project
 * state afresh.
 */
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using System;

namespace Daldarix.Raytrace.Drawing.Viewer.View
{
    public class ViewComplexityHeuristicAnalyzer : IViewComplexityHeuristicAnalyzer
    {
        private readonly IDataProvider document;

        private readonly IProjectCurrents projectCurrents;
        private readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;
        private readonly IProjectPackageDataStoreProvider projectDataStoreProvider;
        private readonly IModelHelpers modelHelpers;

        public ViewComplexityHeuristicAnalyzer(IDataProvider document, IProjectCurrents projectCurrents, IProjectAssetAcquisitionManager projectAssetAcquisitionManager, IProjectPackageDataStoreProvider projectDataStoreProvider, IModelHelpers modelHelpers)
        {
            this.document = document;
            this.modelHelpers = modelHelpers;
            this.projectDataStoreProvider = projectDataStoreProvider;
            this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            this.projectCurrents = projectCurrents;
        }

        public float EstimateCurrentViewComplexity()
        {
            float numFaces = 0;
            foreach (IModelInstanceDataModel modelInstance in ((IWriteableCurrents)projectCurrents).CurrentModelSet.Models)
            {
                foreach (IPartInstanceDataModel partInstance in modelInstance.Parts)
                {
                    // Skips parts with no inventory part or no entry in the wrapper store. It also
                    // skips wrappers that are not meshes or have no faces.
                    if (partInstance != null && partInstance.InventoryPart != null && projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(partInstance.InventoryPart))
                    {
                        IMeshWrapper partWrapper = projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.GetValue(partInstance.InventoryPart) as IMeshWrapper;
                        if (partWrapper != null && partWrapper.Mesh != null && partWrapper.Mesh.HasAnyFaces)
                        {
                            // Each listed face counts as one triangle, and a strip with Count n
                            // adds n - 2 triangles, so 10 strip entries add 8.
                            int numTrianglesPart = 0;
                            if (partWrapper.Mesh.HasFaces)
                                numTrianglesPart += partWrapper.Mesh.Faces.Count;
                            if (partWrapper.Mesh.HasFacesStrip)
                                numTrianglesPart += partWrapper.Mesh.FacesStrip.Count - 2;
                            float materialComplexity = EstimateMaterialComplexity(partInstance.Material);
                            // Triangles are scaled by the material score. For example, 20,000
                            // triangles with no material (score 5) add 100,000.
                            numFaces += numTrianglesPart * materialComplexity;
                        }
                    }
                }
            }

            // Totals below 10,000 are raised to 10,000 so the log term starts at 0.
            if (numFaces < 10000)
            {
                numFaces = 10000;
            }

            // heuristic = (log2(n) - log2(10000)) / (22 - log2(10000)) × 0.5, clamped to [0, 1].
            // With log2(10000) ≈ 13.29, n = 100,000 gives (16.61 - 13.29) / 8.71 × 0.5 ≈ 0.19, n =
            // 2^22 gives 0.5, and 1 is reached only near 2^30.7.
            double log2 = Math.Log(10000, 2);
            double heuristic = MathHelpers.Clamp((Math.Log(numFaces, 2) - log2) / (22.0 - log2) * 0.5, 0, 1);

            float screenCoverage = EstimateScreenCoverage();
            // Coverage is kept within [0.2, 1], so a tiny model keeps a fifth of its face-based
            // score and the result stays in [0, 1].
            screenCoverage = MathHelpers.Clamp(screenCoverage, 0.2f, 1.0f);

            return (float)heuristic * screenCoverage;
        }

        /// <summary>
        /// Scores a material additively from a base of 5, which is also the score for a null
        /// material. Each map adds its cost: diffuse 1, specular 1, transparency 2, anisotropic 1,
        /// and bump 2, plus 10 more when the bump is used as displacement. The material type adds
        /// 1, or 8 for subsurface, so a subsurface material with a displacement bump scores 5 + 12
        /// + 8 = 25.
        /// </summary>
        private float EstimateMaterialComplexity(IInventoryMaterialDataModel partMaterial)
        {
            const float TRANSPARENCY_COST = 2.0f;
            const float ANISOTROPIC_COST = 1.0f;
            const float BUMP_DISPLACEMENT_COST = 10.0f;

            const float MATERIAL_GENERIC_COST = 1.0f;
            const float MATERIAL_CAR_PAINT_COST = 1.0f;
            const float MATERIAL_GLASS_COST = 1.0f;
            const float MATERIAL_THINFILM_COST = 1.0f;
            const float MATERIAL_SUBSURFACE_COST = 8.0f;

            float materialComplexity = 5.0f;

            if (partMaterial != null)
            {
                if (partMaterial.DiffuseMap != null)
                    ++materialComplexity;

                if (partMaterial.SpecularMap != null)
                    ++materialComplexity;

                if (partMaterial.TransparencyMap != null)
                    materialComplexity += TRANSPARENCY_COST;

                if (partMaterial.AnisotropicMap != null)
                    materialComplexity += ANISOTROPIC_COST;

                if (partMaterial.BumpMap != null)
                {
                    if (partMaterial.BumpAsDisplacement)
                        materialComplexity += BUMP_DISPLACEMENT_COST;

                    materialComplexity += 2.0f;
                }

                if (partMaterial.Material is MetallicPaintMaterial)
                    materialComplexity += MATERIAL_CAR_PAINT_COST;

                if (partMaterial.Material is GenericMaterial)
                    materialComplexity += MATERIAL_GENERIC_COST;

                if (partMaterial.Material is GlassMaterial)
                    materialComplexity += MATERIAL_GLASS_COST;

                if (partMaterial.Material is ThinFilmMaterial)
                    materialComplexity += MATERIAL_THINFILM_COST;

                if (partMaterial.Material is SubsurfaceMaterial)
                    materialComplexity += MATERIAL_SUBSURFACE_COST;
            }

            return materialComplexity;
        }

        /// <summary>
        /// Returns 1 for a missing or perspective camera, and also when the union of model and prop
        /// bounds is still inverted, meaning nothing was accumulated. Otherwise it compares the
        /// disc of the bounds' sphere with the visible area at the sphere's distance.
        /// </summary>
        private float EstimateScreenCoverage()
        {
            if (((IWriteableCurrents)projectCurrents).CurrentCamera == null || ((IWriteableCurrents)projectCurrents).CurrentCamera.CameraType == CameraTypes.Perspective)
            {
                return 1.0f;
            }

            AxisAlignedBoundingBox modelBox = new AxisAlignedBoundingBox();
            // Starts from an inverted box so that the first Union sets the real bounds.
            modelBox.SetAccumulationStartValues();
            foreach (IModelInstanceDataModel modelInstance in ((IWriteableCurrents)projectCurrents).CurrentModelSet.Models)
            {
                AxisAlignedBoundingBox modelInstanceBox = modelHelpers.GetModelInstanceWorldSpaceBoundingBox(modelInstance);
                modelBox.Union(modelInstanceBox.GetBoundingBox());
            }

            foreach (IPropInstanceDataModel propInstance in ((IWriteableCurrents)projectCurrents).CurrentScene.Props)
            {
                modelBox.Union(modelHelpers.GetModelInstanceWorldSpaceBoundingBox(propInstance).GetBoundingBox());
            }

            if (modelBox.IsInverted())
            {
                return 1.0f;
            }

            BoundingSphere modelSphere = modelBox.GetBoundingSphere();

            // The frustum's aspect is the camera's AspectRatio x divided by y, with a near plane
            // of 0.1 and a far plane of 100.
            Daldarix.Common.Base.GeometryMath.Frustum cameraFrustum = CameraHelpers.GenerateFrustum(((IWriteableCurrents)projectCurrents).CurrentCamera, ((IWriteableCurrents)projectCurrents).CurrentCamera.AspectRatio.x / ((IWriteableCurrents)projectCurrents).CurrentCamera.AspectRatio.y, 0.1f, 100.0f);

            // Distance from the camera position, taken from the d row of its matrix, to the sphere
            // center.
            float distance = Float3.Distance(cameraFrustum.CameraMatrix.d, modelSphere.Center);

            // Visible height is 2 · d · tan(vfov / 2). At d = 10 and a 60° field it is about
            // 11.55, which gives an area of about 200 at aspect 1.5. A sphere of radius 2 (disc
            // area 12.57) then covers about 0.063, which the caller raises to 0.2.
            float orthographicVisibleHeightAtDepth = distance * (float)Math.Tan(cameraFrustum.PerspectiveVFov * 0.5f) * 2.0f;
            float visibleArea = orthographicVisibleHeightAtDepth * orthographicVisibleHeightAtDepth * cameraFrustum.AspectRatio;

            return MathHelpers.Clamp(((float)Math.PI * modelSphere.Radius * modelSphere.Radius) / visibleArea, 0, 1);
        }
    }
}
