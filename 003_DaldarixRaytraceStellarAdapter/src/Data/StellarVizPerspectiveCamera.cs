/*
 * Drives a thin-lens perspective Stellar camera with optional stereo. UpdateCamera refreshes the
 * stereo values first, then sets a 0.024-high sensor, the focal length, the aperture with bokeh,
 * and depth of field. It shifts the lens by the pixel offset, adding a per-eye correction in
 * stereo, before the shared base handling.
 */
using System;

using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using StellarInterop;
using Camera = Daldarix.Common.Interfaces.Raytrace.Data.Camera;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public class StellarVizPerspectiveCamera : AStereoCamera<StellarThinLensCamera>
    {

        public StellarVizPerspectiveCamera(string name, StellarVizContext context, StellarVizScene scene, Camera camera, int layerIndex) : base(name, layerIndex, context, scene)
        {
            Handle = StellarVizScene.StellarScene.CreateThinLensCamera();
            Update(camera);
        }

        public override CameraTypes CameraType => CameraTypes.Perspective;

        protected override void UpdateCamera()
        {
            if (VizCamera.ResolutionX <= 0 || VizCamera.ResolutionY <= 0 || double.IsNaN(VizCamera.Aspect) || VizCamera.Aspect == 0)
            {
                return;
            }

            UpdateStereoProperties();

            var sensorHeight = .024f;
            var sensorwidth = (float)(VizCamera.Aspect * sensorHeight);
            Handle.SetSensorSize(sensorwidth, sensorHeight);
            Handle.SetFocalLength((float)VizCamera.FocalLength);
            // Bokeh off means zero blades and zero angle. When it is on, the blade angle is offset
            // by -180 degrees and converted to radians.
            Handle.SetApertureRadius(VizCamera.EnableDepthOfField ? VizCamera.ApertureRadius : 0, VizCamera.EnableBokeh ? VizCamera.BladeCount : 0, MathHelpers.DegreesToRadians(VizCamera.EnableBokeh ? VizCamera.BladeAngle - 180 : 0));
            // The focus distance is clamped to at least 0.001 while depth of field is on.
            Handle.SetDOF(VizCamera.EnableDepthOfField ? Math.Max(0.001f, VizCamera.DepthOfFieldDistance) : 1);

            var x = (float)VizCamera.OffsetX / VizCamera.ResolutionX * sensorwidth;
            var y = (float)VizCamera.OffsetY / VizCamera.ResolutionY * sensorHeight;

            // Use StellarThinLensCamera's ShiftLens for asymmetric viewing frustum instead of x & y slider, which changes the direction of the camera, rather than the viewing frustum.
            if (StereoEnabled)
            {
                float focalLength = (float)VizCamera.FocalLength;

                // The shift is half the eye separation scaled by focal length over focal distance,
                // negative for layer 0. For example, 0.06 separation, focal length 0.05 and focal
                // distance 10 give 0.03·0.005 = 0.00015, so layer 0 shifts by -0.00015.
                float correctionScale = EyeSeparation / 2 * (focalLength / FocalDistance) * (LayerIndex == 0 ? -1 : 1);
                x += correctionScale;
            }

            Handle.ShiftLens(x, y);

            base.UpdateCamera();
        }
    }
}
