/*
 * xUnit tests that pin the renderer contracts. They check that the tile splitter covers a frame
 * exactly once in a fixed row order, that alias enum members share one value, and that Options
 * stores attributes and converts them when read. They also check that requirement entries built
 * per GPU pass or fail by comparing actual and required values. Splitter and Requirements are
 * small subclasses that let the abstract bases run with fixed settings. Machine and Gpu describe a
 * one-GPU system, so the requirement test expects exactly one set of entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Xunit;

namespace Daldarix.Common.Tests
{
    public class RendererContractTests
    {
        /// <summary>
        /// Concrete subclass whose only job is to reach the abstract ATileSplitter constructor with
        /// an alignment, the square-tile flag and the row order.
        /// </summary>
        private class Splitter : ATileSplitter
        {
            public Splitter(int alignment, bool squareTiles, bool topDown)
                : base(alignment, squareTiles, topDown)
            {
            }
        }

        /// <summary>
        /// The cases are a large frame, sizes that are not multiples of the limits, a one-pixel
        /// limit smaller than the alignment, and square tiles whose limits differ.
        /// </summary>
        [Theory]
        [InlineData(1920, 1080, 512, 512, 2, false)]
        [InlineData(1001, 333, 300, 200, 2, false)]
        [InlineData(7, 5, 1, 1, 2, false)]
        [InlineData(640, 480, 500, 300, 4, true)]
        public void TilesCoverEveryPixelOnceWithinTheLimitOnAlignedEdges(int width, int height, int maxWidth, int maxHeight, int alignment, bool square)
        {
            var tiles = new Splitter(alignment, square, false).Split(new Int2(width, height), new Int2(maxWidth, maxHeight));

            // Per-pixel hit counts. A tile reaching past the frame would index outside this array
            // and throw, which fails the test.
            var covered = new int[width, height];
            foreach (var tile in tiles)
            {
                // BL and TR are inclusive corners, so both loops use <=.
                for (var x = tile.BL.X; x <= tile.TR.X; x++)
                {
                    for (var y = tile.BL.Y; y <= tile.TR.Y; y++)
                    {
                        covered[x, y]++;
                    }
                }

                // Square tiles take the smaller limit on both axes. For 500 by 300 with alignment
                // 4, both limits become 300.
                var limitX = square ? Math.Min(maxWidth, maxHeight) : maxWidth;
                var limitY = square ? Math.Min(maxWidth, maxHeight) : maxHeight;
                // The limit is rounded down to a multiple of the alignment but never below one
                // alignment step. For the 7 by 5 case with limit 1 and alignment 2, 1 / 2 * 2 is
                // 0, so Max allows tiles up to 2 wide. The lower bound is 1 because tiles at the
                // frame edge may be narrower.
                Assert.InRange(tile.Width, 1, Math.Max(alignment, limitX / alignment * alignment));
                Assert.InRange(tile.Height, 1, Math.Max(alignment, limitY / alignment * alignment));
                // Only the bottom-left corner must sit on the alignment grid. The far edges may
                // end at an unaligned frame border.
                Assert.Equal(0, tile.BL.X % alignment);
                Assert.Equal(0, tile.BL.Y % alignment);
            }

            // Every count equal to 1 means there are no gaps and no overlaps.
            Assert.All(covered.Cast<int>(), count => Assert.Equal(1, count));
        }

        [Fact]
        public void TilesComeRowByRowFromTheBottomOrTheTop()
        {
            // A 100 by 100 frame in 50-pixel tiles gives a 2 by 2 grid. Bottom-up order walks the
            // rows y = 0 and then y = 50, each from left to right.
            var bottomUp = new Splitter(2, false, false).Split(new Int2(100, 100), new Int2(50, 50));
            Assert.Equal(new[] { (0, 0), (50, 0), (0, 50), (50, 50) }, bottomUp.Select(t => (t.BL.X, t.BL.Y)));

            // Top-down order only reverses the rows. Within a row the tiles still run from left to
            // right.
            var topDown = new Splitter(2, false, true).Split(new Int2(100, 100), new Int2(50, 50));
            Assert.Equal(new[] { (0, 50), (50, 50), (0, 0), (50, 0) }, topDown.Select(t => (t.BL.X, t.BL.Y)));

            // A frame with zero width yields no tiles at all.
            Assert.Empty(new Splitter(2, false, false).Split(new Int2(0, 10), new Int2(50, 50)));
        }

        [Fact]
        public void EachCallersSpellingReachesTheSameValue()
        {
            // The viewport's choice reaches the Stellar renderer's branches and ProRender's modes.
            Assert.Equal(RenderingMethodEnum.RealtimePreview, RenderingMethodEnum.Fast);
            Assert.Equal(RenderingMethodEnum.GpuPathTracing, RenderingMethodEnum.Accurate);
            Assert.Equal(RenderingMethodEnum.Distributed, RenderingMethodEnum.Cluster);
            Assert.Equal(RenderingMethodEnum.RM_PROGRESSIVE, RenderingMethodEnum.Accurate);
            // Realtime must stay a separate value from Fast, even though Fast aliases
            // RealtimePreview.
            Assert.NotEqual(RenderingMethodEnum.Realtime, RenderingMethodEnum.Fast);

            Assert.Equal(RenderResult.Completed, RenderResult.Complete);
            Assert.Equal(RenderResult.Cancelled, RenderResult.Cancel);
            Assert.Equal(RenderResult.Error, RenderResult.Failed);
            Assert.Equal(RendererErrorCodeEnum.Unknown, RendererErrorCodeEnum.UnknownError);
            Assert.Equal(ClusterStatus.Connected, ClusterStatus.Ready);
            Assert.Equal(GpuVendor.Nvidia, GpuVendor.NVidia);
            Assert.Equal(CameraTypes.SphericalStereoscopic, CameraTypes.LatLng360);
            Assert.Equal(CapabilityLevel.NotSupported, CapabilityLevel.Unsupported);

            Assert.Equal((RenderLayers)0, RenderLayers.NONE);
            Assert.Equal(RenderLayers.LAYER_BEAUTY, RenderLayers.Color);
            Assert.Equal(RenderLayers.LAYER_BEAUTY, RenderLayers.Beauty);
            // Every layer is one flag, so a set of layers splits into its layers.
            var layers = Enum.GetValues(typeof(RenderLayers)).Cast<int>().Where(v => v != 0).Distinct().ToList();
            // v & (v - 1) clears the lowest set bit, so the result is 0 only for a single bit: 8 &
            // 7 is 0, while 12 & 11 is 8. Zero (NONE) is dropped first, and Distinct removes alias
            // duplicates.
            Assert.All(layers, v => Assert.Equal(0, v & (v - 1)));

            Assert.Equal(TextureChannel.Diffuse, TextureChannel.Albedo);
            Assert.Equal(TextureChannel.Normal, TextureChannel.BumpMap);
            Assert.Equal(TextureChannel.Cutout, TextureChannel.TransparencyMap);
            Assert.Equal(TextureChannel.Specular, TextureChannel.Reflective);
            Assert.Equal(TextureChannel.AnisotropyRotation, TextureChannel.Rotation);

            Assert.Equal(PixelFormats.Rgba_Fm, (PixelFormats)1);
            // Rgba8 reports 4 channels of 1 byte each, and Unit3_Fm reports 3 channels of 4 bytes
            // each.
            Assert.Equal((4, 1), (PixelFormats.Rgba8.GetChannelCount(), PixelFormats.Rgba8.GetByteCountPerChannel()));
            Assert.Equal((3, 4), (PixelFormats.Unit3_Fm.GetChannelCount(), PixelFormats.Unit3_Fm.GetByteCountPerChannel()));
        }

        [Fact]
        public void AssigningAnAttributeStoresANewEntryAndGettersConvert()
        {
            var options = new Options();
            options.AssignAttribute("env_rotation", 1.5f);
            // A copy of the dictionary keeps the old entry object so it can be compared after the
            // second assignment.
            var before = new Dictionary<string, AttributeEntry>(options.Attributes);
            options.AssignAttribute("env_rotation", 1.5f);
            // Assigning even the same value stores a new entry object instead of updating the old
            // one.
            Assert.NotSame(before["env_rotation"], options.Attributes["env_rotation"]);

            options.AssignAttribute("progressive_rendering_max_samples", 64);
            options.AssignAttribute("material", new Ref { Reference = "paint" });
            options.AssignAttribute("projection_type", ProjectionType.Cylindrical);
            // The getters convert types: an int stored here reads back as a float, a Ref reads
            // back as its Reference string, and an enum reads back as its integer value.
            Assert.Equal(64f, options.GetFloat("progressive_rendering_max_samples"));
            Assert.Equal("paint", options.GetString("material"));
            Assert.Equal(3, options.GetInt("projection_type"));
            // A missing key returns the given default, or false from GetBool when no default is
            // given.
            Assert.Equal(0.5f, options.GetFloat("missing", 0.5f));
            Assert.False(options.GetBool("missing"));
        }

        /// <summary>
        /// Fake GPU with 8 GiB (1L &lt;&lt; 33 bytes) of dedicated memory.
        /// </summary>
        private class Gpu : IGpuInfo
        {
            public string Description => "gpu";
            public long Luid => 7;
            public long DedicatedVideoMemory => 1L << 33;
            public GpuVendor Vendor => GpuVendor.Nvidia;
        }

        /// <summary>
        /// Fake system that reports the single Gpu above.
        /// </summary>
        private class Machine : ISystemInfo
        {
            public IEnumerable<IGpuInfo> GpuInfoList { get; } = new[] { new Gpu() };
            public long MaxGpuMemory => 1L << 33;
            public bool HasCudaGpus => true;
            public bool SupportsAvx2 => true;
        }

        /// <summary>
        /// Returns the same three entries for any GPU. The constructor arguments are the type, the
        /// required value and then the actual value, as the checks below show.
        /// </summary>
        private class Requirements : AllRequirements
        {
            protected override IEnumerable<RequirementEntry> CreateGpuRequirements(IGpuInfo gpu, ISystemInfo systemInfo)
            {
                yield return new RequirementEntry(RequirementType.CudaComputeCapability, new Version(6, 0), new Version(8, 6));
                yield return new RequirementEntry(RequirementType.SystemMemoryMb, 16384, 8192);
                yield return new RequirementEntry(RequirementType.DX11, true, true);
            }
        }

        [Fact]
        public void RequirementsArePerGpuAndMetByAtLeastTheRequiredValue()
        {
            var requirements = AllRequirements.Create<Requirements>(new Machine());
            var entries = requirements.GpuRequirements.SelectMany(kv => kv.Value).ToList();
            // One GPU times three entries gives 3.
            Assert.Equal(3, entries.Count);

            // The actual 8.6 is at least the required 6.0, so the check reports Supported. Raising
            // the requirement to 9.0 turns it into NotSupported.
            Assert.Equal(CapabilityLevel.Supported, RequirementChecker.CheckVersion(entries[0]));
            entries[0].RequiredValue = new Version(9, 0);
            Assert.Equal(CapabilityLevel.NotSupported, RequirementChecker.CheckVersion(entries[0]));
            // The actual 8192 is below the required 16384. Setting the actual value equal to the
            // requirement is enough to pass.
            Assert.Equal(CapabilityLevel.NotSupported, RequirementChecker.CheckInt32(entries[1]));
            entries[1].ActualValue = 16384;
            Assert.Equal(CapabilityLevel.Supported, RequirementChecker.CheckInt32(entries[1]));
            Assert.Equal(CapabilityLevel.Supported, RequirementChecker.CheckBoolean(entries[2]));
            // A null actual value fails the Boolean check.
            entries[2].ActualValue = null;
            Assert.Equal(CapabilityLevel.NotSupported, RequirementChecker.CheckBoolean(entries[2]));
        }
    }
}
