// Stand-in for the post-processing (RprPp) binding that 001's RprPp* classes call: one stand-in GPU device,
// contexts, buffers in native memory, images, Vulkan fences and semaphores (all work is synchronous, so a
// submit signals its fence at once) and filters that keep their parameters and pass pixels through
// (input copied to output, converted to the output's format).
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ProRender.StandIn;

namespace LANLETRA.ProRender.RprPp
{
    public static class RprPp
    {
        public enum Status
        {
            SUCCESS = 0,
            TIMEOUT = 2,
            ERROR_INVALID_PARAMETER = -1,
            ERROR_INVALID_OBJECT = -2,
        }

        public enum DeviceInfo
        {
            NAME,
            LUID,
            UUID,
            SUPPORT_HARDWARE_RAY_TRACING,
            SUPPORT_GPU_DENOISER,
        }

        public enum ImageFormat
        {
            R8G8B8A8_UNORM,
            R32G32B32A32_SFLOAT,
        }

        public struct ImageDescription
        {
            public uint width;
            public uint height;
            public ImageFormat format;
        }

        public struct VkSubmitInfo
        {
            public uint waitSemaphoreCount;
            public IntPtr pWaitSemaphores;
            public uint signalSemaphoreCount;
            public IntPtr pSignalSemaphores;
        }

        private static Status With<T>(IntPtr handle, Action<T> action) where T : class
        {
            var value = Handles.Get<T>(handle);
            if (value == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            action(value);
            return Status.SUCCESS;
        }

        public static Status GetDeviceCount(out uint count)
        {
            count = (uint)StandInGpu.Devices.Length;
            return Status.SUCCESS;
        }

        /// <summary>
        /// Two-call query: with no data only the size is reported. NAME is an ANSI string with its NUL,
        /// LUID and UUID 8 bytes, the SUPPORT_* flags a uint (1 = supported).
        /// </summary>
        public static Status GetDeviceInfo(uint deviceId, DeviceInfo info, IntPtr data, long size, out long sizeRet)
        {
            sizeRet = 0;
            if (deviceId >= StandInGpu.Devices.Length)
            {
                return Status.ERROR_INVALID_PARAMETER;
            }
            var device = StandInGpu.Devices[deviceId];
            byte[] bytes;
            switch (info)
            {
                case DeviceInfo.NAME: bytes = Info.Of(device.Name); break;
                case DeviceInfo.LUID: bytes = Info.Of(device.Luid); break;
                case DeviceInfo.UUID: bytes = Info.Of(device.Uuid); break;
                case DeviceInfo.SUPPORT_HARDWARE_RAY_TRACING: bytes = Info.Of(device.SupportsHardwareRayTracing ? 1u : 0u); break;
                case DeviceInfo.SUPPORT_GPU_DENOISER: bytes = Info.Of(device.SupportsGpuDenoiser ? 1u : 0u); break;
                default: return Status.ERROR_INVALID_PARAMETER;
            }
            return Info.Write(bytes, size, data, out sizeRet) == FireRender.LANLETRA.RenderEngine.Core.Rpr.Status.SUCCESS ? Status.SUCCESS : Status.ERROR_INVALID_PARAMETER;
        }

        public static Status CreateContext(uint deviceId, out IntPtr context)
        {
            context = IntPtr.Zero;
            if (deviceId >= StandInGpu.Devices.Length)
            {
                return Status.ERROR_INVALID_PARAMETER;
            }
            // The physical device, device and queue handed back by the Context getters are bare
            // handles to empty objects, not Vulkan objects. The real binding returns its Vulkan
            // handles, but these cannot be passed to Vulkan itself.
            var contextObject = new PostContextObject
            {
                DeviceId = deviceId,
                PhysicalDevice = Handles.Add(new object()),
                Device = Handles.Add(new object()),
                Queue = Handles.Add(new object()),
            };
            context = Handles.Add(contextObject);
            return Status.SUCCESS;
        }

        public static Status DestroyContext(IntPtr context)
        {
            var contextObject = Handles.Get<PostContextObject>(context);
            if (contextObject == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            Handles.Remove(contextObject.PhysicalDevice);
            Handles.Remove(contextObject.Device);
            Handles.Remove(contextObject.Queue);
            Handles.Remove(context);
            return Status.SUCCESS;
        }

        public static class Context
        {
            public static Status GetVkPhysicalDevice(IntPtr context, out IntPtr physicalDevice)
            {
                physicalDevice = Handles.Get<PostContextObject>(context)?.PhysicalDevice ?? IntPtr.Zero;
                return physicalDevice != IntPtr.Zero ? Status.SUCCESS : Status.ERROR_INVALID_OBJECT;
            }

            public static Status GetVkDevice(IntPtr context, out IntPtr device)
            {
                device = Handles.Get<PostContextObject>(context)?.Device ?? IntPtr.Zero;
                return device != IntPtr.Zero ? Status.SUCCESS : Status.ERROR_INVALID_OBJECT;
            }

            public static Status GetVkQueue(IntPtr context, out IntPtr queue)
            {
                queue = Handles.Get<PostContextObject>(context)?.Queue ?? IntPtr.Zero;
                return queue != IntPtr.Zero ? Status.SUCCESS : Status.ERROR_INVALID_OBJECT;
            }

            /// <summary>
            /// A buffer of size bytes in native memory.
            /// </summary>
            public static Status CreateBuffer(IntPtr context, long size, out IntPtr buffer)
            {
                buffer = IntPtr.Zero;
                if (Handles.Get<PostContextObject>(context) == null || size <= 0)
                {
                    return Status.ERROR_INVALID_PARAMETER;
                }
                buffer = Handles.Add(new PostBufferObject { Memory = Marshal.AllocHGlobal(new IntPtr(size)), Size = size });
                return Status.SUCCESS;
            }

            public static Status DestroyBuffer(IntPtr context, IntPtr buffer)
            {
                var bufferObject = Handles.Get<PostBufferObject>(buffer);
                if (bufferObject == null)
                {
                    return Status.ERROR_INVALID_OBJECT;
                }
                Marshal.FreeHGlobal(bufferObject.Memory);
                Handles.Remove(buffer);
                return Status.SUCCESS;
            }

            public static Status CreateImage(IntPtr context, ImageDescription description, out IntPtr image)
            {
                image = IntPtr.Zero;
                if (Handles.Get<PostContextObject>(context) == null)
                {
                    return Status.ERROR_INVALID_OBJECT;
                }
                var pixels = new PixelStore((int)description.width, (int)description.height, description.format == ImageFormat.R32G32B32A32_SFLOAT);
                image = Handles.Add(new PostImageObject { Description = description, Pixels = pixels });
                return Status.SUCCESS;
            }

            /// <summary>
            /// Opens a renderer framebuffer's interop image: the new image shares the framebuffer's pixels.
            /// </summary>
            public static Status CreateImageFromVkSampledImage(IntPtr context, IntPtr vkSampledImage, ImageDescription description, out IntPtr image)
            {
                image = IntPtr.Zero;
                var frameBuffer = Handles.Get<FrameBufferObject>(vkSampledImage);
                if (Handles.Get<PostContextObject>(context) == null || frameBuffer == null)
                {
                    return Status.ERROR_INVALID_OBJECT;
                }
                image = Handles.Add(new PostImageObject { Description = description, Pixels = frameBuffer.Pixels });
                return Status.SUCCESS;
            }

            /// <summary>
            /// Opens a shared Direct3D 11 texture; its pixels are held here.
            /// </summary>
            public static Status CreateImageFromDx11Texture(IntPtr context, IntPtr sharedHandle, ImageDescription description, out IntPtr image)
            {
                image = IntPtr.Zero;
                // A real import of a shared Direct3D 11 texture uses the texture's memory. Here
                // the image gets a new pixel store of the described size instead. The texture's
                // contents are never read, and nothing written to the image reaches the texture.
                return sharedHandle == IntPtr.Zero ? Status.ERROR_INVALID_PARAMETER : CreateImage(context, description, out image);
            }

            public static Status DestroyImage(IntPtr context, IntPtr image)
            {
                return Handles.Remove(image) ? Status.SUCCESS : Status.ERROR_INVALID_OBJECT;
            }

            public static Status CopyBufferToImage(IntPtr context, IntPtr buffer, IntPtr image)
            {
                var bufferObject = Handles.Get<PostBufferObject>(buffer);
                var imageObject = Handles.Get<PostImageObject>(image);
                if (bufferObject == null || imageObject == null)
                {
                    return Status.ERROR_INVALID_OBJECT;
                }
                imageObject.Pixels.CopyFrom(bufferObject.Memory, bufferObject.Size);
                return Status.SUCCESS;
            }

            /// <summary>
            /// Copies the image's pixels, in the image's own format, into the buffer.
            /// </summary>
            public static Status CopyImageToBuffer(IntPtr context, IntPtr image, IntPtr buffer)
            {
                var bufferObject = Handles.Get<PostBufferObject>(buffer);
                var imageObject = Handles.Get<PostImageObject>(image);
                if (bufferObject == null || imageObject == null)
                {
                    return Status.ERROR_INVALID_OBJECT;
                }
                imageObject.Pixels.CopyTo(bufferObject.Memory, bufferObject.Size);
                return Status.SUCCESS;
            }

            public static Status CopyImage(IntPtr context, IntPtr source, IntPtr destination)
            {
                var sourceObject = Handles.Get<PostImageObject>(source);
                var destinationObject = Handles.Get<PostImageObject>(destination);
                if (sourceObject == null || destinationObject == null)
                {
                    return Status.ERROR_INVALID_OBJECT;
                }
                sourceObject.Pixels.CopyTo(destinationObject.Pixels);
                return Status.SUCCESS;
            }

            /// <summary>
            /// All work has finished when it was submitted.
            /// </summary>
            public static Status WaitQueueIdle(IntPtr context)
            {
                return Handles.Get<PostContextObject>(context) != null ? Status.SUCCESS : Status.ERROR_INVALID_OBJECT;
            }

            public static Status CreateBloomFilter(IntPtr context, out IntPtr filter) => CreateFilter(context, FilterKind.Bloom, out filter);

            public static Status CreateToneMapFilter(IntPtr context, out IntPtr filter) => CreateFilter(context, FilterKind.ToneMap, out filter);

            public static Status CreateDenoiserFilter(IntPtr context, out IntPtr filter) => CreateFilter(context, FilterKind.Denoiser, out filter);

            public static Status CreateComposeColorShadowReflectionFilter(IntPtr context, out IntPtr filter) => CreateFilter(context, FilterKind.ComposeColorShadowReflection, out filter);

            public static Status CreateComposeOpacityShadowFilter(IntPtr context, out IntPtr filter) => CreateFilter(context, FilterKind.ComposeOpacityShadow, out filter);

            public static Status DestroyFilter(IntPtr context, IntPtr filter)
            {
                var filterObject = Handles.Get<FilterObject>(filter);
                if (filterObject == null)
                {
                    return Status.ERROR_INVALID_OBJECT;
                }
                Handles.Remove(filterObject.SignalSemaphore);
                Handles.Remove(filter);
                return Status.SUCCESS;
            }

            private static Status CreateFilter(IntPtr context, FilterKind kind, out IntPtr filter)
            {
                filter = IntPtr.Zero;
                if (Handles.Get<PostContextObject>(context) == null)
                {
                    return Status.ERROR_INVALID_OBJECT;
                }
                filter = Handles.Add(new FilterObject { Kind = kind, SignalSemaphore = Handles.Add(new SemaphoreObject()) });
                return Status.SUCCESS;
            }
        }

        public static class Buffer
        {
            public static Status Map(IntPtr buffer, long size, out IntPtr memory)
            {
                var bufferObject = Handles.Get<PostBufferObject>(buffer);
                if (bufferObject == null || size > bufferObject.Size)
                {
                    memory = IntPtr.Zero;
                    return Status.ERROR_INVALID_PARAMETER;
                }
                memory = bufferObject.Memory;
                return Status.SUCCESS;
            }

            /// <summary>
            /// The memory stays valid: it is the buffer's own native memory.
            /// </summary>
            public static Status Unmap(IntPtr buffer) => Handles.Get<PostBufferObject>(buffer) != null ? Status.SUCCESS : Status.ERROR_INVALID_OBJECT;
        }

        public static class Vk
        {
            /// <summary>
            /// Returns at once: every fence that will ever signal has signalled; otherwise TIMEOUT.
            /// </summary>
            public static unsafe Status WaitForFences(IntPtr device, uint fenceCount, IntPtr fences, uint waitAll, ulong timeout)
            {
                // The timeout argument is ignored. Vulkan's vkWaitForFences blocks for up to
                // timeout nanoseconds until the fences signal, but this returns at once with the
                // current state. A handle that is not a known fence counts as unsignalled.
                var signaled = Enumerable.Range(0, (int)fenceCount).Select(i => Handles.Get<FenceObject>(((IntPtr*)fences)[i])?.Signaled ?? false).ToList();
                return (waitAll != 0 ? signaled.All(s => s) : signaled.Any(s => s)) ? Status.SUCCESS : Status.TIMEOUT;
            }

            public static unsafe Status ResetFences(IntPtr device, uint fenceCount, IntPtr fences)
            {
                for (var i = 0; i < fenceCount; i++)
                {
                    var fence = Handles.Get<FenceObject>(((IntPtr*)fences)[i]);
                    if (fence != null)
                    {
                        fence.Signaled = false;
                    }
                }
                return Status.SUCCESS;
            }

            /// <summary>
            /// Flags bit 1 creates the fence signalled.
            /// </summary>
            public static Status CreateFence(IntPtr device, uint flags, out IntPtr fence)
            {
                fence = Handles.Add(new FenceObject { Signaled = (flags & 1u) != 0 });
                return Status.SUCCESS;
            }

            public static Status DestroyFence(IntPtr device, IntPtr fence) => Handles.Remove(fence) ? Status.SUCCESS : Status.ERROR_INVALID_OBJECT;

            public static Status CreateSemaphore(IntPtr device, out IntPtr semaphore)
            {
                semaphore = Handles.Add(new SemaphoreObject());
                return Status.SUCCESS;
            }

            public static Status DestroySemaphore(IntPtr device, IntPtr semaphore) => Handles.Remove(semaphore) ? Status.SUCCESS : Status.ERROR_INVALID_OBJECT;

            /// <summary>
            /// The work is done on submission, so the fence (if any) is signalled at once.
            /// </summary>
            public static Status QueueSubmit(IntPtr queue, VkSubmitInfo submitInfo, IntPtr fence)
            {
                // submitInfo is ignored. vkQueueSubmit waits on the listed wait semaphores and
                // signals the listed signal semaphores once the work completes; here no semaphore
                // is waited on or signalled. Only the fence is touched.
                if (fence != IntPtr.Zero)
                {
                    return With<FenceObject>(fence, f => f.Signaled = true);
                }
                return Status.SUCCESS;
            }
        }

        public static class Filter
        {
            /// <summary>
            /// Runs the filter: the input pixels are copied to the output. Returns the filter's own
            /// signal semaphore.
            /// </summary>
            public static Status Run(IntPtr filter, IntPtr waitSemaphore, out IntPtr signalSemaphore)
            {
                signalSemaphore = IntPtr.Zero;
                var filterObject = Handles.Get<FilterObject>(filter);
                if (filterObject == null)
                {
                    return Status.ERROR_INVALID_OBJECT;
                }
                // waitSemaphore is ignored, and the returned semaphore is never signalled. The
                // stored parameters and AOV images never affect the pixels. So, unlike a real
                // bloom, tone-map, denoise or compose pass, the output holds the input's pixels
                // unchanged.
                var input = Handles.Get<PostImageObject>(filterObject.Input);
                var output = Handles.Get<PostImageObject>(filterObject.Output);
                if (input == null || output == null)
                {
                    return Status.ERROR_INVALID_PARAMETER;
                }
                if (!ReferenceEquals(input.Pixels, output.Pixels))
                {
                    input.Pixels.CopyTo(output.Pixels);
                }
                signalSemaphore = filterObject.SignalSemaphore;
                return Status.SUCCESS;
            }

            public static Status SetInput(IntPtr filter, IntPtr image) => With<FilterObject>(filter, f => f.Input = image);

            public static Status SetOutput(IntPtr filter, IntPtr image) => With<FilterObject>(filter, f => f.Output = image);

            private static Status Set(IntPtr filter, string name, params float[] values) => With<FilterObject>(filter, f => f.Parameters[name] = values);

            private static Status SetAov(IntPtr filter, string name, IntPtr image) => With<FilterObject>(filter, f => f.Aovs[name] = image);

            private static float[] Get(IntPtr filter, string name, int count)
            {
                var filterObject = Handles.Get<FilterObject>(filter);
                return filterObject != null && filterObject.Parameters.TryGetValue(name, out var values) ? values : new float[count];
            }

            public static class Bloom
            {
                public static Status SetRadius(IntPtr filter, float radius) => Set(filter, "radius", radius);

                public static Status SetIntensity(IntPtr filter, float intensity) => Set(filter, "intensity", intensity);

                public static Status SetThreshold(IntPtr filter, float threshold) => Set(filter, "threshold", threshold);
            }

            public static class Denoiser
            {
                public static Status SetAovAlbedo(IntPtr filter, IntPtr image) => SetAov(filter, "albedo", image);

                public static Status SetAovNormal(IntPtr filter, IntPtr image) => SetAov(filter, "normal", image);
            }

            public static class ToneMap
            {
                public static Status SetWhitepoint(IntPtr filter, float r, float g, float b) => Set(filter, "whitepoint", r, g, b);

                public static Status GetWhitepoint(IntPtr filter, out float r, out float g, out float b)
                {
                    var values = Get(filter, "whitepoint", 3);
                    r = values[0];
                    g = values[1];
                    b = values[2];
                    return Status.SUCCESS;
                }

                public static Status SetVignetting(IntPtr filter, float value) => Set(filter, "vignetting", value);

                public static Status GetVignetting(IntPtr filter, out float value) => GetOne(filter, "vignetting", out value);

                public static Status SetCrushBlacks(IntPtr filter, float value) => Set(filter, "crushBlacks", value);

                public static Status GetCrushBlacks(IntPtr filter, out float value) => GetOne(filter, "crushBlacks", out value);

                public static Status SetBurnHighlights(IntPtr filter, float value) => Set(filter, "burnHighlights", value);

                public static Status GetBurnHighlights(IntPtr filter, out float value) => GetOne(filter, "burnHighlights", out value);

                public static Status SetSaturation(IntPtr filter, float value) => Set(filter, "saturation", value);

                public static Status GetSaturation(IntPtr filter, out float value) => GetOne(filter, "saturation", out value);

                public static Status SetCm2Factor(IntPtr filter, float value) => Set(filter, "cm2Factor", value);

                public static Status GetCm2Factor(IntPtr filter, out float value) => GetOne(filter, "cm2Factor", out value);

                public static Status SetFilmIso(IntPtr filter, float value) => Set(filter, "filmIso", value);

                public static Status GetFilmIso(IntPtr filter, out float value) => GetOne(filter, "filmIso", out value);

                public static Status SetCameraShutter(IntPtr filter, float value) => Set(filter, "cameraShutter", value);

                public static Status GetCameraShutter(IntPtr filter, out float value) => GetOne(filter, "cameraShutter", out value);

                public static Status SetFNumber(IntPtr filter, float value) => Set(filter, "fNumber", value);

                public static Status GetFNumber(IntPtr filter, out float value) => GetOne(filter, "fNumber", out value);

                public static Status SetFocalLength(IntPtr filter, float value) => Set(filter, "focalLength", value);

                public static Status GetFocalLength(IntPtr filter, out float value) => GetOne(filter, "focalLength", out value);

                public static Status SetAperture(IntPtr filter, float value) => Set(filter, "aperture", value);

                public static Status GetAperture(IntPtr filter, out float value) => GetOne(filter, "aperture", out value);

                public static Status SetGamma(IntPtr filter, float value) => Set(filter, "gamma", value);

                public static Status GetGamma(IntPtr filter, out float value) => GetOne(filter, "gamma", out value);
            }

            public static class ComposeColorShadowReflection
            {
                public static Status SetAovOpacity(IntPtr filter, IntPtr image) => SetAov(filter, "opacity", image);

                public static Status SetAovShadowCatcher(IntPtr filter, IntPtr image) => SetAov(filter, "shadowCatcher", image);

                public static Status SetAovReflectionCatcher(IntPtr filter, IntPtr image) => SetAov(filter, "reflectionCatcher", image);

                public static Status SetAovMattePass(IntPtr filter, IntPtr image) => SetAov(filter, "mattePass", image);

                public static Status SetAovBackground(IntPtr filter, IntPtr image) => SetAov(filter, "background", image);

                public static Status SetTileOffset(IntPtr filter, uint x, uint y) => Set(filter, "tileOffset", x, y);

                public static Status GetTileOffset(IntPtr filter, out uint x, out uint y) => GetTile(filter, out x, out y);

                public static Status SetShadowIntensity(IntPtr filter, float value) => Set(filter, "shadowIntensity", value);

                public static Status GetShadowIntensity(IntPtr filter, out float value) => GetOne(filter, "shadowIntensity", out value);

                public static Status SetNotRefractiveBackgroundColor(IntPtr filter, float x, float y, float z) => Set(filter, "notRefractiveBackgroundColor", x, y, z);

                public static Status GetNotRefractiveBackgroundColor(IntPtr filter, out float x, out float y, out float z)
                {
                    var values = Get(filter, "notRefractiveBackgroundColor", 3);
                    x = values[0];
                    y = values[1];
                    z = values[2];
                    return Status.SUCCESS;
                }

                public static Status SetNotRefractiveBackgroundColorWeight(IntPtr filter, float value) => Set(filter, "notRefractiveBackgroundColorWeight", value);

                public static Status GetNotRefractiveBackgroundColorWeight(IntPtr filter, out float value) => GetOne(filter, "notRefractiveBackgroundColorWeight", out value);
            }

            public static class ComposeOpacityShadowFilter
            {
                public static Status SetAovShadowCatcher(IntPtr filter, IntPtr image) => SetAov(filter, "shadowCatcher", image);

                public static Status SetTileOffset(IntPtr filter, uint x, uint y) => Set(filter, "tileOffset", x, y);

                public static Status GetTileOffset(IntPtr filter, out uint x, out uint y) => GetTile(filter, out x, out y);

                public static Status SetShadowIntensity(IntPtr filter, float value) => Set(filter, "shadowIntensity", value);

                public static Status GetShadowIntensity(IntPtr filter, out float value) => GetOne(filter, "shadowIntensity", out value);
            }

            private static Status GetOne(IntPtr filter, string name, out float value)
            {
                value = Get(filter, name, 1)[0];
                return Status.SUCCESS;
            }

            private static Status GetTile(IntPtr filter, out uint x, out uint y)
            {
                var values = Get(filter, "tileOffset", 2);
                x = (uint)values[0];
                y = (uint)values[1];
                return Status.SUCCESS;
            }
        }
    }
}
