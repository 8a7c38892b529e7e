using System;
using System.Numerics;
using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.RadeonProRender;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.Adapter.Environment
{
	/// <summary>
	/// Represents a finite environment sphere. Because an environment has non-linear behaviour, it actually creates two shapes: a sphere, and therefore can be scaled, and
	/// a disc at y = 0, which allows the ground plane to be flattened. It has two shapes so that the associated material can be scaled correctly - using the same shape
	/// for both the sphere and the disc would mean that the material would appear differently in each case. altogether, this means the environment sphere provides a
	/// better ground shadow and is easier to manipulate.
	/// </summary>
	internal class RprFiniteEnvSphere : Disposable, IRprEnvironmentSphere
	{
		public const string BackgroundRenderLayer = "layerBackground";
		
		/// <summary>
		/// The disc uses the same segment count as the sphere's horizontal segments.
		/// </summary>
		private const int HSegments = 60;
		private const int VSegments = 30;

		private readonly RprShape _sphere;
		private readonly RprShape _flattenFloor;

		private readonly RprEnvironmentMaterial _material;

		private readonly RprScene _scene;
		private readonly RprTransactionState _transactionState;

		private bool _flattenFloorVisible;

		private float _radius;
		private float _flattenFloorOffset;

		public RprFiniteEnvSphere(RadeonProRender.RprContext context, RprScene scene, RprTransactionState transactionState)
		{
            _scene = scene;
			_transactionState = transactionState;
            _material = new RprEnvironmentMaterial(context);
            // Both shapes are unit size. Radius and floor offset are applied later through
            // transforms.
            _sphere = RprShape.CreateSphere(context, 1.0f, HSegments, VSegments, false);
            _sphere.SetMaterial(_material);
            _sphere.SetEnvironmentLight(true);
            _sphere.AttachRenderLayer(BackgroundRenderLayer);
            _scene.AttachShape(_sphere);
            SetVisibility(_sphere, true);
            _flattenFloor = RprShape.CreateDisc(context, HSegments, 1.0f, -Vector3.UnitY);
            _flattenFloor.SetMaterial(_material);
            _flattenFloor.SetEnvironmentLight(true);
            _flattenFloor.AttachRenderLayer(BackgroundRenderLayer);
			_scene.AttachShape(_flattenFloor);
			// _flattenFloorVisible starts as false, so this call really applies the flags and
			// marks the state dirty.
			SetFlattenFloorVisibility(true);
            // Starts at 2 rather than 0 so the material's constructor value of 0 differs and the
            // change is applied.
            SetHeight(2);
		}

		/// <summary>
		/// Switches off plain visibility and controls visibility per ray type. Shadow and other ray
		/// types not listed here stay off.
		/// </summary>
		private static void SetVisibility(RprShape shape, bool visible)
		{
			shape.SetVisibility(false);
            shape.SetVisibilityFlag(ShapeInfo.VISIBILITY_PRIMARY_ONLY_FLAG, visible);
            shape.SetVisibilityFlag(ShapeInfo.VISIBILITY_TRANSPARENT, visible);
            shape.SetVisibilityFlag(ShapeInfo.VISIBILITY_DIFFUSE, visible);
            shape.SetVisibilityFlag(ShapeInfo.VISIBILITY_REFLECTION, visible);
            shape.SetVisibilityFlag(ShapeInfo.VISIBILITY_REFRACTION, visible);
            shape.SetVisibilityFlag(ShapeInfo.VISIBILITY_GLOSSY_REFLECTION, visible);
            shape.SetVisibilityFlag(ShapeInfo.VISIBILITY_GLOSSY_REFRACTION, visible);
        }

        public void SetFlattenFloorVisibility(bool visible)
        {
	        if (_flattenFloorVisible != visible)
	        {
                SetVisibility(_flattenFloor, visible);
                _flattenFloorVisible = visible;
                // Every setter marks the transaction dirty only when the value actually changes,
                // which avoids needless re-renders.
                _transactionState.MarkDirty();
            }
        }

		public void SetImage(RprImage image)
		{
			if (!ReferenceEquals(_material.GetImage(), image))
			{
				_material.SetImage(image);
				_transactionState.MarkDirty();
			}
		}

		public void SetBrightness(float brightness)
		{
			if (_material.GetBrightness() != brightness)
			{
				_material.SetBrightness(brightness);
				_transactionState.MarkDirty();
			}
		}

		public void SetHeight(float height)
		{
            if (_material.GetHeight() != height)
			{
                _material.SetHeight(height);
				_transactionState.MarkDirty();
			}
		}

        public void SetRotation(float rotation)
        {
            if (_material.GetRotation() != rotation)
			{
                _material.SetRotation(rotation);
				_transactionState.MarkDirty();
			}
		}

        public void SetRadiusAndFlattenFloorOffset(float radius, float flattenFloorOffset)
		{
			// The floor transform scales first and then translates, so the offset is in world
			// units and is not scaled by the radius.
			var scale = Matrix4x4.CreateScale(radius);
			// _radius starts at 0. A first call with radius 0 leaves the sphere at unit scale.
			var radiusChanged = _radius != radius;
			if (radiusChanged)
			{
				_sphere.SetTransform(scale);
				_radius = radius;
				_transactionState.MarkDirty();
			}

			if (radiusChanged || _flattenFloorOffset != flattenFloorOffset)
			{
				_flattenFloor.SetTransform(scale * Matrix4x4.CreateTranslation(new Vector3(0.0f, flattenFloorOffset, 0.0f)));
				_flattenFloorOffset = flattenFloorOffset;
				// Moving a hidden floor does not need a re-render. Its transform is still stored.
				_transactionState.MarkDirtyIf(_flattenFloorVisible);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Shapes are detached from the scene before they are disposed, and the material
				// that both shapes use is disposed last.
				_scene.DetachShape(_sphere);
				_sphere.Dispose();
				_scene.DetachShape(_flattenFloor);
				_flattenFloor.Dispose();
				_material.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
