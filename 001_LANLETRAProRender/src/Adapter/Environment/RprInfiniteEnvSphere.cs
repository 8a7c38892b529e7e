/*
 * Drives an environment light that is attached to the scene at construction. Each setter compares
 * against a cached or read-back value. It touches the light and marks the shared transaction state
 * dirty only when the value really changes. Radius, height and floor flattening are left empty, so
 * calling them changes nothing.
 */
using System.Numerics;
using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.RadeonProRender.Lights;

namespace LANLETRA.ProRender.Adapter.Environment
{
	/// <summary>
	/// Provides a wrapper around the RPR EnvironmentLight, which creates an infinite environment sphere.
	/// </summary>
	internal class RprInfiniteEnvSphere : Disposable, IRprEnvironmentSphere
    {
        private readonly RprEnvironmentLight _envLight;
        private readonly RprTransactionState _transactionState;
        private readonly bool _supportSettingNullToEnvironmentLight;

		private float _rotation;
		private RadeonProRender.RprImage _image;

		public RprInfiniteEnvSphere(RadeonProRender.RprContext context, LANLETRA.ProRender.RadeonProRender.RprScene scene, RprTransactionState transactionState, bool supportSettingNullToEnvironmentLight)
		{
			_envLight = new RprEnvironmentLight(context);
            scene.SetEnvironmentLight(_envLight);
            _transactionState = transactionState;
            _supportSettingNullToEnvironmentLight = supportSettingNullToEnvironmentLight;
        }
        
        public void SetImage(RadeonProRender.RprImage image)
        {
            if (!ReferenceEquals(_image, image))
            {
                // When null is not supported, a null image is recorded in _image but not passed
                // on, so the light keeps its previous image while the scene is still marked dirty.
                if (image != null || _supportSettingNullToEnvironmentLight)
                    _envLight.SetImage(image);
                _image = image;
                _transactionState.MarkDirty();
            }
        }

        public void SetBrightness(float brightness)
        {
            // Compares against the light's own intensity scale rather than a cached field.
            if (_envLight.GetIntensityScale() != brightness)
            {
                _envLight.SetIntensityScale(brightness);
                _transactionState.MarkDirty();
            }
        }

        public void SetRadiusAndFlattenFloorOffset(float radius, float flattenFloorOffset)
        {
        }

        public void SetHeight(float height)
        {
        }

        public void SetFlattenFloorVisibility(bool visible)
        {
        }
        
		public void SetRotation(float rotation)
		{
			if (_rotation != rotation)
			{
				// Rotation is about the vertical axis in radians; for example, π turns the
				// backdrop halfway round.
				_envLight.SetTransform(Matrix4x4.CreateRotationY(rotation));
				_rotation = rotation;
				_transactionState.MarkDirty();
			}
		}

       protected override void Dispose(bool disposing)
       {
            if(disposing)
                _envLight.Dispose();

            base.Dispose(disposing);

        }
    }
}
