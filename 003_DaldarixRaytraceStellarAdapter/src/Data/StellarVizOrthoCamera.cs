/*
 * Drives an orthographic Stellar camera. Each update sizes the sensor from the ortho height and
 * aspect, sets depth of field, shifts the lens by the pixel offset, and then runs the shared
 * region and gamma handling.
 */
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Api;

using Daldarix.Common.Base.Types;
using Camera = Daldarix.Common.Interfaces.Raytrace.Data.Camera;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public class StellarVizOrthoCamera : StellarVizCamera<StellarOrthoCamera>
    {

        public StellarVizOrthoCamera(string name, StellarVizContext context, StellarVizScene scene, Camera camera) : base(name, context, scene)
        {
            Handle = StellarVizScene.StellarScene.CreateOrthoCamera();
            Update(camera);
        }

        public override CameraTypes CameraType => CameraTypes.Orthographic;

        protected override void UpdateCamera()
        {
            if (VizCamera.ResolutionX <= 0 || VizCamera.ResolutionY <= 0 || double.IsNaN(VizCamera.Aspect) || VizCamera.Aspect == 0)
            {
                return;
            }

            // The sensor is twice the ortho height tall and aspect times that wide. For example,
            // OrthoHeight 5 and aspect 1.5 give a 15 × 10 sensor.
            var sensorHeight = (float)VizCamera.OrthoHeight * 2f;
            var sensorwidth = sensorHeight * (float)VizCamera.Aspect;

            Handle.SetSensorSize(sensorwidth, sensorHeight);

            // With depth of field off, the aperture is 0 and the focus distance is 1.
            Handle.SetApertureRadius(VizCamera.EnableDepthOfField ? VizCamera.ApertureRadius : 0);
            Handle.SetDOF(VizCamera.EnableDepthOfField ? VizCamera.DepthOfFieldDistance : 1);
            // The pixel offset is converted to sensor units. For example, OffsetX 100 at a width
            // of 1000 on a 15-unit sensor gives 1.5.
            var x = (float)VizCamera.OffsetX / VizCamera.ResolutionX * sensorwidth;
            var y = (float)VizCamera.OffsetY / VizCamera.ResolutionY * sensorHeight;
            Handle.ShiftLens(x, y);

            base.UpdateCamera();
        }
    }
}
