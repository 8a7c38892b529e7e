/*
 * Builds WPF BitmapSource thumbnails for project data models by checking the model's interface
 * type in a fixed order. Cameras and part, model or inventory-part nodes are drawn by the drawing
 * manager on the WPF dispatcher thread. Texture-backed models are resampled from their loaded
 * asset image. IES lights and materials go to dedicated renderers, and materials fall back to
 * dispatcher drawing when the renderer gives nothing. Badge overlays are composited in
 * System.Drawing by converting the BitmapSource to a Bitmap and back. Video textures get a looping
 * thumbnail: the frame index comes from wall-clock time kept in _previousUpdateTime, frames are
 * decoded through an FFmpeg plugin when needed, and the result goes back through BuildThumbnail.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Common.Project.Base;
using Daldarix.Common.Project.Nodes;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Drawing.Viewer.Thumbnail;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;
using Daldarix.UDrive.ProjectDrawing.Interfaces;
using Daldarix.Exchange.FFmpeg;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Common.Graphics.Material;
using Image = Daldarix.Exchange.Imaging.Types.Image;
using Size = System.Windows.Size;

// ReSharper disable once CheckNamespace
namespace Daldarix.Raytrace.Drawing.Viewer.Thumbnail
{
    /// <summary>
    /// One instance keeps the video playback clock and the cached overlay bitmap across calls, so
    /// both are shared by every video texture this builder serves.
    /// </summary>
    public class DataModelThumbnailBuilder : IThumbnailBuilder<IBaseDataModel>
    {
        private readonly IContext _context;
        private readonly IProjectPackageDataStoreProvider projectDataStoreProvider;
        private readonly IProjectDrawingManager projectDrawingManager;
        private readonly IProjectThumbnailBuilder projectThumbnailBuilder;
        private readonly ICurrentViewportContextProvider currentViewportContextProvider;
        private readonly IMiscPluginManager<IFFmpegDecoder> _fFmpegDecoderManager;
        private readonly ImageTranslatorBitmapSource imageTranslatorBitmapSource;
        private readonly MaterialThumbnailRenderer materialThumbnailRenderer;
        private readonly IesProfileThumbnailRenderer iesProfileThumbnailRenderer;
        private readonly IRendererApiProvider rendererApiProvider;
        private readonly IAnimationDataProvider animationDataProvider;
        private BitmapToBitmapSourceTranslator bitmapSourceConverter;
        /// <summary>
        /// Every BitmapSource/Bitmap translation uses 96 DPI, where one WPF device-independent unit
        /// is one pixel, so the requested sizes are pixel sizes.
        /// </summary>
        private const int DefaultDPI = 96;
        // Limit to 10 seconds used for generation of video frames, remainder is handled with loop
        private const int MAX_PLAYBACK_TIME = 10;
        /// <summary>
        /// Backing field for MultiLayerOverlay, filled on first access and then reused.
        /// </summary>
        private System.Drawing.Bitmap multiLayerOverlay;
        /// <summary>
        /// Start of the current video playback loop. It is set at construction, so the first video
        /// frame index counts from when the builder was created.
        /// </summary>
        private System.DateTime _previousUpdateTime = DateTime.Now;

        private System.Drawing.Bitmap MultiLayerOverlay
        {
            get
            {
                // The resource bitmap is loaded once. Later calls only draw it and never change
                // it, so one instance serves every overlay.
                if (multiLayerOverlay == null)
                {
                    multiLayerOverlay = global::Daldarix.Raytrace.Drawing.Viewer.Properties.Resources.multi_layer64;
                }
                return multiLayerOverlay;
            }
        }
        public DataModelThumbnailBuilder( IContext context,
                                          ICurrentViewportContextProvider currentViewportContextProvider,
                                          ImageTranslatorBitmapSource imageTranslatorBitmapSource,
                                          IProjectDrawingManager projectDrawingManager,
                                          IProjectPackageDataStoreProvider projectDataStoreProvider,
                                          MaterialThumbnailRenderer materialThumbnailRenderer,
                                          IRendererApiProvider rendererApiProvider,
                                          IAnimationDataProvider animationDataProvider,
                                          IProjectThumbnailBuilder projectThumbnailBuilder,
                                          IMiscPluginManager<IFFmpegDecoder> ffmpegDecoderManager,
                                          IesProfileThumbnailRenderer iesProfileThumbnailRenderer )
        {
            _context = context;
            this.currentViewportContextProvider = currentViewportContextProvider;
            this.animationDataProvider = animationDataProvider;
            this.rendererApiProvider = rendererApiProvider;
            this.materialThumbnailRenderer = materialThumbnailRenderer;
            this.projectDataStoreProvider = projectDataStoreProvider;
            this.projectDrawingManager = projectDrawingManager;
            this.imageTranslatorBitmapSource = imageTranslatorBitmapSource;
            this.projectThumbnailBuilder = projectThumbnailBuilder;
            this.iesProfileThumbnailRenderer = iesProfileThumbnailRenderer;
            this._fFmpegDecoderManager = ffmpegDecoderManager;
            // One converter handles both directions (BitmapSource to Bitmap and back) for the two
            // overlay methods.
            this.bitmapSourceConverter = new BitmapToBitmapSourceTranslator();
        }

        /// <summary>
        /// Converts the thumbnail to a GDI+ Bitmap, draws the multi-layer badge at its top-right
        /// corner and converts it back. For example, a 128 px wide thumbnail with a 64 px wide
        /// badge gives offsetX 64. A thumbnail narrower than the badge gives a negative offset, so
        /// the badge's left part falls outside the bitmap.
        /// </summary>
        private BitmapSource ApplyMaterialOverlay(BitmapSource thumbnail)
        {
            System.Drawing.Bitmap mainBitmap = bitmapSourceConverter.Translate(thumbnail, new DummyProgressState(), DefaultDPI);
            System.Drawing.Bitmap overlayBitmap = MultiLayerOverlay;

            Graphics g = Graphics.FromImage(mainBitmap);
            // SourceOver blends the badge's alpha with the thumbnail pixels instead of replacing
            // them, so transparent badge areas keep the thumbnail visible.
            g.CompositingMode = CompositingMode.SourceOver;
            int offsetX = mainBitmap.Width - overlayBitmap.Width;
            int offsetY = 0;
            g.DrawImage(overlayBitmap, new System.Drawing.Point(offsetX, offsetY));
            return bitmapSourceConverter.Translate(mainBitmap, new DummyProgressState(), DefaultDPI);
        }

        /// <summary>
        /// Re-encodes the source as PNG and decodes it with DecodePixelWidth only. WPF then scales
        /// the height to keep the aspect ratio, so a 128x128 source with width 32 becomes 32x32.
        /// </summary>
        private BitmapImage BitmapSourceToBitmapImage(BitmapSource source, int width)
        {
            BitmapImage bitmapImage = new BitmapImage();
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            using (MemoryStream memoryStream = new MemoryStream())
            {
                encoder.Frames.Add(BitmapFrame.Create(source));
                encoder.Save(memoryStream);

                bitmapImage.BeginInit();
                // The bytes are copied into a new stream because memoryStream is disposed when the
                // using block ends.
                bitmapImage.StreamSource = new MemoryStream(memoryStream.ToArray());

                bitmapImage.DecodePixelWidth = width;  //Width of the image, with this you will make the image proportional by width
                bitmapImage.EndInit();
            }
            return bitmapImage;
        }

        /// <summary>
        /// Round-trips through PNG into a GDI+ Bitmap. A Bitmap built from a stream needs that
        /// stream to stay open for its lifetime. The copy made by the Bitmap(Image) constructor
        /// does not depend on outStream, which is disposed on return.
        /// </summary>
        private System.Drawing.Bitmap BitmapImageToBitmap(BitmapImage bitmapImage)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                PngBitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream);
                return new System.Drawing.Bitmap(bitmap);
            }
        }

        /// <summary>
        /// Returns the thumbnail unchanged when the decal has no material, or when the thumbnail
        /// store holds no BitmapSource for that material. Otherwise it shrinks the material
        /// thumbnail to 32 px wide and draws it at the top-right, like ApplyMaterialOverlay.
        /// </summary>
        private BitmapSource ApplyDecalOverlay(IDecalDataModel decal, BitmapSource thumbnail)
        {
            if (decal.Material == null)
                return thumbnail;

            BitmapSource materialThumbnailSource = projectDataStoreProvider.ProjectDataStore.ThumbnailStore.GetValue(decal.Material) as BitmapSource;
            if (materialThumbnailSource == null)
                return thumbnail;

            BitmapImage materialImage = BitmapSourceToBitmapImage(materialThumbnailSource, 32);

            System.Drawing.Bitmap materialBitmap = BitmapImageToBitmap(materialImage);
            // Applies GDI+'s default transparent colour to the material swatch before it is
            // composited.
            materialBitmap.MakeTransparent();

            System.Drawing.Bitmap mainBitmap = bitmapSourceConverter.Translate(thumbnail, new DummyProgressState(), DefaultDPI);

            Graphics g = Graphics.FromImage(mainBitmap);
            g.CompositingMode = CompositingMode.SourceOver;
            int offsetX = mainBitmap.Width - materialBitmap.Width;
            int offsetY = 0;
            g.DrawImage(materialBitmap, new System.Drawing.Point(offsetX, offsetY));
            return bitmapSourceConverter.Translate(mainBitmap, new DummyProgressState(), DefaultDPI);
        }

        /// <summary>
        /// Returns null when no viewport is visible or the model type is not handled. The first
        /// matching type test below decides the branch, so a model implementing several of these
        /// interfaces is drawn as the earliest one. Cameras, part nodes and the material fallback
        /// block on the dispatcher until their drawing finishes.
        /// </summary>
        public BitmapSource BuildThumbnail(IBaseDataModel inDataModel, IProgressState progressState)
        {
            IBaseDataModel dataModel;
            BitmapSource res = null;
            // The viewport context supplies currents and asset accessors for every branch. Without
            // a visible viewport nothing can be drawn.
            var viewportContext = currentViewportContextProvider.FindVisibleViewportViewContext();
            if (viewportContext == null)
            {
                return null;
            }

            // Animation-side models are swapped for their document counterparts. Models with no
            // mapping are used as passed in.
            dataModel = animationDataProvider.GetMappedDataModelAnimationToDocument(inDataModel);

            if (dataModel == null)
                dataModel = inDataModel;

            var projectCurrents = viewportContext.Get<IProjectCurrents>();
            var assetAccessor = viewportContext.Get<IAssetAccessor>();
            var animationAssetAccessor = viewportContext.Get<IAnimationAssetAccessor>();

            res = null;
            if (dataModel is ICameraDataModel cameraDataModel)
            {
                int width = 512;
                // Width is fixed at 512 and height follows the camera's aspect ratio, truncated by
                // the int cast. For example, aspect 16:9 gives 512*9/16 = 288, so 512x288.
                int height = (int)(width * cameraDataModel.AspectRatio.Y / cameraDataModel.AspectRatio.X);
                IAnimationCurrents animationCurrents = viewportContext.Get<IAnimationCurrents>();

                // Dispatcher.Invoke runs the lambda synchronously on the UI thread, so res is
                // already assigned when the method returns below.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Cameras are matched by Guid. The active camera gets a project-file thumbnail
                    // of the current viewport; any other camera is drawn from the animation asset
                    // accessor and animation currents.
                    if (animationCurrents.CurrentCamera.Guid == dataModel.Guid)
                    {
                        //If the camera being down is the currently activated camera, re-draw its thumbnail using the current viewport.
                        res = projectThumbnailBuilder.BuildProjectFileThumbnail(new Size(width, height), progressState);
                    }
                    else
                    {
                        // Else, draw an appropriate thumbnail given the current currents.
                        res = projectDrawingManager.DrawCameraThumbnail(dataModel, animationAssetAccessor, new Size(width, height), animationCurrents, progressState);
                    }
                }));

                return res;
            }
            else if (dataModel is IPartInstanceDataModel
                  || dataModel is IModelInstanceDataModel
                  || dataModel is IInventoryPartDataModel)
            {
                // Nodes are drawn at 64x64 without materials, using the document-side asset
                // accessor and project currents rather than the animation ones.
                Application.Current.Dispatcher.Invoke(new Action(() => res = projectDrawingManager.DrawNodeThumbnailWithoutMaterials(dataModel, assetAccessor, new Size(64, 64), projectCurrents, progressState)));
                return res;
            }
            else if (dataModel is IInventoryTextureDataModel)
            {
                // The 128x128 box is only an upper frame; BuildThumbnailForTextureNode shrinks one
                // side to match the image aspect ratio.
                var size = new System.Windows.Size(128, 128);
                return BuildThumbnailForTextureNode((IInventoryTextureDataModel)dataModel, size, progressState);
            }

            else if (dataModel is IDecalDataModel)
            {
                var size = new System.Windows.Size(128, 128);
                // The texture is taken with "as", so a texture of another type becomes null, gives
                // a null thumbnail and ends the method before any overlay is added.
                BitmapImage thumbnail = BuildThumbnailForTextureNode(((IDecalDataModel)dataModel).Texture as IInventoryTextureDataModel, size, progressState);
                if (thumbnail == null)
                    return null;
                return ApplyDecalOverlay(dataModel as IDecalDataModel, thumbnail);
            }
            else if (dataModel is IBackgroundDataModel)
            {
                var size = new System.Windows.Size(256, 128);
                // A direct cast is used here, so a Texture of another non-null type throws
                // InvalidCastException. A null Texture passes through and gives null.
                return BuildThumbnailForTextureNode((IInventoryTextureDataModel)((IBackgroundDataModel)dataModel).Texture, size, progressState);
            }

            else if (dataModel is IBackgroundPlateDataModel)
            {
                // 256x144 is a 16:9 frame for plates.
                var size = new System.Windows.Size(256, 144);
                return BuildThumbnailForTextureNode((IInventoryTextureDataModel)((IBackgroundPlateDataModel)dataModel).Texture, size, progressState);
            }

            else if (dataModel is IForegroundPlateDataModel)
            {
                var size = new System.Windows.Size(256, 144);
                return BuildThumbnailForTextureNode(((IForegroundPlateDataModel)dataModel).Texture as IInventoryTextureDataModel, size, progressState);
            }

            res = null;
            // The flag is true only when the renderer API is initialized and the viewport is not
            // in Realtime display. If the viewport has no view model, the ?. yields null, which is
            // not Realtime, so the flag then depends on IsInitialized alone.
            var cacheRendererBag = (rendererApiProvider.IsInitialized && viewportContext.Get<IViewportViewModel>()?.DisplayMethod != DisplayMethodEnum.Realtime);

            // IES lights have no fallback: without the renderer flag they return null.
            if (dataModel is LightDataModel lightDataModel && lightDataModel.LightType == LightTypes.ies)
            {
                if (cacheRendererBag)
                    res = iesProfileThumbnailRenderer.RenderThumbnail(lightDataModel, true);
                return res;
            }

            if (dataModel is IInventoryMaterialDataModel)
            {
                // We don't want to draw MT3 thumbnails from the local thumbnail renderer, since it always connects to the Multilayer_MD material.
                cacheRendererBag = (cacheRendererBag && !(((IInventoryMaterialDataModel)dataModel).Material is MultiLayerRuntimeMaterial) && !(((IInventoryMaterialDataModel)dataModel).Material is ColorMaterial));

                // Colour and multi-layer materials always skip the renderer, because the flag was
                // cleared above.
                if (cacheRendererBag)
                    res = materialThumbnailRenderer.RenderThumbnail((IInventoryMaterialDataModel)dataModel, true);

                // Likely caused by a lack of a renderer/renderer api registered with the catalog.
                if (res == null)
                {
                    // Fallback: the animation-side copy of the material is drawn at 128x128 with
                    // the animation accessor and currents.
                    var animationCurrents = viewportContext.Get<IAnimationCurrents>();
                    var animDataModel = animationDataProvider.GetMappedDataModelDocumentToAnimation(dataModel);

                    // The direct cast needs the mapped model to be the concrete
                    // InventoryMaterialDataModel or null. The ?. then skips distillation for null.
                    // GenericMdlMaterial is distilled synchronously before drawing.
                    InventoryMaterialDataModel material = (InventoryMaterialDataModel)animDataModel;
                    if (material?.Material is GenericMdlMaterial)
                        DistillationManager.DistillSync(material);

                    // The Func's return value is discarded; the result reaches res through the
                    // assignment inside the lambda.
                    Application.Current.Dispatcher.Invoke(new Func<BitmapSource>(() =>
                        res = projectDrawingManager.DrawNodeThumbnail(
                                       animDataModel,
                                       animationAssetAccessor,
                                       new Size(128, 128),
                                       animationCurrents,
                                       progressState)
                        ));
                }

                // The multi-layer badge is added to whichever image was produced, from the
                // renderer or the fallback.
                if (((dataModel as IInventoryMaterialDataModel).Material) is MultiLayerRuntimeMaterial)
                {
                    res = ApplyMaterialOverlay(res);
                }

                return res;
            }

            //Some other kind of node that we don't handle.
            return null;
        }

        /// <summary>
        /// Meant to be called repeatedly. Each call picks a frame from the elapsed wall-clock time,
        /// makes sure both frame lists exist, and decodes the frame through FFmpeg if it cannot be
        /// built. It then sets videoViewModel.Thumbnail and removes the temporary texture from the
        /// inventory and asset store.
        /// </summary>
        public void CreateDynamicThumbnailForVideoTexture(IContext documentContext,
            IBaseDataModelViewModel videoViewModel 
            )
        {
            var projectDocumentHelpers = documentContext.Get<IProjectDocumentHelpers>();
            var undoRedoDataProvider = documentContext.Get<IUndoRedoDataProvider>();
            var videoTextureRefManager = documentContext.Get<VideoTextureRefManager>();

            // The view model holds the animation-side video model. Both it and its document
            // counterpart are edited in step, so their frame lists keep the same indexes.
            var animVideoDataModel = (IVideoTextureDataModel)videoViewModel.BaseDataModel;
            if (!animVideoDataModel.IsImageSequence)
            {
                // Without dimensions no decode buffer can be sized, so a non-sequence video with
                // zero width or height is skipped until they are known.
                if (animVideoDataModel.Height == 0 || animVideoDataModel.Width == 0)
                {
                    // return if image sequence not yet available
                    return;
                }
            }
            var docVideoDataModel = animationDataProvider.GetMappedDataModelAnimationToDocument(animVideoDataModel);

            if (!docVideoDataModel.IsImageSequence && !docVideoDataModel.FramesTextureInfoDictionary.Any())
            {
                // One placeholder node, with a new UriImageHandle, fills every slot. When
                // BuildVideoFrameTexture returns null for a slot, the decode path below replaces
                // that slot.
                var animationVideoNode = new InventoryTextureNode
                {
                    TextureConstructionInfo = {ImageHandle = new UriImageHandle()}
                };

                // if we don't have a frame list, we fake it with the same texture,
                // refreshing at 25/second
                int time = (int)Math.Min(MAX_PLAYBACK_TIME, docVideoDataModel.Duration);
                // One placeholder per 1/25 s, capped at MAX_PLAYBACK_TIME seconds, and at least one
                // so that frame 0 exists. For example, Duration 4.6 gives int 4, so 100 entries;
                // Duration 30 gives 250 entries; Duration 0.5 gives 1. Both lists get the same
                // count so that indexes line up.
                docVideoDataModel.FramesTextureInfoDictionary.AddRange(Enumerable.Repeat(animationVideoNode, Math.Max(1, 25 * time)));
                animVideoDataModel.FramesTextureInfoDictionary.AddRange(Enumerable.Repeat(animationVideoNode, Math.Max(1, 25 * time)));
            }

            // The loop length is Count/25 seconds. Once elapsed time reaches it, the clock
            // restarts at zero. For example, with 250 entries the loop is 10 s, and at 10.2 s the
            // frame goes back to 0.
            DateTime currentTime = DateTime.Now;
            TimeSpan diff = currentTime.Subtract(_previousUpdateTime);
            var elapsedTime = diff.TotalSeconds;
            if (elapsedTime >= (float)animVideoDataModel.FramesTextureInfoDictionary.Count / 25f)
            {
                elapsedTime = 0;
                _previousUpdateTime = DateTime.Now;
            }

            // Since elapsedTime < Count/25 here, elapsedTime*25 < Count, so the index stays in
            // range. For example, 3.7 s gives frame 92.
            int currentframe = (int)(elapsedTime * 25);
            var newDocumentVideoDataModel = projectDocumentHelpers.BuildVideoFrameTexture(animVideoDataModel.FramesTextureInfoDictionary[currentframe]);

            // Decoding only happens for real video files whose slot could not be built into a
            // texture.
            if (newDocumentVideoDataModel == null && !animVideoDataModel.IsImageSequence)
            {
                if (_fFmpegDecoderManager.IsPluginAvailable == false)
                {
                    // return if ffmpeg is not available
                    return;
                }

                try
                {
                    // Four bytes per pixel matches the RgbBgra format set below. For example,
                    // 1920x1080 needs 8,294,400 bytes. The array is passed by ref, so the plugin
                    // may replace it.
                    var data = new byte[animVideoDataModel.Width*animVideoDataModel.Height*4];
                    string errormsg;

                    // The time requested is the position within the current loop, so frames beyond
                    // MAX_PLAYBACK_TIME seconds are never decoded.
                    _fFmpegDecoderManager.Plugin.GetFrameAtTime(
                        animVideoDataModel.VideoLocation,
                        elapsedTime,
                        ref data,
                        out errormsg);

                    // A decoder error message becomes an exception so that the catch below leaves
                    // the thumbnail unchanged.
                    if (!string.IsNullOrEmpty(errormsg))
                    {
                        throw new Exception(errormsg);
                    }

                    var imageBuffer = new ImageBuffer
                    {
                        Format = ImageBufferFormat.RgbBgra,
                        Width = animVideoDataModel.Width,
                        Height = animVideoDataModel.Height,
                        PixelData = data
                    };

                    var image = new Image
                    {
                        PrimaryImageBuffer = imageBuffer,
                    };

                    // The texture name joins the video name and the elapsed seconds.
                    newDocumentVideoDataModel = projectDocumentHelpers.BuildTexturefromPixelDataModel(image, $"{animVideoDataModel.Name}_{elapsedTime}", true);

                    // The slot gets a node that describes the decoded texture, carrying its guid,
                    // handle, settings and operations, instead of the placeholder.
                    var newVideoNode = new InventoryTextureNode
                    {
                        Active = newDocumentVideoDataModel.Active,
                        Name = newDocumentVideoDataModel.Name,
                        Guid = newDocumentVideoDataModel.Guid,
                        TextureUsage = newDocumentVideoDataModel.TextureUsage,
                        TextureConstructionInfo = new TextureConstructionInfo
                        {
                            ImageHandle = (newDocumentVideoDataModel as IAssetHandleDataModel).AssetHandle as ImageHandle,
                            TextureSettings = newDocumentVideoDataModel.TextureSettings,
                            TextureOperations = newDocumentVideoDataModel.TextureOperations,
                        }
                    };

                    // The slot is replaced, not edited. All placeholder slots share one node
                    // instance, so editing it would change every frame at once.
                    animVideoDataModel.FramesTextureInfoDictionary.RemoveAt(currentframe);
                    docVideoDataModel.FramesTextureInfoDictionary.RemoveAt(currentframe);
                    animVideoDataModel.FramesTextureInfoDictionary.Insert(currentframe, newVideoNode);
                    docVideoDataModel.FramesTextureInfoDictionary.Insert(currentframe, newVideoNode);

                }
                catch (Exception)
                {
                    // return if any issue is found while updating Thumbnail
                    return;
                }
            }

            // kick off a new render call.
            using (var dummyState = new DummyProgressState())
            {
                // Renders the frame texture through the normal texture path. If no frame texture
                // was produced, BuildThumbnail receives null.
                videoViewModel.Thumbnail = BuildThumbnail(newDocumentVideoDataModel, dummyState);
            }

            // Cleanup
            if (undoRedoDataProvider.Project.Inventory.Textures.Contains(newDocumentVideoDataModel))
            {
                // The per-frame texture is taken out of the inventory and unreferenced asset
                // wrappers are purged, so frame textures do not pile up in the project across
                // calls.
                videoTextureRefManager.RemoveReference(undoRedoDataProvider.Project.Inventory, "Textures", newDocumentVideoDataModel);
            }
            ProjectCleaner.RemoveUnreferencedItemsFromAssetWrapperDataStore(undoRedoDataProvider.ProjectDataStore, undoRedoDataProvider.Project);
        }

        /// <summary>
        /// Builds a texture thumbnail. It does not have
        /// a way to insert a material overlay.
        /// </summary>
        private BitmapImage BuildThumbnailForTextureNode(IInventoryTextureDataModel dataModel, System.Windows.Size sz, IProgressState progressState)
        {
            // Returns null when there is no texture or the data store has no asset wrapper for it.
            // A wrapper that exists but has no image throws instead.
            if (dataModel == null || !projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(dataModel))
            {
                return null;
            }

            var assetWrapper = projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.GetValue(dataModel) as ITextureWrapper;

            // If the asset or image can't be fetched this really breaks everything.  Without that image, the thumbnail can't be built.
            if (assetWrapper == null || assetWrapper.AssetImage == null)
            {
                throw new MinorApplicationException("Tried to build texture thumbnail, but the asset failed to load.");
            }

            var image = assetWrapper.AssetImage;

            // The buffer's format is set before resampling so its pixels are read as RgbRGBE.
            if (dataModel.TextureOperations.EnableRGBEExpansion)
                image.PrimaryImageBuffer.Format = ImageBufferFormat.RgbRGBE;

            // Adjust sz to have the same aspect ratio as the image.
            float imageAspect = assetWrapper.AspectRatio;
            // Fits the box to the image aspect ratio. For example, a 256x144 box with aspect 2.0
            // becomes 256x128, and a 128x128 box with aspect 0.5 becomes 64x128. For aspect ≥ 1
            // the width is kept even if the height grows: aspect 1.2 in 256x144 gives height
            // 213.3.
            if (imageAspect >= 1)
                sz.Height = sz.Width / imageAspect;
            else if (imageAspect < 1)
                sz.Width = sz.Height * imageAspect;

            return BuildThumbnailForImage(image, sz, progressState);
        }

        /// <summary>
        /// Resamples the primary buffer to the truncated size, translates it to a BitmapSource,
        /// encodes it as PNG into memory and loads it as a frozen BitmapImage. A frozen image can
        /// be read from threads other than the one that built it.
        /// </summary>
        private BitmapImage BuildThumbnailForImage(Image image, System.Windows.Size size, IProgressState progressState)
        {
            ImageBuffer resizedBuffer;

            // Each progress task is disposed in a finally block, so it ends even when resampling
            // or translation throws. CreateTask may return null, which the ?. handles.
            var resizeTask = progressState.CreateTask(0.5f);
            try
            {
                resizedBuffer = ImageBufferResizer.ResizeBySampling(image.PrimaryImageBuffer, (int)size.Width, (int)size.Height, progressState);
            }
            finally
            {
                resizeTask?.Dispose();
            }

            var imageRenderTask = progressState.CreateTask(1);

            try
            {
                BitmapSource bitmapSource = imageTranslatorBitmapSource.Translate(new Image { PrimaryImageBuffer = resizedBuffer }, progressState, DefaultDPI);

                MemoryStream stream = new MemoryStream(65536);
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                encoder.Save(stream);

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = stream;
                bitmapImage.EndInit();
                bitmapImage.Freeze();  // No more processing on this image

                return bitmapImage;
            }
            finally
            {
                imageRenderTask?.Dispose();
            }
        }
    }
}
