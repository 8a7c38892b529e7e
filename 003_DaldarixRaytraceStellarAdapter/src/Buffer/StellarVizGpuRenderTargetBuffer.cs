using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Graphics;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Raytrace.Stellar.Adapter.Extensions;
using Daldarix.UDrive.Drawing.Interfaces;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Texture2D = SharpDX.Direct3D11.Texture2D;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer
{
	public class StellarVizGpuRenderTargetBuffer : IRenderTargetBuffer
	{
		#region Constructor and Destructor

		public StellarVizGpuRenderTargetBuffer(IDeviceManager deviceManager)
		{
			_deviceManager = deviceManager;
		}

		// Use C# destructor syntax for finalization code.
		// This destructor will run only if the Dispose method
		// does not get called.
		// It gives your base class the opportunity to finalize.
		// Do not provide destructors in types derived from this class.
		~StellarVizGpuRenderTargetBuffer()
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
		}

		/// <summary>Disposes the instance.</summary>
		protected virtual void Dispose(bool disposing)
		{
			// The finalizer path leaves textures and handles alone.
			if (disposing)
			{
				FreeBuffer();
			}
		}

		public void Dispose()
		{
			// Do not change this code. Put clean-up code in Dispose(bool disposing) above.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
		#region IRenderTargetBuffer

		public int Width { get; private set; }

		public int Height
		{
			// _height holds all layers stacked, so this is one layer. Example: 1080 rows at level
			// 2 with 3 layers gives _height 1620 and Height 540.
			get { return _layerCount == 0 ? 0 : _height / _layerCount; }
			private set { _height = value; }
		}

		public bool IsHdr { get; set; }

		public int CanvasCount
		{
			// Reports at least one canvas even before any canvases are set.
			get { return Math.Max(1, Canvases?.Count() ?? 0); }
		}

		public IEnumerable<RenderLayers> Canvases { get; private set; }

		public ulong GetMutexAcquire(int canvasIndex, int layerIndex)
		{
			// Keys are stored per canvas, layer and downscale level; levels run from 1 to 6, hence
			// the minus one.
			return _mutexAcquires[canvasIndex][layerIndex][_downscaleLevel - 1];
		}

		public object GetMutexLockObject()
		{
			return MutexLock;
		}

		/// <summary>
		/// Set the mutex acquire value from Stellar.
		/// </summary>
		/// <param name="acquire">Mutex acquire value</param>
		/// <param name="canvasIndex">The canvas index for the buffer</param>
		/// <param name="layerIndex">The layer index for the buffer</param>
		public void SetMutexAcquire(ulong acquire, int canvasIndex, int layerIndex)
		{
			_mutexAcquires[canvasIndex][layerIndex][_downscaleLevel - 1] = acquire;
		}

		public int GetLayerCount(int canvasIndex)
		{
			return _layerCount;
		}

		public int GetComponentsPerPixel(int canvasIndex)
		{
			return GetPixelFormat(canvasIndex).GetChannelCount();
		}

		public int GetBytesPerComponent(int canvasIndex)
		{
			return GetPixelFormat(canvasIndex).GetByteCountPerChannel();
		}

		public PixelFormats GetPixelFormat(int canvasIndex)
		{
			return Canvases.ElementAt(canvasIndex).ToPixelFormat(IsHdr);
		}

		public IntPtr GetData(int canvasIndex, int layerIndex)
		{
			// Image data stay on the GPU, so this is always zero; readers use GetGpuData.
			return IntPtr.Zero; // Data are in GPU; no need to load to CPU
		}

		/// <summary>
		/// Get the Texture2D object containing image data accessible in GPU memory
		/// </summary>
		/// <param name="canvasIndex">The canvas index for the buffer</param>
		/// <param name="layerIndex">The layer index for the buffer</param>
		/// <returns>The Texture2D object containing image data accessible in GPU memory</returns>
		public Texture2D GetGpuData(int canvasIndex, int layerIndex)
		{
			return _data?[canvasIndex][layerIndex][_downscaleLevel - 1];
		}

		/// <summary>
		/// Read data from Stellar into memory accessible in GPU. This function will copy data from the given
		/// render target to the shared memory used to store the data for use in other GPU libraries.
		/// </summary>
		/// <param name="renderTarget">The render target to read image data from</param>
		public void StoreFromRenderTarget(IRenderTarget renderTarget)
		{
			Log.Debug("StoreFromRenderTarget");
			// Throws InvalidCastException for any other render target type.
			var stellarTarget = (StellarVizRenderTarget)renderTarget;

			// Every canvas and layer is checked before the lock is taken, so one missing or
			// unversioned engine buffer skips the whole store and leaves textures and keys
			// unchanged.
			for (var canvasIndex = 0; canvasIndex < stellarTarget.CanvasCount; canvasIndex++)
			{
				if (stellarTarget.Canvas(canvasIndex) == RenderLayers.None)
				{
					Log.Info("StoreFromRenderTarget attempted to read from RenderLayers.None");
					return;
				}

				for (var l = 0; l < stellarTarget.GetLayerCount(0); l++)
				{
					StellarSharedBuffer buffer = stellarTarget.StellarSharedBuffer(stellarTarget.Canvas(canvasIndex), l);

					if (buffer == null)
					{
						Log.Warn("StoreFromRenderTarget attempted to read null Stellar shared image buffer");
						return;
					}

					if (buffer.Version() <= 0)
					{
						Log.Warn("StoreFromRenderTarget attempted to read Stellar shared image buffer with Version() <= 0");
						return;
					}
				}
			}

			// MutexLock is static, so stores and readers of all instances take turns on one lock.
			lock (MutexLock)
			{
				// Must run first: it may rebuild the textures and reset the keys, and it chooses
				// the downscale level used for indexing below.
				SetStats(stellarTarget);

				for (var canvasIndex = 0; canvasIndex < CanvasCount; canvasIndex++)
				{
					for (var layerIndex = 0; layerIndex < _layerCount; layerIndex++)
					{
						StellarSharedBuffer buffer = stellarTarget.StellarSharedBufferAtDownscale(_downscaleLevel,
							stellarTarget.Canvas(canvasIndex),
							layerIndex);

						ulong curAcq = _mutexAcquires[canvasIndex][layerIndex][_downscaleLevel - 1];
						// The engine gets the current key and the incremented one, and the stored
						// value moves on. Example: the first store after a rebuild passes 0 and 1
						// and leaves 1, which GetMutexAcquire then returns.
						ulong nextAcq = ++_mutexAcquires[canvasIndex][layerIndex][_downscaleLevel - 1];

						buffer.ReadGPUInteropBuffer(
							curAcq,
							nextAcq
						);
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds every texture when size, canvases or layer count change or any engine GPU
		/// buffer is invalid, then chooses the downscale level.
		/// </summary>
		private unsafe void SetStats(StellarVizRenderTarget target)
		{
			//This is a lot of work to potentially not produce a new texture
			//GPU buffers must be valid first
			List<StellarSharedBuffer> allLayers = [];
			for (var i = 0; i < CanvasCount; i++)
			{
				for (var j = 0; j < _layerCount; j++)
				{
					StellarSharedBuffer buffer = target.StellarSharedBuffer(target.Canvas(i), j);
					if (buffer != null)
					{
						allLayers.Add(buffer);
					}
				}
			}

			if (_data == null ||
				_fullWidth != target.Width ||
				_fullHeight != target.Height ||
				CanvasCount != target.CanvasCount ||
				!Canvases.SequenceEqual(target.Canvases) ||
				_layerCount != target.GetLayerCount(0) ||
				allLayers.Any(b => !b.IsGPUBufferValid()))
			{
				_layerCount = target.GetLayerCount(0);
				_fullWidth = target.Width;
				_fullHeight = target.Height;
				Canvases = target.Canvases.ToList();
				IsHdr = target.IsHdr;

				// The engine's interop buffers are destroyed before the shared handles they were
				// built from are closed.
				allLayers.ForEach(b => b.DestroyGPUInteropBuffer());
				FreeBuffer();

				IDeviceAdapterContext deviceContext = _deviceManager.GetDeviceContextForTarget(null);
				_data = new Texture2D[CanvasCount][][];
				_sharedHandles = new nint[CanvasCount][][];
				_mutexAcquires = new ulong[CanvasCount][][];

				// Level k is target size divided by k, truncated. Example: 1920x1080 at level 3
				// gives 640x360.
				const int
				renderTargetDownscale = 6;

				for (var i = 0; i < CanvasCount; i++)
				{
					_data[i] = new Texture2D[_layerCount][];
					_sharedHandles[i] = new nint[_layerCount][];
					_mutexAcquires[i] = new ulong[_layerCount][];
					for (var j = 0; j < _layerCount; j++)
					{
						_data[i][j] = new Texture2D[renderTargetDownscale];
						_sharedHandles[i][j] = new nint[renderTargetDownscale];
						_mutexAcquires[i][j] = new ulong[renderTargetDownscale];

						for (var k = 1; k <= renderTargetDownscale; k++)
						{
							StellarSharedBuffer buffer = target.StellarSharedBufferAtDownscale(k, target.Canvas(i), j);

							var desc = new Texture2DDescription
							{
								ArraySize = 1,
								BindFlags = BindFlags.None,
								CpuAccessFlags = CpuAccessFlags.None,
								Height = target.Height / k,
								MipLevels = 1,
								OptionFlags = ResourceOptionFlags.SharedKeyedmutex | ResourceOptionFlags.SharedNthandle,
								SampleDescription = new SampleDescription(1, 0),
								Usage = ResourceUsage.Default,
								Width = target.Width / k,
								Format = buffer.ToDXGIFormat()
							};

							var t = new Texture2D(deviceContext.DeviceContext.Device, desc);
							nint handle;
							using (var resource = t.QueryInterface<Resource1>())
							{
								handle = resource.CreateSharedHandle(null, SharedResourceFlags.Read | SharedResourceFlags.Write);
							}
							buffer.CreateGPUInteropBuffer(((IntPtr)handle).ToPointer());

							_data[i][j][k - 1] = t;
							_sharedHandles[i][j][k - 1] = handle;
							// New textures start their keys at 0.
							_mutexAcquires[i][j][k - 1] = 0;
						}
					}
				}

				// -1 makes any version the engine reports after a rebuild count as new.
				_bufVersion = [-1, -1, -1, -1, -1, -1];
			}

			int previousDownscaleLevel = _downscaleLevel;
			_downscaleLevel = target.Descaling;
			StellarSharedBuffer curBuffer =
				target.StellarSharedBufferAtDownscale(_downscaleLevel, target.Canvas(target.ActiveCanvasIndex), 0);

			// A level change is taken only if that level's buffer has a newer version than last
			// seen; otherwise the previous level is kept. Only layer 0 of the active canvas is
			// checked.
			if (previousDownscaleLevel != _downscaleLevel && curBuffer.Version() <= _bufVersion[_downscaleLevel - 1])
			{
				_downscaleLevel = previousDownscaleLevel;
			}

			// Versions of all six levels are recorded on every call, so the next change is
			// compared with this call.
			for (var k = 1; k <= 6; k++)
			{
				curBuffer =
					target.StellarSharedBufferAtDownscale(k, target.Canvas(target.ActiveCanvasIndex), 0);
				_bufVersion[k - 1] = curBuffer.Version();
			}

			Width = target.Width / _downscaleLevel;
			// Stores the stacked height; the Height getter divides it back per layer.
			Height = (target.Height / _downscaleLevel) * _layerCount;
		}

		/// <summary>
		/// Closes each handle before disposing its texture. Repeat calls return early;
		/// _mutexAcquires is left as is.
		/// </summary>
		private void FreeBuffer()
		{
			if (_data == null)
			{
				return;
			}

			for (var canvasIndex = 0; canvasIndex < _data.Length; canvasIndex++)
			{
				for (var layerIndex = 0; layerIndex < _data[canvasIndex].Length; layerIndex++)
				{
					for (var downscaleLevel = 0; downscaleLevel < _data[canvasIndex][layerIndex].Length; downscaleLevel++)
					{
						NativeMethods.CloseNtHandle(_sharedHandles[canvasIndex][layerIndex][downscaleLevel]);
						_data[canvasIndex][layerIndex][downscaleLevel]?.Dispose();
						_data[canvasIndex][layerIndex][downscaleLevel] = null;
						_sharedHandles[canvasIndex][layerIndex][downscaleLevel] = IntPtr.Zero;
					}

					_data[canvasIndex][layerIndex] = null;
					_sharedHandles[canvasIndex][layerIndex] = null;
				}

				_data[canvasIndex] = null;
				_sharedHandles[canvasIndex] = null;
			}

			_data = null;
			_sharedHandles = null;
		}

		#endregion

		#region Private fields

		private static readonly ILog Log = LogManager.GetLogger("Stellar");
		private static readonly object MutexLock = new();
		private readonly IDeviceManager _deviceManager;
		private int _height; // Gives height of all the layers
		private int _layerCount;
		private int _fullWidth; // Width is the same for _data and IRenderTargetBuffer
		private int _fullHeight; // Height is given by _data for all layers; use _height to split them per layer
		private int _downscaleLevel = 1;
		private ulong[][][] _mutexAcquires;
		private Texture2D[][][] _data; // [canvasIndex][layer(DRC, AC and SC)][downscaling(1, 2, 3, 4, 5, 6)]
		private nint[][][] _sharedHandles;
		private int[] _bufVersion = [-1, -1, -1, -1, -1, -1];

		#endregion
	}
}
