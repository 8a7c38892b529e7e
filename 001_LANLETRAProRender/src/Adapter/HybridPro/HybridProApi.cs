/*
 * Sets up the HybridPro backend. It discovers usable GPUs by test-creating a context on each
 * device the post-processing library reports. It creates a working context with VRAM-scaled memory
 * pools and Vulkan interop shared with a post-processing context. It caches one render loop per
 * context id and hands out renderers and render targets, or mocks when no context can be made.
 * Unmanaged properties are passed as key/pointer pairs ending in zero, pointing at stack locals
 * that must outlive the context constructor call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RprPp;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.EULAResources;
using Daldarix.LocalizationResources.MainResources;
using Daldarix.UDrive.Drawing.Interfaces;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr.HybridPro;

namespace LANLETRA.ProRender.Adapter.HybridPro
{
	// ReSharper disable once InconsistentNaming
	// ReSharper disable once ClassNeverInstantiated.Global
	internal class HybridProApi : RprApi
	{
		/// <summary>
		/// Keys for context-creation properties; in the property list each key is followed by a
		/// pointer to its value.
		/// </summary>
		private const uint HybridAccMemorySizeProperty = 0x1601;
		private const uint HybridMeshMemorySizeProperty = 0x1602;
		private const uint HybridStagingMemorySizeProperty = 0x1603;
		private const uint HybridScratchMemorySizeProperty = 0x1604;
		private const int VkInteropInfoProperty = 0x5601;

		/// <summary>
		/// Never below 1, so a zero environment setting still requests one frame in flight from
		/// both the post-processing context and the renderer.
		/// </summary>
		private static uint FramesInFlight => Math.Max(EnvironmentVariables.FramesInFlight, 1);

		/// <summary>
		/// Builds a new list on each access; only colour and contour AOV layers are offered by this
		/// backend.
		/// </summary>
		private static List<RenderLayers> SupportedRenderLayers => new List<RenderLayers>
		{
			RenderLayers.ColourAov, 
			RenderLayers.ContourAov
		};

		public HybridProApi(IDeviceManager deviceManager, ISystemInfo systemInfo) : base(deviceManager, systemInfo, SupportedRenderLayers, true)
		{
			NoCpuWarningDetails = new RendererNoCpuWarningDetails()
			{
                Message = MainResource.MA_NO_HARDWARE_SUPPORT,
                LinkOneText = MainResource.MA_GPU_Certification_link,
                LinkOne = eula.GPU_Certification_URL,
                LinkTwoText = MainResource.MA_GPU_Benchmarks_link,
                LinkTwo = eula.GPU_Benchmarks_URL,
			};
            WarningDetails = new RendererApiDriverWarningDetails()
            {
                Message = MainResource.MA_NO_HARDWARE_SUPPORT,
                LinkOneText = MainResource.MA_GPU_Certification_link,
                LinkOne = eula.GPU_Certification_URL,
                LinkTwoText = MainResource.MA_GPU_Benchmarks_link,
                LinkTwo = eula.GPU_Benchmarks_URL,
            };
		}

		/// <summary>
		/// Probes each device by building a throwaway post-processing context and a HybridPro
		/// context on it. A device is kept only if both creations succeed and a GPU with the same
		/// LUID exists in systemInfo. CUDA GPUs must also pass IsSupportedNvidiaGpu. Any exception
		/// is logged and skips just that device.
		/// </summary>
		internal override List<RprDevice> GetGpuDevices(ISystemInfo systemInfo)
		{
			var devices = new List<RprDevice>();
			var rprppCount = RprPpDeviceInfo.GetDeviceCount();
			for (uint rprppDeviceId = 0; rprppDeviceId < rprppCount; rprppDeviceId++)
			{
				string probeString = $"Probe for rprppDeviceId = {rprppDeviceId}: ";
				RprLog.Info($"{probeString}started");
				try
				{
					var name = RprPpDeviceInfo.GetName(rprppDeviceId);
					bool supportGpuDenoiser = RprPpDeviceInfo.SupportGpuDenoiser(rprppDeviceId);
					bool supportHardwareRt = RprPpDeviceInfo.SupportHardwareRayTracing(rprppDeviceId);
					var luid = RprPpDeviceInfo.GetLUID(rprppDeviceId);
					RprLog.Info(probeString +
					            $"name = {name}, luid = {luid}, supportHardwareRT = {supportHardwareRt}, supportGpuDenoiser = {supportGpuDenoiser}");
					// Disposed at the end of each iteration; it only has to prove that the device
					// can host a context.
					using var rprpp = new RprPpContext(rprppDeviceId, FramesInFlight);
					var releaseSemaphores = rprpp.AovsReleasedSemaphores.Select(s => s.Ptr).ToArray();
					unsafe
					{
						fixed (IntPtr* syncSemaphorePtrs = &releaseSemaphores[0])
						{
							var deviceInstance = new VkInteropInfo.VkInstance()
							{
								device = rprpp.Device.Ptr,
								physical_device = rprpp.PhysicalDevice.Ptr
							};
							// interopInfo and deviceInstance are stack locals and the array is
							// pinned only inside this block, which is why the probe context is
							// created here.
							var interopInfo = new VkInteropInfo
							{
								instance_count = 1,
								instances = &deviceInstance,
								main_instance_index = 0,
								frames_in_flight = FramesInFlight,
								framebuffers_release_semaphores = (IntPtr)syncSemaphorePtrs
							};
							// Key/value pairs terminated by IntPtr.Zero.
							var props = new List<IntPtr>()
							{
								new IntPtr(VkInteropInfoProperty), (IntPtr)(&interopInfo),
								IntPtr.Zero 
							};
							using var ctx = new RadeonProRender.RprContext("HybridPro.dll", CreationFlags.ENABLE_GPU8,
								props.ToArray(), RprCachePath);
							// With no LUID match the device is dropped with a warning.
							IGpuInfo gpuInfo = systemInfo.GpuInfoList.FirstOrDefault((IGpuInfo inf) => inf.Luid == luid);
							if (gpuInfo != null)
							{
								if (gpuInfo is ICudaGpuInfo cudaGpu && !IsSupportedNvidiaGpu(cudaGpu))
								{
									RprLog.Warn($"{probeString}{name} is nvidia gpu that doesn't meet requirements so we skip it");
								}
								else
								{
									devices.Add(new RprDevice(gpuInfo, CreationFlags.ENABLE_GPU8, rprppDeviceId, supportHardwareRt));
									RprLog.Info($"{probeString}successful, GPU name = {name}");
								}
							}
							else
							{
								RprLog.Warn($"{probeString}couldn't find appropriate gpuInfo by LUID");
							}
						}
					}
				}
				catch (Exception e)
				{
					RprLog.Error($"{probeString}failed, {e}");
				}
			}
            return devices;
		}

		/// <summary>
		/// Clamp(2048, 64, 4095) returns 2048, Clamp(10, 64, 4095) returns 64 and Clamp(8000, 64,
		/// 4095) returns 4095.
		/// </summary>
		private static uint Clamp(uint value, uint min, uint max)
		{
			if (value < min)
			{
				return min;
			}

			if (value > max)
			{
				return max;
			}

			return value;
		}

		/// <summary>
		/// Picks the first enabled GPU, or else the first GPU, and sizes four HybridPro memory
		/// pools from its VRAM. It then appends Vulkan interop info for a new post-processing
		/// context, creates the HybridPro context and hands its framebuffer-ready semaphores back
		/// to the post-processing context.
		/// </summary>
		internal override RprApiContext CreateContext(string contextId, string rprCachePath, RprDevices devices)
		{
			var isThumbnailRendering = contextId.StartsWith("thumbnail_scene");
			var device = devices.EnabledGPUs.Values.FirstOrDefault() ?? devices.GPUs.FirstOrDefault();
			// Thumbnails use a ratio of 1, which always lands in the halving branch; otherwise the
			// ratio is dedicated VRAM in GB.
			var memoryBasedQualityRatio = isThumbnailRendering
				? 1
				: device.GpuInfo.DedicatedVideoMemory.BytesToGB();
			var cpCreationFlags = device.Flag;
			var props = new List<IntPtr>();
			uint accMemSizeMB = 1024;
			uint mutableMemSizeMB = 1024;
			uint stagingMemSizeMB = 512;
			// Baseline sizes hold for ratios from 5 up to but not including 10. For example, 4 GB
			// halves them to 512/512/256/123 and 12 GB doubles them to 2048/2048/1024/492.
			uint scratchMemSizeMB = 246;

			// render thumbnails in lower quality if VRAM is limited
			if (isThumbnailRendering || memoryBasedQualityRatio < 5)
			{
				accMemSizeMB /= 2;
				mutableMemSizeMB /= 2;
				stagingMemSizeMB /= 2;
				scratchMemSizeMB /= 2;
			}
			// and higher quality for high VRAM cards
			else if (memoryBasedQualityRatio >= 10)
			{
				accMemSizeMB *= 2;
				mutableMemSizeMB *= 2;
				stagingMemSizeMB *= 2;
				scratchMemSizeMB *= 2;
			}
			
			// override with environment variables if set
			if (!isThumbnailRendering && EnvironmentVariables.HybridProAccMemorySizeInMB is { } accMemSize)
			{
				// Environment overrides replace the scaled value outright but are ignored for
				// thumbnails, and they still pass through the clamp below.
				accMemSizeMB = accMemSize;
			}
			if (!isThumbnailRendering && EnvironmentVariables.HybridProMeshMemorySizeInMB is { } meshMemSize)
			{
				mutableMemSizeMB = meshMemSize;
			}
			if (!isThumbnailRendering && EnvironmentVariables.HybridProStagingMemorySizeInMB is { } stagingMemSize)
			{
				stagingMemSizeMB = stagingMemSize;
			}
			if (!isThumbnailRendering && EnvironmentVariables.HybridProScratchMemorySizeInMB is { } scratchMemSize)
			{
				scratchMemSizeMB = scratchMemSize;
			}
			
			// clamp the values to reasonable range
			accMemSizeMB = Clamp(accMemSizeMB, 64, 4095);
			// All four pools end within 64–4095 MB; for example, an override of 8000 becomes 4095.
			mutableMemSizeMB = Clamp(mutableMemSizeMB, 64, 4095);
			stagingMemSizeMB = Clamp(stagingMemSizeMB, 64, 4095);
			scratchMemSizeMB = Clamp(scratchMemSizeMB, 64, 4095);
			// apply memory configuration
			props.Add((IntPtr)HybridAccMemorySizeProperty);
			RprLog.Info($"RPR_CONTEXT_CREATEPROP_HYBRID_ACC_MEMORY_SIZE = {accMemSizeMB}MB");
			// The local is overwritten with the converted size and the list stores that local's
			// address, so it must stay in scope until the context below consumes the list.
			accMemSizeMB = MathExtensions.MBToBytes(accMemSizeMB);
			unsafe
			{
				props.Add((IntPtr)(&accMemSizeMB));
			}

			props.Add((IntPtr)HybridMeshMemorySizeProperty);
			RprLog.Info($"RPR_CONTEXT_CREATEPROP_HYBRID_MESH_MEMORY_SIZE = {mutableMemSizeMB}MB");
			mutableMemSizeMB = MathExtensions.MBToBytes(mutableMemSizeMB);
			unsafe
			{
				props.Add((IntPtr)(&mutableMemSizeMB));
			}

			props.Add((IntPtr)HybridStagingMemorySizeProperty);
			RprLog.Info($"RPR_CONTEXT_CREATEPROP_HYBRID_STAGING_MEMORY_SIZE = {stagingMemSizeMB}MB");
			stagingMemSizeMB = MathExtensions.MBToBytes(stagingMemSizeMB);
			unsafe
			{
				props.Add((IntPtr)(&stagingMemSizeMB));
			}

			props.Add((IntPtr)HybridScratchMemorySizeProperty);
			RprLog.Info($"RPR_CONTEXT_CREATEPROP_HYBRID_SCRATCH_MEMORY_SIZE = {scratchMemSizeMB}MB");
			scratchMemSizeMB = MathExtensions.MBToBytes(scratchMemSizeMB);
			unsafe
			{
				props.Add((IntPtr)(&scratchMemSizeMB));
			}

			// Not wrapped in using, because ownership passes to the returned RprApiContext.
			var rprpp = new RprPpContext(device.RprPpDeviceId, FramesInFlight);
			var releaseSemaphores = rprpp.AovsReleasedSemaphores.Select(s => s.Ptr).ToArray();
			unsafe
			{
				fixed (IntPtr* syncSemaphorePtrs = &releaseSemaphores[0])
				{
					var deviceInstance = new VkInteropInfo.VkInstance()
					{
						device = rprpp.Device.Ptr,
						physical_device = rprpp.PhysicalDevice.Ptr
					};
					var interopInfo = new VkInteropInfo
					{
						instance_count = 1,
						instances = &deviceInstance,
						main_instance_index = 0,
						frames_in_flight = FramesInFlight,
						framebuffers_release_semaphores = (IntPtr)syncSemaphorePtrs
					};
					props.Add(new IntPtr(VkInteropInfoProperty));
					props.Add((IntPtr)(&interopInfo));
					props.Add(IntPtr.Zero);
					var rpr = new RadeonProRender.RprContext("HybridPro.dll", cpCreationFlags, props.ToArray(), rprCachePath);

					// Wraps HybridPro's framebuffer-ready semaphores, one per frame in flight, as
					// post-processing semaphores on the same Vulkan device, pairing them with the
					// release semaphores passed in above.
					rprpp.AovsReadySemaphores = rpr.GetFrameBuffersReadySemaphores((int)rprpp.FramesInFlight)
						.Select(s => new RprPpVkSemaphore(rprpp.Device, s)).ToArray();
					return new RprApiContext(contextId, rpr, rprpp);
				}
			}
		}

		/// <summary>
		/// Creates the loop once per context id and caches it; the scene is set on the context only
		/// at creation, so later calls return the cached loop untouched.
		/// </summary>
		internal override RprRenderLoop GetOrCreateRenderLoop(string contextId)
		{
			if (!RenderLoops.TryGetValue(contextId, out var rprRenderLoop))
			{
				var context = GetContext(contextId);
				var isThumbnailRendering = IsThumbnailRendering(context);
				var device = Devices.Value.EnabledGPUs.Values.FirstOrDefault() ?? Devices.Value.GPUs.FirstOrDefault();
				// The second argument is false for thumbnails.
				rprRenderLoop = new RprRenderLoop(
					new HybridProTransactionState(context.Rpr, isThumbnailRendering, device.SupportHardwareRayTracing),
					!isThumbnailRendering);
				RenderLoops.Add(contextId, rprRenderLoop);
				context.Rpr.SetScene(rprRenderLoop.State.Scene);
			}

			return rprRenderLoop;
		}

		/// <summary>
		/// Returns a mock when no context can be created; otherwise registers the renderer under
		/// its context id, which defaults to the main context.
		/// </summary>
		public override IRenderer CreateRenderer(string scene, RenderingMethodEnum renderingMethod,
			bool batchedScheduling, string contextId = null)
		{
			if (!CanCreateContext())
				return new Mocks.RendererMock();
			contextId = contextId ?? MainContextId;
			var renderer = new RprRenderer(GetContext(contextId), GetOrCreateRenderLoop(contextId), this);
			Renderers[contextId].Add(renderer);
			return renderer;
		}

		/// <summary>
		/// Same mock fallback and per-context registration as CreateRenderer, applied to render
		/// targets.
		/// </summary>
		public override IRenderTarget CreateRenderTarget(RenderTargetOptions options, string contextId = null)
		{
			if (!CanCreateContext())
				return new Mocks.RenderTargetMock();
			contextId = contextId ?? MainContextId;
			var context = GetContext(contextId);
			var renderTarget = new RenderTargets.RprRenderTarget(options, context, this, false);
			RenderTargets[contextId].Add(renderTarget);
			return renderTarget;
		}
	}
}
