/*
 * Extends the camera contract with stereo data: an enable flag, eye separation, focal distance, a
 * stereo matrix and a layer index.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public interface IStereoCamera : IStellarVizCamera
    {
        bool StereoEnabled { get; }
        float EyeSeparation { get; }
        float FocalDistance { get; }
        Matrix34 StereoPosition { get; }
        int LayerIndex { get; }
        void UpdateStereoProperties();
    }
}
