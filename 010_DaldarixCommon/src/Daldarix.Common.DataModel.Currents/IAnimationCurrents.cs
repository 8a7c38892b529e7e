using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Currents
{
    /// <summary>
    /// The currents of the animation's copy of the document, which the viewport renders.
    /// </summary>
    public interface IAnimationCurrents : IProjectCurrents
    {
        /// <summary>
        /// Null when no camera is current.
        /// </summary>
        ICameraDataModel CurrentCamera { get; }
    }
}
