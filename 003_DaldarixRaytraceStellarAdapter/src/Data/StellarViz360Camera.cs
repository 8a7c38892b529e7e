/*
 * Drives a spherical (lat-long) Stellar camera for 360 renders. Each update checks resolution and
 * aspect, refreshes the stereo offsets, and turns off the native stereo again before the shared
 * region and gamma handling runs.
 */
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using Daldarix.Raytrace.Stellar.Adapter.Extensions;

using Daldarix.Common.Base.Types;
using Camera = Daldarix.Common.Interfaces.Raytrace.Data.Camera;
using StellarInterop;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public class StellarViz360Camera : AStereoCamera<StellarLatLonCamera>
    {
        public StellarViz360Camera(string name, StellarVizContext context, StellarVizScene scene, Camera camera, int layerIndex)
            : base(name, layerIndex, context, scene)
        {
            Handle = StellarVizScene.StellarScene.CreateSphericalCamera();

            //Disable OEP's internal Stereo camera computation
            Handle.SetStereo(false);
            // Update stores the camera and runs UpdateCamera, so the handle and the stereo switch
            // must be set before this call.
            Update(camera);
        }

        public override CameraTypes CameraType => CameraTypes.LatLng360;

        protected override void UpdateCamera()
        {
            // A zero or negative resolution, or a NaN or zero aspect, skips the update entirely,
            // including the stereo refresh.
            if (VizCamera.ResolutionX <= 0 || VizCamera.ResolutionY <= 0 || double.IsNaN(VizCamera.Aspect) || VizCamera.Aspect == 0)
            {
                return;
            }

            UpdateStereoProperties();

            //Disable OEP's internal Stereo camera computation
            Handle.SetStereo(false);
            base.UpdateCamera();
        }
    }
}
