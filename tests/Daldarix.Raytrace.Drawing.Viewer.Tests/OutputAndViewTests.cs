/*
 * Tests for viewer helpers: picking the next free output file name, converting target buffers to
 * byte arrays, estimating view complexity from mesh and material cost, and reading texture URIs.
 * One temp folder is removed in a finally block. The complexity test builds a project document, a
 * camera and currents, and acquires a procedural sphere into the asset store before its cost
 * counts. TextureModel and SceneModel are minimal fakes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Raytrace.Drawing.Viewer.Extensions;
using Daldarix.Raytrace.Drawing.Viewer.Render;
using Daldarix.Raytrace.Drawing.Viewer.View;
using Xunit;

namespace Daldarix.Raytrace.Drawing.Viewer.Tests
{
    public class OutputAndViewTests
    {
        [Fact]
        public void NextOutputNameFollowsTheHighestNumberInTheFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "viewer-names-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // An empty folder gives the base name without a number.
                Assert.Equal(Path.Combine(folder, "Render.png"), ImageOutputHelper.GetNextAvailableOutputFilename(folder, "Render", ".png"));
                // Only numbers following the base name count. The 7 in a .jpg with a suffix
                // counts, while "x" and another base name do not, so the next number is 8.
                foreach (var name in new[] { "Render.png", "Render 2.png", "Render 7_final.jpg", "Render x.png", "Other 9.png" })
                {
                    File.WriteAllText(Path.Combine(folder, name), string.Empty);
                }
                Assert.Equal(Path.Combine(folder, "Render 8.png"), ImageOutputHelper.GetNextAvailableOutputFilename(folder, "Render", ".png"));
                // The final true argument returns the plain name even though that file exists.
                Assert.Equal(Path.Combine(folder, "Render.png"), ImageOutputHelper.GetNextAvailableOutputFilename(folder, "Render", ".png", true));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void BufferConversionsSwapRedAndBlueAndFlipOrClampAsNamed()
        {
            var target = new MemoryTarget(2, 2).Add(RenderLayers.Beauty, PixelFormats.Rgba_Fm, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 });
            // Bytes 0 and 2 of each pixel trade places, and the rows keep their order.
            Assert.Equal(new byte[] { 3, 2, 1, 4, 7, 6, 5, 8, 11, 10, 9, 12, 15, 14, 13, 16 }, ImageOutputHelper.ConvertIntPtrToBytesAndFlipRB(target));
            // The rows are reversed, so the bottom row's pixels come last, and every alpha byte is
            // set to 255.
            Assert.Equal(new byte[] { 11, 10, 9, 255, 15, 14, 13, 255, 3, 2, 1, 255, 7, 6, 5, 255 },
                         ImageOutputHelper.ConvertIntPtrToBytesAndFlipVerticallyAndSwapRBAndMakeOpaque(target));
            // The middle row of an odd height is swapped and made opaque too.
            var odd = new MemoryTarget(1, 3).Add(RenderLayers.Beauty, PixelFormats.Rgba_Fm, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 });
            // In an odd height the middle row stays in place, but it is still swapped and made
            // opaque.
            Assert.Equal(new byte[] { 11, 10, 9, 255, 7, 6, 5, 255, 3, 2, 1, 255 },
                         ImageOutputHelper.ConvertIntPtrToBytesAndFlipVerticallyAndSwapRBAndMakeOpaque(odd));

            // Float channels become bytes: 1 becomes 255, 0.5 becomes 128, 0 becomes 0, and the
            // alpha of 2 is clamped to 255. Red and blue are then swapped, which gives 0, 128,
            // 255, 255.
            var hdr = new MemoryTarget(1, 1) { IsHdr = true }.Add(RenderLayers.Beauty, PixelFormats.Rgba_32F, 1f, 0.5f, 0f, 2f);
            Assert.Equal(new byte[] { 0, 128, 255, 255 }, ImageOutputHelper.ConvertIntPtrToBytesAndFlipRB(hdr));
        }

        [Fact]
        public void ComplexityGrowsWithMaterialCostAndShrinksWithScreenCoverage()
        {
            var document = new ProjectDocument();
            // The camera sits 10 units out on the z axis, looks at the origin, and has a 60 degree
            // field of view.
            var camera = new CameraModel { Transform = Matrix34.LookAt(new Float3(0, 0, 10), Float3.Origin, Float3.YAxis), FieldOfView = (float)(Math.PI / 3) };
            var view = new ProjectCurrents { CurrentCamera = camera, CurrentModelSet = document.ModelSet, CurrentScene = new SceneModel() };
            var analyzer = new ViewComplexityHeuristicAnalyzer(document, view, null, document, new ModelHelpers(document));
            // With no models the estimate is 0.
            Assert.Equal(0f, analyzer.EstimateCurrentViewComplexity());

            // The part's mesh counts once it is acquired into the store.
            var part = new PartInstanceDataModel
            {
                InventoryPart = new InventoryPartDataModel { AssetHandle = new ProceduralMeshHandle(ProceduralMeshType.Sphere, new ProceduralSphereData(1f)) }
            };
            document.AddModel(new ModelInstanceDataModel { Parts = { part } });
            // A model that has been added still adds nothing until its asset is acquired.
            Assert.Equal(0f, analyzer.EstimateCurrentViewComplexity());
            new ProjectAssetAcquisitionManager(document).AcquireRelevantAssets(view, false, null);

            // 4096 triangles at the base cost 5: (log2(20480) - log2(10000)) / (22 - log2(10000)) / 2.
            Assert.Equal(0.059354f, analyzer.EstimateCurrentViewComplexity(), 4);

            // A displaced bump (2 + 10) on a subsurface material (8) costs 25 per triangle.
            part.Material = new InventoryMaterialDataModel { BumpMap = new TextureModel(), BumpAsDisplacement = true, Material = new SubsurfaceMaterial() };
            // 4096 triangles at 25 each make 102400, and log2 of that is about 16.64. (16.64 -
            // 13.29) / 8.71 / 2 is about 0.1926.
            Assert.Equal(0.19261f, analyzer.EstimateCurrentViewComplexity(), 4);

            // Orthographic views weigh by the sphere's share of the view, at least a fifth.
            part.Material = null;
            // From 10 units away, the sphere's share of the orthographic view falls under the
            // floor, so the result is the base value times 0.2.
            camera.CameraType = CameraTypes.Orthographic;
            Assert.Equal(0.059354f * 0.2f, analyzer.EstimateCurrentViewComplexity(), 4);
            // From 1.5 units away the factor reaches 1, giving back the base value.
            camera.Transform = Matrix34.LookAt(new Float3(0, 0, 1.5f), Float3.Origin, Float3.YAxis);
            Assert.Equal(0.059354f, analyzer.EstimateCurrentViewComplexity(), 4);
        }

        [Fact]
        public void TextureUriHelpersGiveUnescapedPathsForUriHandlesOnly()
        {
            var texture = new TextureModel { AssetHandle = new UriImageHandle(new Uri("file:///tmp/My%20Texture.png")) };
            // GetImageUri returns the Uri unchanged, while GetImagePath unescapes %20 into a
            // space.
            Assert.Equal(new Uri("file:///tmp/My%20Texture.png"), texture.GetImageUri());
            Assert.Equal("/tmp/My Texture.png", texture.GetImagePath());

            texture.AssetHandle = new UriImageHandle(new Uri("textures/a%20b.png", UriKind.Relative));
            // Relative URIs are unescaped the same way.
            Assert.Equal("textures/a b.png", texture.GetImagePath());

            // A handle that is not a URI handle gives null from both helpers.
            texture.AssetHandle = new ProceduralMeshHandle(ProceduralMeshType.Plane, null);
            Assert.Null(texture.GetImageUri());
            Assert.Null(texture.GetImagePath());
        }

        /// <summary>
        /// Minimal texture model. Here it also serves as the bump map in the complexity test.
        /// </summary>
        private class TextureModel : IInventoryTextureDataModel
        {
            public Guid Guid { get; } = Guid.NewGuid();
            public string Name => "texture";
            public AssetHandle AssetHandle { get; set; }
            public bool Active => true;
            public TextureUsage TextureUsage => TextureUsage.Bump;
            public TextureOperations TextureOperations { get; } = new TextureOperations();
            public TextureSettings TextureSettings { get; } = new TextureSettings();
        }

        /// <summary>
        /// A scene with no props.
        /// </summary>
        private class SceneModel : ISceneDataModel
        {
            public Guid Guid { get; } = Guid.NewGuid();
            public string Name => "scene";
            public IEnumerable<IPropInstanceDataModel> Props { get; } = new IPropInstanceDataModel[0];
        }
    }
}
