/*
 * Wraps a native render context. The constructor registers one plugin DLL, creates the context
 * with it, builds the material system, and looks up a flush function by name. Most other methods
 * forward typed setters and getters to the native key-based calls. A map of AOV frame buffers
 * tracks rebinds and clears, and fields keep callback delegates alive while they are registered.
 * Dispose releases the material system, then deletes objects still listed as created on the
 * context, before the base deletes the context.
 */
using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.RadeonProRender.Lights;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace LANLETRA.ProRender.RadeonProRender
{
    /// <summary>
    /// Radeon ProRender context
    /// </summary>
    internal class RprContext : RprObject
    {
        private const uint RprApiVersion = 0x300104;
        /// <summary>
        /// Raw info keys cast into ContextInfo; read by GetFrameBuffersReadySemaphores and
        /// GetSemaphoreIndex respectively.
        /// </summary>
        private const ContextInfo FrameBuffersReadySemaphores = (ContextInfo)0x6000;
        private const ContextInfo FrameBuffersReadySemaphoresIndex = (ContextInfo)0x6001;

        /// <summary>
        /// Tracks which frame buffer is bound to each AOV, so SetAOV can skip redundant binds and
        /// ClearAovs knows what to unbind; a key is present only while a buffer is bound.
        /// </summary>
        private readonly Dictionary<Aov, RprFrameBuffer> _aovs = new Dictionary<Aov, RprFrameBuffer>();
        /// <summary>
        /// Delegate over the native function pointer fetched by name in the constructor;
        /// FlushFrameBuffersFunction invokes it.
        /// </summary>
        private readonly RprContextFlushFrameBuffersFunction _rprContextFlushFrameBuffersFunction;

        // Context callback member vars - it's critical to store these off so GC doesn't eat 'em.
        private RprTimeFuncCallback _updateTimeCallbackFunc = null;
        private RprTimeFuncCallback _renderTimeCallbackFunc = null;
        private RprTimeFuncCallback _firstIterationTimeCallbackFunc = null;
        private RprTimeFuncCallback _renderUpdateCallbackFunc = null;

        /// <summary>
        /// Created against this context's handle right after the context itself, and disposed at
        /// the start of Dispose before the leak scan.
        /// </summary>
        public RprMaterialSystem MaterialSystem { get; }

        #region Construction and descruction

        /// <summary>
        /// Constructor. Create RPR context
        /// </summary>
        /// <param name="pluginDllName">Plugin dll for binding</param>
        /// <param name="creationFlags">Context creation flags</param>
        /// <param name="props">new props for an extra configuration</param>
        /// <param name="cachePath">Cache directory path</param>
        public RprContext(string pluginDllName, CreationFlags creationFlags, IntPtr[] props, string cachePath)
        {
            // Registration throws if the plugin fails to load, so in that case no context is
            // created.
            var plugins = new[] { RegisterPlugin(pluginDllName) };
            // A null or empty property list is replaced by a one-element array holding
            // IntPtr.Zero, so the native call always receives an array.
            if (props == null || props.Length == 0)
            {
                props = new[] { IntPtr.Zero };
            }

            // Each plugin gets its own cache subfolder: cachePath "cache" and plugin "plugin.dll"
            // become "cache" joined with "plugin.dll" using the platform separator. A null or
            // empty path is passed on unchanged.
            if (!string.IsNullOrEmpty(cachePath))
            {
                cachePath = Path.Combine(cachePath, pluginDllName);
            }

            // Writes the new handle into _ptr; every later call goes through Ptr, so this must run
            // before anything else uses the context.
            CreateContext(RprApiVersion, plugins, plugins.Length, creationFlags, props, cachePath, out _ptr);

            MaterialSystem = new RprMaterialSystem(this);

            // Looks up the flush entry point by name on the live context and turns it into a
            // managed delegate kept for FlushFrameBuffersFunction.
            ContextGetFunctionPtr(Ptr, "rprContextFlushFrameBuffers", out var funcPtr);
            _rprContextFlushFrameBuffersFunction = Marshal.GetDelegateForFunctionPointer<RprContextFlushFrameBuffersFunction>(funcPtr);
        }

        private static IntPtr TimeCallbackToPtr(RprTimeFuncCallback callback)
        {
            // A null delegate maps to IntPtr.Zero, which is what the callback setters pass to
            // clear a callback on the native side.
            return callback != null ? Marshal.GetFunctionPointerForDelegate(callback) : IntPtr.Zero;
        }
        #endregion

        private static int RegisterPlugin(string pluginDll)
        {
            // The DLL name is joined to the directory returned by
            // IOExtensions.GetExecutingDirectory before registration.
            var path = Path.Combine(IOExtensions.GetExecutingDirectory(), pluginDll);
            var pluginId = FireRender.LANLETRA.RenderEngine.Core.Rpr.RegisterPlugin(path);

            // -1 means something went wrong, library failed to load.
            if (pluginId == -1)
            {
                throw new Exception($"Plugin is not registered by \"{path}\" path");
            }

            return pluginId;
        }

        public static Status Create(string pluginDll, CreationFlags creationFlags, IntPtr[] props, out IntPtr context)
        {
            // Unlike the constructor, this static path returns the status instead of building a
            // wrapper, passes props as given without substituting an empty list, and uses the
            // system temp folder as the cache path.
            var plugins = new[] { RegisterPlugin(pluginDll) };
            return FireRender.LANLETRA.RenderEngine.Core.Rpr.rprCreateContext(
                RprApiVersion, plugins, plugins.Length, creationFlags, props, Path.GetTempPath(), out context);
        }

        /// <summary>
        /// SetAOV
        /// </summary>
        /// <param name="aov">AOV</param>
        /// <param name="frameBuffer">FrameBuffer</param>
        public void SetAOV(Aov aov, RprFrameBuffer frameBuffer)
        {
            // Binding the same native buffer again is a no-op: calling SetAOV(aov, fb) twice makes
            // one native call, and a different wrapper around the same handle also counts as the
            // same buffer.
            if (_aovs.TryGetValue(aov, out var aovFb) && frameBuffer != null && aovFb.Ptr == frameBuffer.Ptr)
            {
                return;
            }

            // A non-null buffer replaces any earlier binding in both the map and the context. A
            // null buffer unbinds by passing IntPtr.Zero, but only when the AOV is tracked, so
            // clearing an unbound AOV makes no native call.
            if (frameBuffer != null)
            {
                _aovs[aov] = frameBuffer;
                ContextSetAOV(Ptr, aov, frameBuffer.Ptr);
            }
            else if (_aovs.TryGetValue(aov, out _))
            {
                _aovs.Remove(aov);
                ContextSetAOV(Ptr, aov, IntPtr.Zero);
            }
        }

        /// <summary>
        /// ClearAovs
        /// </summary>
        public void ClearAovs()
        {
            // Keys are copied with ToList because SetAOV removes entries, and changing a
            // Dictionary while enumerating its Keys throws.
            foreach (Aov aov in _aovs.Keys.ToList())
            {
                SetAOV(aov, null);
            }
        }

        public static Status GetInfo<T>(IntPtr context, ContextInfo contextInfo, Func<IntPtr, long, T> map, out T result)
        {
            result = default(T);
            // The first call passes size 0 and a null buffer only to learn the byte count in
            // sizeRet; a failure here returns before anything is allocated.
            var status = rprContextGetInfo(context, contextInfo, 0, IntPtr.Zero, out var sizeRet);
            if (status != Status.RPR_SUCCESS)
            {
                return status;
            }

            // The buffer exists only inside this method, so map must copy out whatever it needs
            // from data before the finally block frees it.
            var data = Marshal.AllocHGlobal((int)sizeRet);
            try
            {
                // The second call fills the buffer. map runs only on success; otherwise result
                // stays default(T) and the status is returned.
                status = rprContextGetInfo(context, contextInfo, sizeRet, data, out sizeRet);
                if (status == Status.RPR_SUCCESS)
                {
                    result = map(data, sizeRet);
                }

                return status;
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }

        public T GetInfo<T>(ContextInfo contextInfo, Func<IntPtr, long, T> map)
        {
            // Instance form of the static query for this context's handle; the status is handed to
            // Check instead of being returned to the caller.
            Check(GetInfo(Ptr, contextInfo, map, out var result));
            return result;
        }

        public void SetParameterByKey1u(ContextInfo contextInfo, uint value)
        {
            ContextSetParameterByKey1u(Ptr, contextInfo, value);
        }

        public void SetParameterByKey1f(ContextInfo contextInfo, float value)
        {
            ContextSetParameterByKey1f(Ptr, contextInfo, value);
        }

        public void SetParameterByKeyBool(ContextInfo contextInfo, bool value)
        {
            // Booleans travel as an unsigned integer key value: true sends 1, false sends 0.
            ContextSetParameterByKey1u(Ptr, contextInfo, (uint)(value ? 1 : 0));
        }

        public void SetParameterByKeyString(ContextInfo contextInfo, string value)
        {
            ContextSetParameterByKeyString(Ptr, contextInfo, value);
        }

        public void SetParameterByKeyPtr(ContextInfo contextInfo, IntPtr value)
        {
            ContextSetParameterByKeyPtr(Ptr, contextInfo, value);
        }

        public unsafe IntPtr[] GetFrameBuffersReadySemaphores(int framesInFlight)
        {
            // The caller's frame count sizes the array, and the fixed pointer to its first element
            // gives the native call a stable address to write the semaphore handles into.
            var framebuffersSemaphores = new IntPtr[framesInFlight];
            fixed (IntPtr* framebuffersSemaphoresPtr = &framebuffersSemaphores[0])
            {
                long bytes;
                // As in GetInfo, the first call only reports the byte count, which the second call
                // then uses as the buffer size.
                ContextGetInfo(Ptr, FrameBuffersReadySemaphores, 0, IntPtr.Zero, out bytes);
                ContextGetInfo(Ptr, FrameBuffersReadySemaphores, bytes, new IntPtr(framebuffersSemaphoresPtr), out bytes);
            }

            return framebuffersSemaphores;
        }

        public void SetUpdateTimeCallbackFunc(RprTimeFuncCallback func)
        {
            // The assignment inside the argument stores the delegate in its field before it is
            // marshalled, so the field keeps it reachable while the native side may call it.
            // Passing null clears both the field and the native callback.
            SetParameterByKeyPtr(ContextInfo.UPDATE_TIME_CALLBACK_FUNC, TimeCallbackToPtr(_updateTimeCallbackFunc = func));
        }


        public void SetRenderTimeCallbackFunc(RprTimeFuncCallback func)
        {
            // Same store-then-marshal pattern as SetUpdateTimeCallbackFunc, for the render time
            // key; the next two setters repeat it for their keys.
            SetParameterByKeyPtr(ContextInfo.RENDER_TIME_CALLBACK_FUNC, TimeCallbackToPtr(_renderTimeCallbackFunc = func));
        }

        public void SetFirstIterationTimeCallbackFunc(RprTimeFuncCallback func)
        {
            SetParameterByKeyPtr(ContextInfo.FIRST_ITERATION_TIME_CALLBACK_FUNC, TimeCallbackToPtr(_firstIterationTimeCallbackFunc = func));
        }

        public void SetRenderUpdateCallbackFunc(RprTimeFuncCallback func)
        {
            SetParameterByKeyPtr(ContextInfo.RENDER_UPDATE_CALLBACK_FUNC, TimeCallbackToPtr(_renderUpdateCallbackFunc = func));
        }

        /// <summary>
        /// Returns the delegate last passed to SetRenderUpdateCallbackFunc, or null if none was set
        /// or it was cleared.
        /// </summary>
        public RprTimeFuncCallback GetRenderUpdateCallbackFunc()
        {
            return _renderUpdateCallbackFunc;
        }

        public void SetFlipY(bool value)
        {
            SetParameterByKeyBool(ContextInfo.Y_FLIP, value);
        }

        public void SetPreview(uint value)
        {
            SetParameterByKey1u(ContextInfo.PREVIEW, value);
        }

        public uint GetPreview()
        {
            unsafe
            {
                // Reads the first four bytes of the returned buffer as a uint and ignores the
                // returned size; GetIterations, GetMaxRecursion and GetSemaphoreIndex read their
                // keys the same way.
                return GetInfo(ContextInfo.PREVIEW, (data, _) => Marshal.PtrToStructure<uint>(data));
            }
        }

        // Iterations

        public void SetIterations(uint iterations)
        {
            SetParameterByKey1u(ContextInfo.ITERATIONS, iterations);
        }

        public uint GetIterations()
        {
            unsafe
            {
                return GetInfo(ContextInfo.ITERATIONS, (data, _) => Marshal.PtrToStructure<uint>(data));
            }
        }

        public void SetMaxRecursion(uint maxRecursion)
        {
            SetParameterByKey1u(ContextInfo.MAX_RECURSION, maxRecursion);
        }

        public uint GetMaxRecursion()
        {
            unsafe
            {
                return GetInfo(ContextInfo.MAX_RECURSION, (data, _) => Marshal.PtrToStructure<uint>(data));
            }
        }

        public void SetRayCastEpsilon(float rayCastEpsilon)
        {
            SetParameterByKey1f(ContextInfo.RAY_CAST_EPSILON, rayCastEpsilon);
        }

        public void SetDisplayGamma(float displayGamma)
        {
            SetParameterByKey1f(ContextInfo.DISPLAY_GAMMA, displayGamma);
        }

        public void SetCuttingPlane(int index, float a, float b, float c, float d)
        {
            // Calls the native function directly rather than the parameter-by-key path, passing
            // the plane index and its four coefficients a, b, c, d unchanged.
            ContextSetCuttingPlane(Ptr, index, a, b, c, d);
        }

        public void SetIblDisplay(bool value)
        {
            SetParameterByKeyBool(ContextInfo.IBL_DISPLAY, value);
        }

        public void SetImageFilterType(FilterType filterType)
        {
            // The enum is sent as its underlying number through the uint key setter.
            SetParameterByKey1u(ContextInfo.IMAGE_FILTER_TYPE, (uint)filterType);
        }

        public void SetImageFilterRadius(float radius)
        {
            SetParameterByKey1f(ContextInfo.IMAGE_FILTER_RADIUS, radius);
        }

        public void SetRadianceClamp(float radianceClamp)
        {
            SetParameterByKey1f(ContextInfo.RADIANCE_CLAMP, radianceClamp);
        }

        public void SetReflectionEnergyCompensationEnabled(bool enabled)
        {
            SetParameterByKeyBool(ContextInfo.REFLECTION_ENERGY_COMPENSATION_ENABLED, enabled);
        }

        public void SetAdaptiveSamplingTileSize(uint tileSize)
        {
            SetParameterByKey1u(ContextInfo.ADAPTIVE_SAMPLING_TILE_SIZE, tileSize);
        }

        public void SetAdaptiveSamplingMinSpp(uint minSpp)
        {
            SetParameterByKey1u(ContextInfo.ADAPTIVE_SAMPLING_MIN_SPP, minSpp);
        }

        public void SetAdaptiveSamplingThreshold(float threshold)
        {
            SetParameterByKey1f(ContextInfo.ADAPTIVE_SAMPLING_THRESHOLD, threshold);
        }

        public void SetGpuIntegrator(string value)
        {
            SetParameterByKeyString(ContextInfo.GPUINTEGRATOR, value);
        }

        /// <summary>
        /// Contour render mode rendering parameters
        /// </summary>
        /// <param name="value">true/false. Change it to modify scene. Change it to false to setup other parameters first</param>
        public void SetContourUseObjectId(bool value)
        {
            SetParameterByKeyBool(ContextInfo.CONTOUR_USE_OBJECTID, value);
        }

        public void SetContourUseMaterialId(bool value)
        {
            SetParameterByKeyBool(ContextInfo.CONTOUR_USE_MATERIALID, value);
        }

        public void SetContourUseNormal(bool value)
        {
            SetParameterByKeyBool(ContextInfo.CONTOUR_USE_NORMAL, value);
        }

        public void SetContourLineWidthObjectId(float value)
        {
            SetParameterByKey1f(ContextInfo.CONTOUR_LINEWIDTH_OBJECTID, value);
        }

        public void SetContourLineWidthMaterialId(float value)
        {
            SetParameterByKey1f(ContextInfo.CONTOUR_LINEWIDTH_MATERIALID, value);
        }

        public void SetContourLineWidthNormal(float value)
        {
            SetParameterByKey1f(ContextInfo.CONTOUR_LINEWIDTH_NORMAL, value);
        }

        public void SetContourNormalThreshold(float value)
        {
            SetParameterByKey1f(ContextInfo.CONTOUR_NORMAL_THRESHOLD, value);
        }

        public void SetContourAntialiasing(float value)
        {
            SetParameterByKey1f(ContextInfo.CONTOUR_ANTIALIASING, value);
        }

        public void SetScene(RprScene scene)
        {
            // A null scene sends IntPtr.Zero, leaving the context with no scene set.
            ContextSetScene(Ptr, scene != null ? scene.Ptr : IntPtr.Zero);
        }

        public void AttachRenderLayer(string renderLayer)
        {
            ContextAttachRenderLayer(Ptr, renderLayer);
        }

        public void DetachRenderLayer(string renderLayer)
        {
            ContextDetachRenderLayer(Ptr, renderLayer);
        }

        public void MaterialXAddResourceFolder(string resourcePath)
        {
            FireRender.LANLETRA.RenderEngine.Core.Rpr.MaterialXAddResourceFolder(Ptr, resourcePath);
        }

        public void MaterialXCleanResourceFolder()
        {
            FireRender.LANLETRA.RenderEngine.Core.Rpr.MaterialXCleanResourceFolder(Ptr);
        }

        public void MaterialXAddDependencyMtlx(string resourcePath)
        {
            FireRender.LANLETRA.RenderEngine.Core.Rpr.MaterialXAddDependencyMtlx(Ptr, resourcePath);
        }

        public void MaterialXCleanDependencyMtlx()
        {
            FireRender.LANLETRA.RenderEngine.Core.Rpr.MaterialXCleanDependencyMtlx(Ptr);
        }

        public void MaterialXAddPreloadedImage(string imgPath, RprImage img)
        {
            // img is dereferenced for its handle, so unlike SetScene it must not be null here.
            FireRender.LANLETRA.RenderEngine.Core.Rpr.MaterialXAddPreloadedImage(Ptr, imgPath, img.Ptr);
        }

        public void MaterialXCleanPreloadedImages()
        {
            FireRender.LANLETRA.RenderEngine.Core.Rpr.MaterialXCleanPreloadedImages(Ptr);
        }

        public void MaterialXGetLoaderMessages(long size, IntPtr data, out long sizeRet)
        {
            FireRender.LANLETRA.RenderEngine.Core.Rpr.MaterialXGetLoaderMessages(Ptr, size, data, out sizeRet);
        }

        public string MaterialXGetLoaderMessages()
        {
            // Two-call pattern: the first call asks only for the size, then an unmanaged buffer of
            // that size is filled and freed in the finally block.
            MaterialXGetLoaderMessages(0, IntPtr.Zero, out var sizeRet);
            var logMessagesPtr = Marshal.AllocHGlobal((int)sizeRet);
            try
            {
                MaterialXGetLoaderMessages(sizeRet, logMessagesPtr, out sizeRet);
                var result = Marshal.PtrToStringAnsi(logMessagesPtr, (int)sizeRet);
                // new char[1] is a one-element array holding '\0', so Trim strips NUL characters
                // from both ends of text read with the full returned byte count.
                return result.Trim(new char[1]);
            }
            finally
            {
                Marshal.FreeHGlobal(logMessagesPtr);
            }
        }

        public uint GetSemaphoreIndex()
        {
            unsafe
            {
                return GetInfo(FrameBuffersReadySemaphoresIndex, (data, _) => Marshal.PtrToStructure<uint>(data));
            }
        }

        public Status Render()
        {
            // Returns the native status without checking it, so the caller decides how to treat a
            // failed or aborted render.
            return rprContextRender(Ptr);
        }

        public Status FlushFrameBuffersFunction()
        {
            // Calls the delegate fetched in the constructor with this context's handle and returns
            // its status unchecked.
            return _rprContextFlushFrameBuffersFunction(Ptr);
        }

        public void AbortRender()
        {
            ContextAbortRender(Ptr);
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The material system is deleted first, through its own Dispose, before the scan
                // below lists the objects still created on the context.
                MaterialSystem.Dispose();

                // Find unreleased objects
                foreach (var type in new List<ContextInfo>
                {
                    ContextInfo.LIST_CREATED_CAMERAS,
                    ContextInfo.LIST_CREATED_MATERIALNODES,
                    ContextInfo.LIST_CREATED_LIGHTS,
                    ContextInfo.LIST_CREATED_SHAPES,
                    ContextInfo.LIST_CREATED_POSTEFFECTS,
                    ContextInfo.LIST_CREATED_HETEROVOLUMES,
                    ContextInfo.LIST_CREATED_GRIDS,
                    ContextInfo.LIST_CREATED_BUFFERS,
                    ContextInfo.LIST_CREATED_IMAGES,
                    ContextInfo.LIST_CREATED_FRAMEBUFFERS,
                    ContextInfo.LIST_CREATED_SCENES,
                    ContextInfo.LIST_CREATED_CURVES,
                    ContextInfo.LIST_CREATED_MATERIALSYSTEM,
                    ContextInfo.LIST_CREATED_COMPOSITE,
                    ContextInfo.LIST_CREATED_LUT
                })
                {
                    // size starts at 0, so a type whose size query throws is logged and then
                    // skipped, because count works out to 0.
                    var size = 0L;
                    var ptr = IntPtr.Zero;
                    try
                    {
                        ContextGetInfo(Ptr, type, 0, ptr, out size);
                    }
                    catch (Exception x)
                    {
                        RprLog.Error($"Bad call to ContextGetInfo, {type}");
                        RprLog.Error(x);
                    }

                    // Each iteration size value in bytes, so need to divide it by pointer size, which is 8
                    var count = size / 8;
                    // A buffer is allocated only for types with at least one live object; for
                    // example, size 24 gives count 3 and a 24-byte buffer.
                    if (count > 0)
                    {
                        RprLog.Warn($"Leak of {count} {type}");

                        // Get pointers for objects
                        var buffer = Marshal.AllocHGlobal((int)count * 8);
                        try
                        {
                            // This second query copies the handles into the buffer, using the byte
                            // size from the first query.
                            ContextGetInfo(Ptr, type, size, buffer, out var _);
                        }
                        catch (Exception x)
                        {
                            RprLog.Error($"Can't get pointers for objects, {type}");
                            RprLog.Error(x);
                            // On failure count is zeroed so the delete loop is skipped, but the
                            // buffer is still freed below.
                            count = 0;
                        }

                        // Delete leaked objects
                        for (var i = 0; i < count; i++)
                        {
                            // Each handle is read as a 64-bit value at offset i * 8 and wrapped in
                            // an IntPtr for ObjectDelete.
                            var pointer = Marshal.ReadInt64(buffer, i * 8);
                            var objPtr = new IntPtr(pointer);
                            ObjectDelete(ref objPtr);
                        }

                        // Release
                        if (buffer != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(buffer);
                        }
                    }
                }
            }
            // Runs whether or not disposing is set; RprObject.Dispose then deletes the context
            // handle itself, after any leaked objects were deleted above.
            base.Dispose(disposing);
        }
    }
}
