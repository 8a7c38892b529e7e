using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Selections;
using Daldarix.UDrive.Drawing.Interfaces;

namespace Daldarix.UDrive.ProjectDrawing.DrawingStrategy
{
    /// <summary>
    /// A strategy that draws the project's scene: it draws what the currents and selections it
    /// was initialised with describe.
    /// </summary>
    public abstract class ProjectDrawingStrategy : IDrawingStrategy
    {
        public QueueFrameType FrameType { get; set; }

        public bool EnableStereoVisualization { get; set; } = true;

        public IAnimationCurrents Currents { get; private set; }

        public IAnimationSelections Selections { get; private set; }

        public IAnimationAssetAccessor AssetAccessor { get; private set; }

        public void Initialize(IAnimationCurrents currents, IAnimationSelections selections, IAnimationAssetAccessor assetAccessor)
        {
            Currents = currents;
            Selections = selections;
            AssetAccessor = assetAccessor;
        }

        /// <summary>
        /// The raster scene is drawn by the drawing engine itself; a strategy adds what it draws
        /// beyond it.
        /// </summary>
        public virtual void Draw(BaseFrameContext frameContext)
        {
        }
    }
}
