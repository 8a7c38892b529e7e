/*
 * Runs one or more render drivers, one per layer of the context, behind a single renderer, either
 * directly through Render or on a background thread started by BeginRender. The constructor builds
 * local drivers for CPU, GPU and realtime methods, or distributed drivers from the cluster
 * manager, then pushes the context's current options to them; later option and upscaling changes
 * arrive through context events. Each pass briefly takes the shared mutex to update and accumulate
 * every driver, then waits on each driver and folds their statuses into one result, status and
 * iteration count. The caller and the background thread share state through the AsyncData
 * instance, which is also their lock; Dispose clears its wait handle to end the thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.Raytrace.Stellar.Adapter.Buffer;

namespace Daldarix.Raytrace.Stellar.Adapter.Api
{
	public class StellarVizRenderer : IRenderer, IDisposable
	{
		private static readonly Common.Base.Diagnostics.ILog Log = Common.Base.Diagnostics.LogManager.GetLogger("Stellar");

		private readonly StellarVizContext _context;
		/// <summary>
		/// Held only while drivers are updated and accumulated; Render waits at most 10 ms for it
		/// and skips that work for the pass if it is not acquired.
		/// </summary>
		private readonly Mutex _mutex;
		private readonly List<StellarRenderer> _stellarRenderers;
		private readonly List<StellarDistributedRenderer> _stellarDistributedRenderers;
		/// <summary>
		/// Index i of this list pairs with StellarRenderConfig(i), StellarRenderGraph(i) and
		/// StellarBufferBindings(i); the two renderer lists hold the objects the drivers wrap and
		/// are disposed after them.
		/// </summary>
		private readonly List<StellarRenderDriverBase> _stellarRenderDrivers;

		private readonly bool _isRealtime;
		/// <summary>
		/// When true the background thread blocks before every pass until BeginRender signals it,
		/// upscaling is forced to none and motion blur strength is not applied.
		/// </summary>
		private readonly bool _batchedScheduling = false;
		/// <summary>
		/// Last progressive_rendering_max_samples value; a driver waiting for arranged iterations
		/// counts as complete once its iterations reach this.
		/// </summary>
		private int _targetIterations;
		/// <summary>
		/// Set by the background thread when it reaches its wait, so Cancel can tell the loop has
		/// stopped; starting true makes Cancel return at once before any thread exists.
		/// </summary>
		private bool _paused = true;
		/// <summary>
		/// Request from Cancel that makes the loop block at its next check.
		/// </summary>
		private bool _pause;
		private bool _disposed;

		/// <summary>
		/// Milliseconds the iteration-limited Render overload keeps repeating passes.
		/// </summary>
		private const double THUMBNAIL_TIMEOUT = 2000.0;

		private readonly AsyncData _asyncData = new AsyncData();

		/// <summary>
		/// Holds the values BeginRender hands to the thread; each pass copies status, target and
		/// invalidate into a fresh instance under the lock.
		/// </summary>
		class AsyncData
		{
			public RendererStatus status;
			public IRenderTarget target;
			public bool invalidate;
			public System.Threading.Thread thread;
			public EventWaitHandle wait;
		}

		/// <summary>
		/// Read once after the first background pass and then set to null, so the
		/// time-to-first-iteration line is written only once.
		/// </summary>
		private Stopwatch _timer = new Stopwatch();

		public event EventHandler<EventArgs> Disposing;
		public event EventHandler<FrameReadyEventArgs> FrameReady;
		public event EventHandler<System.EventArgs> RenderEvent;
		public string Name { get; }

		public int Iterations { get; private set; }

		public int RenderUpdateCount { get; private set; }

		public RendererException LastError { get; private set; }

		/// <summary>
		/// Gets the buffer as a media source.
		/// </summary>
		public IRenderTarget GetRenderTarget => _asyncData.target;

		/// <summary>
		/// Gets a value indicating whether the renderer is rendering.
		/// </summary>
		public bool IsRendering => Status == RendererStatus.Rendering;

		/// <summary>
		/// Gets the renderer status.
		/// </summary>
		public RendererStatus Status
		{
			get
			{
				return _asyncData.status;
			}
			private set
			{
				lock (_asyncData)
					_asyncData.status = value;
			}
		}

		/// <summary>
		/// In the Distributed case the constructor returns early if the cluster is not ready or the
		/// renderer has another type, which leaves fewer drivers than layers and skips the option
		/// loop at the end.
		/// </summary>
		public StellarVizRenderer(StellarVizContext context, RenderingMethodEnum renderingMethod, string name, bool batchedScheduling, StellarVizApi api, Mutex mutex)
		{
			Name = name;
			_context = context;
			_context.OptionsChanged += OptionsChanged;
			_context.PropertyChanged += ContextPropertyChanged;
			_batchedScheduling = batchedScheduling;
			_stellarRenderers = new List<StellarRenderer>();
			_stellarDistributedRenderers = new List<StellarDistributedRenderer>();
			_stellarRenderDrivers = new List<StellarRenderDriverBase>();
			_isRealtime = renderingMethod == RenderingMethodEnum.RealtimePreview;

			_mutex = mutex;


			switch (renderingMethod)
			{
				case RenderingMethodEnum.CpuPathTracing:
				case RenderingMethodEnum.GpuPathTracing:
				case RenderingMethodEnum.RealtimePreview:
					{
						// The device config is disposed after the loop, once every renderer has
						// been constructed from it.
						using (var stellarDeviceConfig = context.ConfigData.GetManagedConfig())
						{
							stellarDeviceConfig.ForceOptix = context.ForceOptix;
							// Batched scheduling forces upscaling off; otherwise the context's
							// fast-mode factor is used, and only realtime layers receive it.
							var stellarUpscaling = batchedScheduling ? StellarUpscaling.StellarUpscaling_none : context.FastModeUpscaling;
							for (var i = 0; i < _context.LayerCount; i++)
							{
								if (_isRealtime)
									_context.StellarRenderConfig(i).SetUpscalingFactor(stellarUpscaling);

								var renderer = new StellarRenderer(stellarDeviceConfig, _isRealtime);
								_stellarRenderers.Add(renderer);
								// The driver's flag is true only for non-realtime rendering with
								// batched scheduling.
								_stellarRenderDrivers.Add(new StellarRenderDriver(renderer, (!_isRealtime) && batchedScheduling));
							}
						}
					}
					break;
				case RenderingMethodEnum.Distributed:
					{
						for (var i = 0; i < _context.LayerCount; i++)
						{
							if (api.ClusterManager.Status != ClusterStatus.Ready)
							{
								Log.Debug("Failed to connect to Boost");
								return;
							}
							if (!(api.ClusterManager.GetRenderer() is StellarDistributedRenderer renderer))
							{
								Log.Debug("Failed to connect to DStellar");
								return;
							}
							_stellarDistributedRenderers.Add(renderer);
							_stellarRenderDrivers.Add(new DStellarRenderDriver(renderer));
						}
					}
					break;
				default:
					throw new NotSupportedException(string.Format("RenderMethod {0} Not Supported", renderingMethod));
			}

			// Applies every option already in the context so new drivers start with its values;
			// names SetOption does not handle are ignored.
			foreach (var name2 in _context.Options.Attributes.Keys)
			{
				this.SetOption(name2, _context.Options.Attributes[name2].Value);
			}
		}

		/// <summary>
		/// Runs only when Dispose was not called; Dispose(false) just marks the object disposed.
		/// </summary>
		~StellarVizRenderer()
		{
			Dispose(false);
		}

		/// <summary>
		/// Begins an asynchronous render.
		/// </summary>
		public bool BeginRender(IRenderTarget target, bool invalidate)
		{
			// The thread and its auto-reset event are created lazily on the first call; target and
			// invalidate are stored on every call, even while rendering, so the running loop picks
			// up the newest values on its next pass.
			lock (_asyncData)
			{
				if (_asyncData.thread == null)
				{
					_asyncData.thread = new System.Threading.Thread(RendererThread);
					_asyncData.wait = new EventWaitHandle(false, EventResetMode.AutoReset);
					_asyncData.thread.Start();
				}
				_asyncData.target = target;
				_asyncData.invalidate = invalidate;
			}
			// A call made while already rendering returns false without signalling, since the loop
			// is already running passes.
			if (IsRendering)
				return false;
			Status = RendererStatus.Rendering;
			_asyncData.wait.Set();
			return true;
		}

		private void RendererThread(object o)
		{
			using (Log.Scope())
			{
				while (true)
				{
					// Dispose sets the handle to null after signalling it, so a null here means
					// shut down.
					var wait = _asyncData.wait;
					if (wait == null)
						return;

					// The loop blocks when stopped, after an error, when paused or on batched
					// scheduling; otherwise it starts the next pass at once. BeginRender wakes it.
					// Setting _paused here lets Cancel see that the thread has reached this wait.
					if (Status == RendererStatus.Stopped || Status == RendererStatus.Error || _pause || _batchedScheduling)
					{
						_paused = true;
						wait.WaitOne();
					}
					_paused = false;

					// Checked again after waking because Dispose wakes the thread only to end it.
					if (_asyncData.wait == null)
						return;
					var asyncData = new AsyncData();
					lock (_asyncData)
					{
						asyncData.status = _asyncData.status;
						asyncData.target = _asyncData.target;
						asyncData.invalidate = _asyncData.invalidate;
						// Clearing the shared flag means one BeginRender with invalidate resets
						// the drivers for one pass only.
						if (asyncData.invalidate)
							_asyncData.invalidate = false;
					}
					RenderResult result = Render(asyncData.target, asyncData.invalidate);

					// A pass that finishes after Dispose has begun raises no FrameReady.
					if (_asyncData.wait == null)
						return;

					if (_timer != null)
					{
						var duration = Math.Round((double)(_timer.ElapsedTicks) / Stopwatch.Frequency, 3);
						_timer.Stop();
						_timer = null;
						Console.Out.WriteLine(@"Time to first iteration: " + duration);
					}

					// Raised on the background thread after every pass; an Error result carries
					// LastError instead of the result.
					FrameReady?.Invoke(this,
						result == RenderResult.Error ? new FrameReadyEventArgs(LastError) : new FrameReadyEventArgs(result));
				}

			}
		}

		/// <summary>
		/// Renders the buffer pass directly to the provided memory buffer.
		/// </summary>
		public RenderResult Render(IRenderTarget iTarget, bool invalidate)
		{
			using (Log.Scope())
			{
				LastError = null;

				// Drivers are invalidated before the target's type is checked, so this happens
				// even when the pass then fails on an unsuitable target.
				if (invalidate)
				{
					_stellarRenderDrivers.ForEach(driver =>
					{
						driver.Invalidate();
					});
				}

				if (!(iTarget is StellarVizRenderTarget target))
				{
					Log.ErrorFormat("Invalid RenderTarget");
					LastError = new RendererException("Invalid RenderTarget");
					Status = RendererStatus.Error;
					return RenderResult.Error;
				}

				// Defaults per driver: result Error and the current totals for counts; a driver
				// whose status matches no case below keeps Error, which makes the whole pass
				// Error.
				var currentPassResultList = _stellarRenderDrivers.Select(renderDriver => RenderResult.Error).ToList();
				var currentPassIterationsList = _stellarRenderDrivers.Select(renderDriver => Iterations).ToList();
				var currentPassRenderUpdateCountList = _stellarRenderDrivers.Select(renderDriver => RenderUpdateCount).ToList();

				try
				{
					// If the mutex is not obtained within 10 ms the pass skips update and
					// accumulation but still waits on the drivers and reads their statuses.
					if (_mutex.WaitOne(TimeSpan.FromMilliseconds(10)))
					{
						try
						{
							// Serialises driver updates with any other code that locks the same
							// target object.
							lock (iTarget)
							{
								Status = RendererStatus.Rendering;
								Log.Debug("RenderDriver: before update");
								for (int i = 0; i < _stellarRenderDrivers.Count; i++)
								{
									var result = _stellarRenderDrivers[i].Update(_context.StellarRenderConfig(i),
										target.StellarRenderGraph(i), target.StellarBufferBindings(i));
									// A non-empty message aborts the pass: later drivers are not
									// updated, the finally releases the mutex and the catch below
									// records the error.
									if (!string.IsNullOrEmpty(result.ErrorMsg))
										throw new RendererException(result.ErrorCode, result.ErrorMsg);
								}

								// Accumulation is done only for non-realtime rendering, after
								// every driver has been updated.
								if (!_isRealtime)
								{
									for (int i = 0; i < _stellarRenderDrivers.Count; i++)
									{
										Log.Debug("RenderDriver: before Accumulate");
										var result = _stellarRenderDrivers[i].Accumulate();
										if (!string.IsNullOrEmpty(result.ErrorMsg))
											throw new RendererException(result.ErrorCode, result.ErrorMsg);
										Log.Debug("RenderDriver: post Accumulate");
									}
								}
							}

						}
						finally
						{
							_mutex.ReleaseMutex();
						}
					}
					lock (_asyncData)
					{
						for (int i = 0; i < _stellarRenderDrivers.Count; i++)
						{
							// Each driver is waited on before its status and counts are read.
							_stellarRenderDrivers[i].Wait();
							switch (_stellarRenderDrivers[i].Status())
							{
								case RenderStatus.Cancelled:
									currentPassIterationsList[i] = 0;
									currentPassRenderUpdateCountList[i] = 0;
									currentPassResultList[i] = RenderResult.Cancel;
									break;
								case RenderStatus.WaitingForArrangedIterations:
									// With a target of 100, a driver at 100 iterations is Complete
									// and one at 60 is still Rendering.
									currentPassResultList[i] = _stellarRenderDrivers[i].Iterations() >= _targetIterations
										? RenderResult.Complete
										: RenderResult.Rendering;
									currentPassIterationsList[i] = _stellarRenderDrivers[i].Iterations();
									currentPassRenderUpdateCountList[i] = _stellarRenderDrivers[i].RenderUpdateCount();
									break;
								case RenderStatus.Running:
								case RenderStatus.Started:
								case RenderStatus.Reset:
									currentPassIterationsList[i] = _stellarRenderDrivers[i].Iterations();
									currentPassRenderUpdateCountList[i] = _stellarRenderDrivers[i].RenderUpdateCount();
									currentPassResultList[i] = RenderResult.Rendering;
									break;
								case RenderStatus.PausedWhenDone:
									currentPassIterationsList[i] = _stellarRenderDrivers[i].Iterations();
									currentPassRenderUpdateCountList[i] = _stellarRenderDrivers[i].RenderUpdateCount();
									currentPassResultList[i] = RenderResult.Complete;
									break;
							}
						}

						// Precedence is Error, then Cancel, then Rendering, then Complete. For
						// results Complete and Rendering with iterations 100 and 40, the pass
						// returns Rendering and Iterations becomes the minimum, 40; only when all
						// are Complete is the maximum used.
						var result = RenderResult.Error;
						//If at least one render failed
						if (currentPassResultList.Contains(RenderResult.Error))
						{
							Status = RendererStatus.Error;
							// LastError can still be null here when a driver's status matched no
							// case, hence the null-conditional.
							RenderEvent?.Invoke(this, new LogEventArgs(LastError?.Message));
						}
						//If at least one render was cancelled
						else if (currentPassResultList.Contains(RenderResult.Cancel))
						{
							Status = RendererStatus.Finished;
							Iterations = currentPassIterationsList.Min();
							RenderUpdateCount = currentPassRenderUpdateCountList.Min();
							Log.Debug("RenderDriver: RendererStatus.Finished");
							result = RenderResult.Cancel;
						}
						//If a render is not complete
						else if (currentPassResultList.Contains(RenderResult.Rendering))
						{
							// The renderer reports Finished while the returned result is
							// Rendering, so BeginRender can start another pass.
							Status = RendererStatus.Finished;
							Iterations = currentPassIterationsList.Min();
							RenderUpdateCount = currentPassRenderUpdateCountList.Min();
							Log.Debug("RenderDriver: RendererStatus.Rendering");
							result = RenderResult.Rendering;
						}
						else if (currentPassResultList.TrueForAll(r => r == RenderResult.Complete))
						{
							Status = RendererStatus.Stopped;
							Iterations = currentPassIterationsList.Max();
							RenderUpdateCount = currentPassRenderUpdateCountList.Max();
							Log.Debug("RenderDriver: RenderStatus.Complete");
							result = RenderResult.Complete;
						}

						return result;
					}
				}
				catch (RendererException ex)
				{
					LastError = ex;
					Status = RendererStatus.Error;
					RenderEvent?.Invoke(this, new LogEventArgs(LastError.Message));
					return RenderResult.Error;
				}
			}
		}

		/// <summary>
		/// Renders the buffer pass directly to the provided memory buffer.
		/// </summary>
		public RenderResult Render(IRenderTarget target, bool invalidate, int iterations)
		{
			using (Log.Scope())
			{
				var result = RenderResult.Complete;
				bool invalidateNextPass = true;
				bool completedPass = false;
				var timer = Stopwatch.StartNew();
				while (!completedPass && timer.Elapsed < TimeSpan.FromMilliseconds(THUMBNAIL_TIMEOUT))
				{
					result = Render(target, invalidateNextPass && invalidate);
					invalidateNextPass = false;
					switch (result)
					{
						case RenderResult.Rendering:
							break;
						case RenderResult.Complete:
						case RenderResult.Error:
						case RenderResult.Cancel:
							completedPass = true;
							break;
					}
				}

				_paused = true;
				return result;
			}
		}

		/// <summary>
		/// Cancels an asynchronous render.
		/// </summary>
		public void Cancel(bool quickStop)
		{
			// If the loop is mid-pass, Cancel asks it to block and polls in 1 ms sleeps up to
			// about 3000 times before clearing the request, so it may return before the loop has
			// stopped.
			if (!_paused)
			{
				_pause = true;
				int waitDone = 0;
				while (true)
				{
					if (_paused)
						break;
					if (waitDone++ > 3000)
						break;
					Thread.Sleep(1);
				}
				_pause = false;
			}
			// The Cancel frame event is raised on the caller's thread, not the render thread.
			Status = RendererStatus.Finished;

			FrameReady?.Invoke(this, new FrameReadyEventArgs(RenderResult.Cancel));
		}

		/// <summary>
		/// Options modified event handler.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="changedOptions">List of option names which have been changed.</param>
		private void OptionsChanged(object sender, List<string> changedOptions)
		{
			// Only changed names that also exist in the context's options are applied.
			foreach (var name in _context.Options.Attributes.Keys.Where(changedOptions.Contains))
			{
				this.SetOption(name, _context.Options.Attributes[name].Value);
			}
		}

		private void ContextPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the fast-mode upscaling property is handled; it is reapplied to realtime layers
			// with the same batched rule as the constructor.
			if (e.PropertyName == "FastModeUpscaling")
			{
				var stellarUpscaling = _batchedScheduling ? StellarUpscaling.StellarUpscaling_none : _context.FastModeUpscaling;
				for (var i = 0; i < _context.LayerCount; i++)
				{
					if (_isRealtime)
					{
						_context.StellarRenderConfig(i).SetUpscalingFactor(stellarUpscaling);

					}
				}
			}
		}

		/// <summary>
		/// Sets a renderer option.
		/// </summary>
		/// <param name="name">The option name.</param>
		/// <param name="value">The option value.</param>
		public void SetOption(string name, object value)
		{
			// This name is matched case-sensitively while the others ignore case; the value must
			// be a boxed int or the cast throws InvalidCastException.
			if (name == "progressive_rendering_max_samples")
			{
				// Realtime drivers take the value as interactive iterations, the others as target
				// iterations; _targetIterations is kept in both cases.
				if (_isRealtime)
					_stellarRenderDrivers.ForEach((stellarRenderDriver) => stellarRenderDriver?.SetInteractiveIterations((int)value));
				else
					_stellarRenderDrivers.ForEach((stellarRenderDriver) => stellarRenderDriver?.SetTargetIterations((int)value));
				_targetIterations = (int)value;
			}
			else if (name.Equals("batch_update_interval", StringComparison.InvariantCultureIgnoreCase))
			{
				// Applied to the first driver only, with the second value twice the first: 0.5
				// gives 0.5 and 1.0.
				var interval = Convert.ToSingle(value);
				if (_stellarRenderDrivers.Count > 0)
					_stellarRenderDrivers[0].SetUpdateInterval(interval, interval * 2);
			}
			else if (name.Equals("frame_dependent_motion_blur", StringComparison.InvariantCultureIgnoreCase))
			{
				// Stored on each layer's config only for realtime rendering without batched
				// scheduling.
				var intensity = Convert.ToSingle(value);
				for (var i = 0; i < _context.LayerCount; i++)
				{
					if (_isRealtime && !_batchedScheduling)
						_context.StellarRenderConfig(i).SetMotionBlurStrength(intensity);
				}
			}
		}

		/// <summary>
		/// Disposes of resources used by the renderer.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes of resources used by the renderer.
		/// </summary>
		/// <param name="disposing">Indicates whether called explicity rather than from the finalizer.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Order matters: events are unsubscribed, the wait handle is signalled and nulled
			// under the lock so the thread exits, the thread is joined, Disposing is raised, and
			// drivers are stopped and disposed before the renderers they wrap.
			using (Log.Scope())
			{
				if (!_disposed)
				{
					if (disposing)
					{
						//Unsubscribe events
						_context.OptionsChanged -= OptionsChanged;
						_context.PropertyChanged -= ContextPropertyChanged;

						lock (_asyncData)
						{
							if (_asyncData.wait != null)
							{
								_asyncData.wait.Set();
								_asyncData.wait = null;
							}
						}

						// Join blocks until any pass in progress returns, since the thread checks
						// the handle only between steps.
						_asyncData.thread?.Join();
						Disposing?.Invoke(this, EventArgs.Empty);
						_stellarRenderDrivers.ForEach((stellarRenderDriver) =>
						{
							stellarRenderDriver?.Stop();
							stellarRenderDriver?.Dispose();
						});
						_stellarRenderers.ForEach(renderer => renderer.Dispose());
						_stellarDistributedRenderers.ForEach(renderer => renderer.Dispose());
					}
					_disposed = true;
				}
			}
		}
	}
}
