// Stand-in for the ProRender native binding: plug-in registration, contexts, their parameters, AOVs and
// rendering. No plug-in library is loaded; a context renders through ProRender.StandIn.Renderer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ProRender.StandIn;

namespace FireRender.LANLETRA.RenderEngine.Core
{
    public static partial class Rpr
    {
        private const long HybridAccMemorySizeProperty = 0x1601;
        private const long HybridScratchMemorySizeProperty = 0x1604;
        private const long VkInteropInfoProperty = 0x5601;
        private const ContextInfo FrameBuffersReadySemaphores = (ContextInfo)0x6000;
        private const ContextInfo FrameBuffersReadySemaphoresIndex = (ContextInfo)0x6001;

        private static readonly List<string> Plugins = new List<string>();

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate Status FlushFrameBuffersFunction(IntPtr context);

        // Kept alive for the whole process: callers hold only its native entry point.
        private static readonly FlushFrameBuffersFunction FlushFrameBuffers = context =>
            Handles.Get<ContextObject>(context) != null ? Status.SUCCESS : Status.ERROR_INVALID_OBJECT;

        /// <summary>
        /// The flush function behind this entry point only checks that the context handle is live
        /// and returns a status, doing no work on any framebuffer.
        /// </summary>
        private static readonly Lazy<IntPtr> FlushFrameBuffersEntry = new Lazy<IntPtr>(() => NativeTrampoline.JumpTo(Marshal.GetFunctionPointerForDelegate(FlushFrameBuffers)));

        /// <summary>
        /// Registers a plug-in by path and returns its id; the same path keeps its id.
        /// </summary>
        public static int RegisterPlugin(string path)
        {
            // No plug-in library is loaded, so every path gets an id. ProRender instead returns -1
            // for a plug-in it cannot load.
            lock (Plugins)
            {
                var id = Plugins.IndexOf(path);
                if (id < 0)
                {
                    Plugins.Add(path);
                    id = Plugins.Count - 1;
                }
                return id;
            }
        }

        /// <summary>
        /// Creates a context. props is a zero-terminated list of key/value pairs: memory budgets (pointer to
        /// a uint byte count) and the Vulkan interop description.
        /// </summary>
        public static unsafe Status CreateContext(uint apiVersion, int[] pluginIds, long pluginCount, CreationFlags flags, IntPtr[] props, string cachePath, out IntPtr context)
        {
            context = IntPtr.Zero;
            lock (Plugins)
            {
                if (pluginIds == null || pluginCount < 1 || pluginIds.Take((int)pluginCount).Any(id => id < 0 || id >= Plugins.Count))
                {
                    return Status.ERROR_INVALID_PARAMETER;
                }
            }

            var contextObject = new ContextObject { Flags = flags, CachePath = cachePath };
            for (var i = 0; props != null && i + 1 < props.Length && props[i] != IntPtr.Zero; i += 2)
            {
                var key = props[i].ToInt64();
                if (key >= HybridAccMemorySizeProperty && key <= HybridScratchMemorySizeProperty)
                {
                    contextObject.MemorySizes[(uint)key] = *(uint*)props[i + 1];
                }
                else if (key == VkInteropInfoProperty)
                {
                    var interop = (HybridPro.VkInteropInfo*)props[i + 1];
                    contextObject.VkDevice = interop->instances[interop->main_instance_index].device;
                    contextObject.FramesInFlight = Math.Max(interop->frames_in_flight, 1u);
                    var released = (IntPtr*)interop->framebuffers_release_semaphores;
                    contextObject.ReleaseSemaphores = Enumerable.Range(0, (int)contextObject.FramesInFlight).Select(f => released[f]).ToArray();
                }
            }

            context = Handles.Add(contextObject);
            contextObject.Context = contextObject;
            contextObject.ReadySemaphores = Enumerable.Range(0, (int)contextObject.FramesInFlight)
                .Select(_ => Handles.Add(new SemaphoreObject { Context = contextObject })).ToArray();
            return Status.SUCCESS;
        }

        public static Status rprCreateContext(uint apiVersion, int[] pluginIds, long pluginCount, CreationFlags flags, IntPtr[] props, string cachePath, out IntPtr context)
            => CreateContext(apiVersion, pluginIds, pluginCount, flags, props, cachePath, out context);

        public static Status ContextGetInfo(IntPtr context, ContextInfo info, long size, IntPtr data, out long sizeRet)
        {
            sizeRet = 0;
            var contextObject = Handles.Get<ContextObject>(context);
            if (contextObject == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }

            switch (info)
            {
                case FrameBuffersReadySemaphores:
                    return Info.Write(Info.Of(contextObject.ReadySemaphores), size, data, out sizeRet);
                case FrameBuffersReadySemaphoresIndex:
                    return Info.Write(Info.Of(contextObject.SemaphoreIndex), size, data, out sizeRet);
                case ContextInfo.LIST_CREATED_CAMERAS:
                    return Info.Write(Info.Of(Handles.OwnedBy(contextObject, typeof(CameraObject))), size, data, out sizeRet);
                case ContextInfo.LIST_CREATED_MATERIALNODES:
                    return Info.Write(Info.Of(Handles.OwnedBy(contextObject, typeof(MaterialNodeObject))), size, data, out sizeRet);
                case ContextInfo.LIST_CREATED_LIGHTS:
                    return Info.Write(Info.Of(Handles.OwnedBy(contextObject, typeof(LightObject))), size, data, out sizeRet);
                case ContextInfo.LIST_CREATED_SHAPES:
                    return Info.Write(Info.Of(Handles.OwnedBy(contextObject, typeof(ShapeObject))), size, data, out sizeRet);
                case ContextInfo.LIST_CREATED_BUFFERS:
                    return Info.Write(Info.Of(Handles.OwnedBy(contextObject, typeof(BufferObject))), size, data, out sizeRet);
                case ContextInfo.LIST_CREATED_IMAGES:
                    return Info.Write(Info.Of(Handles.OwnedBy(contextObject, typeof(ImageObject))), size, data, out sizeRet);
                case ContextInfo.LIST_CREATED_FRAMEBUFFERS:
                    return Info.Write(Info.Of(Handles.OwnedBy(contextObject, typeof(FrameBufferObject))), size, data, out sizeRet);
                case ContextInfo.LIST_CREATED_SCENES:
                    return Info.Write(Info.Of(Handles.OwnedBy(contextObject, typeof(SceneObject))), size, data, out sizeRet);
                case ContextInfo.LIST_CREATED_MATERIALSYSTEM:
                    return Info.Write(Info.Of(Handles.OwnedBy(contextObject, typeof(MaterialSystemObject))), size, data, out sizeRet);
                case ContextInfo.LIST_CREATED_POSTEFFECTS:
                case ContextInfo.LIST_CREATED_HETEROVOLUMES:
                case ContextInfo.LIST_CREATED_GRIDS:
                case ContextInfo.LIST_CREATED_CURVES:
                case ContextInfo.LIST_CREATED_COMPOSITE:
                case ContextInfo.LIST_CREATED_LUT:
                    // No objects of these kinds exist here.
                    return Info.Write(new byte[0], size, data, out sizeRet);
            }

            // A parameter that was never set through one of the ContextSetParameterByKey calls
            // gives ERROR_INVALID_PARAMETER in this stub, whereas a ProRender context reports its
            // default value for a known parameter.
            if (!contextObject.Parameters.TryGetValue(info, out var value))
            {
                return Status.ERROR_INVALID_PARAMETER;
            }
            switch (value)
            {
                case uint u:
                    return Info.Write(Info.Of(u), size, data, out sizeRet);
                case float f:
                    return Info.Write(Info.Of(f), size, data, out sizeRet);
                case string s:
                    return Info.Write(Info.Of(s), size, data, out sizeRet);
                default:
                    return Info.Write(Info.Of(new[] { (IntPtr)value }), size, data, out sizeRet);
            }
        }

        public static Status rprContextGetInfo(IntPtr context, ContextInfo info, long size, IntPtr data, out long sizeRet)
            => ContextGetInfo(context, info, size, data, out sizeRet);

        private static Status SetParameter(IntPtr context, ContextInfo info, object value)
        {
            var contextObject = Handles.Get<ContextObject>(context);
            if (contextObject == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            contextObject.Parameters[info] = value;
            return Status.SUCCESS;
        }

        public static Status ContextSetParameterByKey1u(IntPtr context, ContextInfo info, uint value) => SetParameter(context, info, value);

        public static Status ContextSetParameterByKey1f(IntPtr context, ContextInfo info, float value) => SetParameter(context, info, value);

        public static Status ContextSetParameterByKeyString(IntPtr context, ContextInfo info, string value) => SetParameter(context, info, value);

        public static Status ContextSetParameterByKeyPtr(IntPtr context, ContextInfo info, IntPtr value) => SetParameter(context, info, value);

        /// <summary>
        /// Looks up an extension function; only "rprContextFlushFrameBuffers" exists.
        /// </summary>
        public static Status ContextGetFunctionPtr(IntPtr context, string name, out IntPtr function)
        {
            function = IntPtr.Zero;
            if (Handles.Get<ContextObject>(context) == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            if (name != "rprContextFlushFrameBuffers")
            {
                return Status.ERROR_UNSUPPORTED;
            }
            function = FlushFrameBuffersEntry.Value;
            return Status.SUCCESS;
        }

        /// <summary>
        /// Binds a framebuffer to an AOV; a zero framebuffer unbinds it.
        /// </summary>
        public static Status ContextSetAOV(IntPtr context, Aov aov, IntPtr frameBuffer)
        {
            var contextObject = Handles.Get<ContextObject>(context);
            if (contextObject == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            if (frameBuffer == IntPtr.Zero)
            {
                contextObject.Aovs.Remove(aov);
            }
            else if (Handles.Get<FrameBufferObject>(frameBuffer) == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            else
            {
                contextObject.Aovs[aov] = frameBuffer;
            }
            return Status.SUCCESS;
        }

        public static Status ContextSetCuttingPlane(IntPtr context, int index, float a, float b, float c, float d)
        {
            var contextObject = Handles.Get<ContextObject>(context);
            if (contextObject == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            contextObject.CuttingPlanes[index] = new[] { a, b, c, d };
            return Status.SUCCESS;
        }

        public static Status ContextSetScene(IntPtr context, IntPtr scene)
        {
            var contextObject = Handles.Get<ContextObject>(context);
            if (contextObject == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            contextObject.Scene = scene;
            return Status.SUCCESS;
        }

        public static Status ContextAttachRenderLayer(IntPtr context, string renderLayer)
        {
            var contextObject = Handles.Get<ContextObject>(context);
            if (contextObject == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            contextObject.RenderLayers.Add(renderLayer);
            return Status.SUCCESS;
        }

        public static Status ContextDetachRenderLayer(IntPtr context, string renderLayer)
        {
            var contextObject = Handles.Get<ContextObject>(context);
            if (contextObject == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            contextObject.RenderLayers.Remove(renderLayer);
            return Status.SUCCESS;
        }

        /// <summary>
        /// Renders one pass into every bound AOV framebuffer; aborted after ContextAbortRender.
        /// </summary>
        public static Status rprContextRender(IntPtr context)
        {
            var contextObject = Handles.Get<ContextObject>(context);
            return contextObject == null ? Status.ERROR_INVALID_OBJECT : Renderer.Render(contextObject);
        }

        public static Status ContextAbortRender(IntPtr context)
        {
            var contextObject = Handles.Get<ContextObject>(context);
            if (contextObject == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            contextObject.AbortRequested = true;
            return Status.SUCCESS;
        }

        /// <summary>
        /// Copies src into dst, applying the display gamma unless noDisplayGamma.
        /// </summary>
        public static Status ContextResolveFrameBuffer(IntPtr context, IntPtr src, IntPtr dst, bool noDisplayGamma)
        {
            var contextObject = Handles.Get<ContextObject>(context);
            var source = Handles.Get<FrameBufferObject>(src);
            var destination = Handles.Get<FrameBufferObject>(dst);
            if (contextObject == null || source == null || destination == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            // The source pixels are copied unchanged, with no normalisation by the number of
            // accumulated samples, unlike ProRender, whose resolve normalises the accumulation
            // into the destination.
            source.Pixels.CopyTo(destination.Pixels);
            var gamma = contextObject.Parameters.TryGetValue(ContextInfo.DISPLAY_GAMMA, out var g) ? (float)g : 1f;
            if (!noDisplayGamma && gamma > 0 && gamma != 1f)
            {
                var pixels = destination.Pixels;
                for (var i = 0; i < pixels.Width * pixels.Height * 4; i++)
                {
                    if (i % 4 != 3)
                    {
                        pixels.Set(i, (float)Math.Pow(Math.Max(pixels.Get(i), 0), 1 / gamma));
                    }
                }
            }
            return Status.SUCCESS;
        }

        /// <summary>
        /// Deletes any object and zeroes the handle; deleting a context also deletes its semaphores.
        /// </summary>
        public static void ObjectDelete(ref IntPtr handle)
        {
            var contextObject = Handles.Get<ContextObject>(handle);
            if (contextObject != null)
            {
                foreach (var semaphore in contextObject.ReadySemaphores)
                {
                    Handles.Remove(semaphore);
                }
            }
            Handles.Remove(handle);
            handle = IntPtr.Zero;
        }

        /// <summary>
        /// Throws for any status but success.
        /// </summary>
        public static void Check(Status status)
        {
            if (status != Status.SUCCESS)
            {
                throw new Exception($"RPR error: {status}");
            }
        }
    }
}
