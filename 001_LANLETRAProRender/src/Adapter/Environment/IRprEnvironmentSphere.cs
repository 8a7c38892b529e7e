/*
 * Common contract for the finite and infinite environment spheres, letting callers set image,
 * brightness, rotation, height and floor flattening without knowing which.
 */
using System;
using LANLETRA.ProRender.RadeonProRender;

namespace LANLETRA.ProRender.Adapter.Environment
{
	internal interface IRprEnvironmentSphere : IDisposable
	{
		void SetFlattenFloorVisibility(bool visible); 
		void SetRadiusAndFlattenFloorOffset(float radius, float flattenFloorOffset);

		void SetRotation(float rotation);
		void SetHeight(float height);
		void SetBrightness(float brightness);
		void SetImage(RprImage image);
	}
}
