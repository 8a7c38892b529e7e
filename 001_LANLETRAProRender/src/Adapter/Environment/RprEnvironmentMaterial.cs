/*
 * Builds a two-sided material node graph that wraps an image around a sphere. A spherical UV
 * projection is offset by an Add node to rotate it and then feeds the image texture. The texture
 * colour is multiplied by brightness and emitted from the back face, while the front face is a
 * transparent node with weight 1.0. Each setter updates its node and caches the value, so callers
 * can compare before changing anything.
 */
using System;
using System.Numerics;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.Adapter.Environment
{
	/// <summary>
	/// Wrapper around the environment caustics material in RPR. It uses multiple material nodes to allow image weighting and for the material to be wrapped around
	/// a sphere.
	/// </summary>
	internal class RprEnvironmentMaterial : RprTwoSidedNode
	{
        private readonly RprArithmeticNode _brightnessNode;
        private readonly RprUvProceduralNode _uvNode;
        private readonly RprArithmeticNode _rotationNode;
		private readonly RprImageTextureNode _textureNode;

		private readonly RprEmissiveNode _back;
		private readonly RprTransparentNode _front;

		private float _rotation;
		private float _height;
		private float _brightness;
		private RprImage _image;
		public RprEnvironmentMaterial(RadeonProRender.RprContext context) : base(context)
		{
			_textureNode = ChildrenNodes.ImageTexture();
			// _brightness is still zero here, so the emitted colour stays black until
			// SetBrightness is called.
			_brightnessNode = ChildrenNodes.Mul(_textureNode, _brightness);
			_uvNode = ChildrenNodes.UvProcedural(MaterialNodeUvtype.SPHERICAL);
			_rotationNode = ChildrenNodes.Add(_uvNode, 0f);
			_textureNode.SetUv(_rotationNode);
			SetFrontFace(_front = new RprTransparentNode(context, 1.0f));
			SetBackFace(_back = new RprEmissiveNode(context));
			_back.SetColor(_brightnessNode);
			SetRotation(0.0f);
			SetHeight(0.0f);
        }

		public void SetRotation(float rotation)
		{
			// Maps radians to a horizontal UV offset: 0 gives 0.5, π/2 gives 0.25 and π gives 0,
			// so one full turn shifts the texture by exactly one UV unit.
			var normalised = -rotation / (2.0f * (float)Math.PI) + 0.5f;
            _rotationNode.SetColor1(new RprFloatValue(normalised, 0.0f, 0.0f, 0.0f));
			_rotation = rotation;
		}

		public float GetRotation()
		{
			return _rotation;
		}

		public void SetHeight(float height)
		{
			// Only the Y component of the spherical projection's origin moves; X and Z stay at
			// zero.
			_uvNode.SetOrigin(new Vector3(0.0f, height, 0.0f));
			_height = height;
		}

		public float GetHeight()
		{
			return _height;
		}

		public void SetImage(RprImage image)
		{
			_textureNode.SetData(image);
			_image = image;
		}

		public RprImage GetImage()
		{
			return _image;
		}

		public void SetBrightness(float brightness)
		{
			_brightnessNode.SetColor1(brightness);
			_brightness = brightness;
		}

		public float GetBrightness()
		{
			return _brightness;
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _front.Dispose();
                _back.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
