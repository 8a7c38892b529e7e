/*
 * Keeps a Stellar camera's stereo state in step with the viz camera's lens entries and offsets its
 * transform for one eye. UpdateStereoProperties reads the entries and calls OnStereoUpdated only
 * when a value changed, which re-runs WorldTransformChanged. That override shifts the camera
 * sideways by half the eye separation, in opposite directions for layers 0 and 1. Callers must set
 * VizCamera before UpdateStereoProperties runs.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using StellarInterop;
using System;
using System.Linq;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public abstract class AStereoCamera<T> : StellarVizCamera<T>, IStereoCamera where T : StellarCamera
    {
        public bool StereoEnabled { get; private set; }

        public float EyeSeparation { get; private set; }

        public float FocalDistance { get; private set; }

        public Matrix34 StereoPosition { get; private set; }

        public int LayerIndex { get; }


        protected AStereoCamera(string name, int layerIndex, StellarVizContext context, StellarVizScene scene) : base(name, context, scene)
        {
            LayerIndex = layerIndex;
        }

        public void UpdateStereoProperties()
        {
            // Stereo needs all three conditions: stereo on in the context, the offset entry
            // present, and an offset above zero.
            var isStereoCam = Context.StereoEnabled &&
                              this.VizCamera .HasEntry("mip_lens_stereo_offset") &&
                              this.VizCamera.GetFloat("mip_lens_stereo_offset") > 0;
            // The offset is the distance of one eye from the centre, so the full separation is
            // twice it. For example, an offset of 0.03 gives 0.06.
            var eyeSeparation = isStereoCam ? 2 * this.VizCamera .GetFloat("mip_lens_stereo_offset") : 0;
            // Without a focus entry the focal distance falls back to 10.
            var focalDistance = this.VizCamera .HasEntry("mip_lens_focus") ? this.VizCamera .GetFloat("mip_lens_focus") : 10;

            // Pushing the transform again only on a real change avoids needless updates to the
            // native camera on every camera update.
            if (EyeSeparation != eyeSeparation || StereoEnabled != isStereoCam || FocalDistance != focalDistance)
            {
                EyeSeparation = eyeSeparation;
                StereoEnabled = isStereoCam;
                FocalDistance = focalDistance;
                OnStereoUpdated();
            }
        }

        protected virtual void OnStereoUpdated()
        {
            WorldTransformChanged();
        }

        public override unsafe void WorldTransformChanged()
        {

            // While motion blur keyframes exist, MotionTransformsChanged owns the transform, so
            // this method leaves it alone.
            if (MotionBlurEnabled && MotionTransforms?.Any() == true)
            {
                return;
            }

            Handle.SetKeyframeCount(0);
            Matrix34 pos;
            if (StereoEnabled && ParentInstance != null)
            {
                var eye = Position.Transform(Float3.Origin);
                var forward = Position.Transform(Float3.NegZAxis);
                var up = Position.Transform(Float3.YAxis);

                // The cross product of the forward and up directions, both taken relative to the
                // eye point, gives an axis perpendicular to both. Scaling it by half the
                // separation gives each eye's offset, for example 0.03 for a separation of 0.06.
                var camRight = Float3.Normalize(Float3.Cross(Float3.Subtract(forward ,eye) , Float3.Subtract(up , eye))) * EyeSeparation * 0.5f;
                // Layer 0 moves along the positive axis and layer 1 along the negative. Any other
                // layer keeps the previous StereoPosition.
                if (LayerIndex == 0)
                    StereoPosition = Matrix34.Multiply(Position, Matrix34.Translation(camRight));
                else if (LayerIndex == 1)
                    StereoPosition = Matrix34.Multiply(Position, Matrix34.Translation(-camRight));

            }

            pos = StereoEnabled ? StereoPosition : Position;

            using var mat = StellarMatrixStruct.ToStellarMatrixStruct(pos.ToMatrix44());
            ((StellarCamera)Handle)?.Transform((float*) mat.StructPtr);
        }
    }
}
