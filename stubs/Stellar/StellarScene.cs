// Stand-in for the Stellar engine binding: the scene, which creates and keeps every engine object of a
// render context (cameras, lights, environment, shapes, decals, cut planes, materials, textures).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldarix.Common.Base.Types;
using StellarInterop;

namespace Daldarix.Raytrace.Stellar
{
    public partial class StellarScene : IDisposable
    {
        private readonly List<object> _objects = new List<object>();
        private readonly List<StellarCutPlane> _cutPlanes = new List<StellarCutPlane>();

        public StellarScene(StellarRenderFlags renderFlags, StellarRenderConfigOptions options)
        {
            RenderFlags = renderFlags;
        }

        public StellarRenderFlags RenderFlags { get; }
        public float RayEpsilon { get; private set; } = 0.0001f;
        public bool Disposed { get; private set; }

        /// <summary>
        /// Everything created by this scene, in creation order.
        /// </summary>
        public IReadOnlyList<object> Objects => _objects;

        public IReadOnlyList<StellarCutPlane> CutPlanes => _cutPlanes;

        private T Keep<T>(T value)
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(nameof(StellarScene));
            }

            _objects.Add(value);
            return value;
        }

        public StellarRenderConfig CreateRenderConfig(StellarCamera camera) => Keep(new StellarRenderConfig(this, camera));

        public StellarThinLensCamera CreateThinLensCamera() => Keep(new StellarThinLensCamera(this));

        public StellarOrthoCamera CreateOrthoCamera() => Keep(new StellarOrthoCamera(this));

        public StellarLatLonCamera CreateSphericalCamera() => Keep(new StellarLatLonCamera(this));

        public StellarSpectrum CreateSpectrum(float r, float g, float b) => new StellarSpectrum(r, g, b);

        public StellarSpectrumParam CreateSpectrumParam(float r, float g, float b) => new StellarSpectrumParam(r, g, b);

        public StellarFloatParam CreateFloatParam(float value) => new StellarFloatParam(value);

        public StellarNormalSampler CreateNormalSampler() => new StellarNormalSampler();

        public StellarFloat3 CreateFloat3(float x, float y, float z) => new StellarFloat3(x, y, z);

        public StellarEmission CreateEmission(float intensity) => CreateEmission(intensity, StellarLightUnit.Power);

        public StellarEmission CreateEmission(float intensity, StellarLightUnit unit) => new StellarEmission(intensity, unit);

        public StellarLight CreateDirectionalLight(StellarSpectrum spectrum, StellarEmission emission) =>
            Keep(new StellarLight(this, StellarLightKind.Directional, spectrum, emission));

        public StellarLight CreateSpotLight(StellarSpectrum spectrum, StellarEmission emission) =>
            Keep(new StellarLight(this, StellarLightKind.Spot, spectrum, emission));

        public StellarLight CreatePointLight(StellarSpectrum spectrum, StellarEmission emission) =>
            Keep(new StellarLight(this, StellarLightKind.Point, spectrum, emission));

        /// <summary>
        /// A point light shaped by the IES profile in the given file, which must exist.
        /// </summary>
        public StellarLight CreatePointLight(StellarSpectrum spectrum, StellarEmission emission, string iesProfile)
        {
            if (!File.Exists(iesProfile))
            {
                throw new FileNotFoundException("IES profile not found", iesProfile);
            }

            return Keep(new StellarLight(this, StellarLightKind.Point, spectrum, emission) { IesProfile = iesProfile });
        }

        public StellarAreaLight CreateAreaLightRectangle(StellarSpectrum spectrum, StellarEmission emission) =>
            Keep(new StellarAreaLight(this, StellarLightKind.AreaRectangle, spectrum, emission));

        public StellarAreaLight CreateAreaLightDisk(StellarSpectrum spectrum, StellarEmission emission) =>
            Keep(new StellarAreaLight(this, StellarLightKind.AreaDisk, spectrum, emission));

        public StellarAreaLight CreateAreaLightCylinder(StellarSpectrum spectrum, StellarEmission emission) =>
            Keep(new StellarAreaLight(this, StellarLightKind.AreaCylinder, spectrum, emission));

        public StellarAreaLight CreateAreaLightSphere(StellarSpectrum spectrum, StellarEmission emission, float radius) =>
            Keep(new StellarAreaLight(this, StellarLightKind.AreaSphere, spectrum, emission) { Radius = radius });

        public StellarAreaLight CreateAreaLightSpot(StellarSpectrum spectrum, StellarEmission emission, float innerAngle, float outerAngle) =>
            Keep(new StellarAreaLight(this, StellarLightKind.AreaSpot, spectrum, emission) { InnerAngle = innerAngle, OuterAngle = outerAngle });

        public StellarHdriLight CreateHdriLight() => Keep(new StellarHdriLight(this));

        public StellarArtisticSkyLight CreateArtisticSkyLight() => Keep(new StellarArtisticSkyLight(this));

        public StellarGround CreateGround() => Keep(new StellarGround(this));

        public StellarSphereSampler CreateSphereSampler(StellarTexture texture) => new StellarSphereSampler(texture);

        public StellarShape CreateShapeWithMesh(StellarMesh mesh) => Keep(new StellarShape(this, mesh));

        public StellarDecal CreateDecal(StellarMaterial material) => Keep(new StellarDecal(this, material));

        public StellarCutPlane CreateCutPlane(int id, Float3 origin, Float3 normal)
        {
            var cutPlane = Keep(new StellarCutPlane(this, id, origin, normal));
            _cutPlanes.Add(cutPlane);
            return cutPlane;
        }

        public void DisableCutPlane(StellarCutPlane cutPlane)
        {
            cutPlane.Enabled = false;
            _cutPlanes.Remove(cutPlane);
        }

        public void SetRayEpsilon(float epsilon)
        {
            RayEpsilon = epsilon;
        }

        public StellarTextureRef CreateTextureRef(StellarTexture texture) => new StellarTextureRef(texture);

        public StellarTexture GetTexture(StellarTextureRef textureRef) => textureRef?.Texture;

        /// <summary>
        /// The colour of the first environment light that is shown, or null when none is shown or it
        /// is hidden from the camera.
        /// </summary>
        internal Color3F? EnvironmentSeenByCamera()
        {
            var environment = _objects.OfType<StellarEnvironmentLight>().FirstOrDefault(e => !e.Hidden && !e.Disposed && e.Radiance().HasValue);
            return environment != null && environment.VisibleToCamera ? environment.Radiance() : null;
        }

        public void Dispose()
        {
            Disposed = true;
        }
    }
}
