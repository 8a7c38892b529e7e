using System;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;


namespace Daldarix.Raytrace.Drawing.Viewer.Drawing
{
  /// <summary>
  /// Provides mesh to use for rendering UI in the <see cref="RenderFinalPassView"/> view window.
  /// </summary>
  public class RenderDrawingToolkit : IRenderDrawingToolkit, IDisposable
  {
    private readonly IWatermarkImage watermarkImage;
    public RenderDrawingToolkit(IWatermarkImage watermarkImage)
    {
      // Only dereferenced by WatermarkWrapper, so a null image fails there rather than here.
      this.watermarkImage = watermarkImage;
    }

    /// <summary>
    /// Gets the mesh that draws a full arc
    /// </summary>
    /// <value>
    /// Mesh that utilizes a <see cref="ProceduralArcData"/>.
    /// </value>
    public MeshWrapper FullArc
    {
      get
      {
        if (fullArc != null)
          return fullArc;

        // The full 360-degree sweep, in radians, is what makes this a full arc.
        var arcData = new ProceduralArcData(1, 0, NumericConstants.RadAngle360Degrees);

        fullArc = new MeshWrapper();
        fullArc.InitializeProceduralMesh(ProceduralMeshType.Arc, arcData);

        return fullArc;
      }
    }

    /// <summary>
    /// Gets the screen circle1.
    /// </summary>
    /// <value>
    /// The screen circle1.
    /// </value>
    public MeshWrapper ScreenCircle1
    {
      get
      {
        if (screenCircle1 != null)
          return screenCircle1;

        screenCircle1 = new MeshWrapper();

        var data = new ProceduralCircleData(1)
                   {
                     Transform = new Matrix34(Float3.XAxis, Float3.ZAxis, Float3.NegYAxis, Float3.Origin) // Point Z away from the camera
                   };

        screenCircle1.InitializeProceduralMesh(ProceduralMeshType.Circle, data);

        screenCircle1.TextureCoordinateMappingSet.AddMappingToAllChannels(
          new TextureCoordinateMappingOrtho(new Matrix34(Float3.XAxis, Float3.ZAxis, Float3.YAxis, Float3.Origin)), true); // So the UVs are upright.

        return screenCircle1;
      }
    }

    /// <summary>
    /// Gets the screen circle2.
    /// </summary>
    /// <value>
    /// The screen circle2.
    /// </value>
    public MeshWrapper ScreenCircle2
    {
      get
      {
        if (screenCircle2 != null)
          return screenCircle2;

        // A separate instance from ScreenCircle1, so each circle owns its own mesh and both are
        // disposed.
        screenCircle2 = new MeshWrapper();

        var data = new ProceduralCircleData(1)
                   {
                     Transform = new Matrix34(Float3.XAxis, Float3.ZAxis, Float3.NegYAxis, Float3.Origin) // Point Z away from the camera
                   };

        screenCircle2.InitializeProceduralMesh(ProceduralMeshType.Circle, data);

        // Unlike the mesh transform, this mapping uses +Y as its third axis, not -Y.
        screenCircle2.TextureCoordinateMappingSet.AddMappingToAllChannels(
          new TextureCoordinateMappingOrtho(new Matrix34(Float3.XAxis, Float3.ZAxis, Float3.YAxis, Float3.Origin)), true); // So the UVs are upright.

        return screenCircle2;
      }
    }

    /// <summary>
    /// Gets the watermark wrapper.
    /// </summary>
    /// <value>
    /// The watermark wrapper.
    /// </value>
    public TextureWrapper WatermarkWrapper
    {
      get
      {
        // Checked before the cache, so this returns null whenever the image has no watermark, even
        // if a texture was built earlier.
        if(watermarkImage.Watermark == null)
          return null;

        // Once built, the texture is kept from the first non-null watermark seen, and later
        // changes to the image's watermark are not picked up.
        if (watermarkWrapper != null)
          return watermarkWrapper;

        watermarkWrapper = new TextureWrapper();
        watermarkWrapper.InitializeFromImage(watermarkImage.Watermark, "Watermark Image");

        return watermarkWrapper;
      }
    }

    

    #region disposal

    private MeshWrapper fullArc;
    private MeshWrapper screenCircle1;
    private MeshWrapper screenCircle2;
    private TextureWrapper watermarkWrapper;

    private bool _disposedValue;
    protected virtual void Dispose(bool disposing)
    {
      // Makes repeated Dispose calls do nothing.
      if (!_disposedValue)
      {
        if (disposing)
        {
          // Getters build lazily, so any resource never requested is still null and is skipped.
          fullArc?.Dispose();
          screenCircle1?.Dispose();
          screenCircle2?.Dispose();
          watermarkWrapper?.Dispose();

        }

        _disposedValue = true;
      }
    }

    // This code added to correctly implement the disposable pattern.
    public void Dispose()
    {
      // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
