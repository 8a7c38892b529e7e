/*
 * Creates a tone-mapping filter in a post-processing context and exposes a setter and a getter for
 * each of its parameters. Setters pass values unchanged to the native filter with no range checks
 * here; getters read the value back from the native filter through an out parameter, so they
 * report what the filter currently holds rather than any cached managed copy. Nothing here keeps
 * state beyond the native handle.
 */
using Daldarix.Common.Base.Types;

namespace LANLETRA.ProRender.RprPp.Filters
{
    internal class RprPpToneMapFilter : RprPpFilter
    {
        public RprPpToneMapFilter(RprPpContext context) : base(context)
        {
            RprPp.Context.CreateToneMapFilter(context.Ptr, out _ptr);
        }

        /// <summary>
        /// The colour is split into R, G and B floats for the native call, and GetWhitepoint
        /// rebuilds a Color3F from the same three components in that order.
        /// </summary>
        public void SetWhitepoint(Color3F whitepoint)
        {
            RprPp.Filter.ToneMap.SetWhitepoint(Ptr, whitepoint.R, whitepoint.G, whitepoint.B);
        }

        public void SetVignetting(float vignetting)
        {
            RprPp.Filter.ToneMap.SetVignetting(Ptr, vignetting);
        }

        public void SetCrushBlacks(float crushBlacks)
        {
            RprPp.Filter.ToneMap.SetCrushBlacks(Ptr, crushBlacks);
        }

        public void SetBurnHighlights(float burnHighlights)
        {
            RprPp.Filter.ToneMap.SetBurnHighlights(Ptr, burnHighlights);
        }

        public void SetSaturation(float saturation)
        {
            RprPp.Filter.ToneMap.SetSaturation(Ptr, saturation);
        }

        public void SetCm2Factor(float cm2Factor)
        {
            RprPp.Filter.ToneMap.SetCm2Factor(Ptr, cm2Factor);
        }

        public void SetFilmIso(float filmIso)
        {
            RprPp.Filter.ToneMap.SetFilmIso(Ptr, filmIso);
        }

        public void SetCameraShutter(float cameraShutter)
        {
            RprPp.Filter.ToneMap.SetCameraShutter(Ptr, cameraShutter);
        }

        /// <summary>
        /// The f-number, focal length and aperture set here belong to the filter alone; this class
        /// reads nothing from RprCamera and writes nothing to it, so the caller must copy camera
        /// values across if the two should match.
        /// </summary>
        public void SetFNumber(float fNumber)
        {
            RprPp.Filter.ToneMap.SetFNumber(Ptr, fNumber);
        }

        public void SetFocalLength(float focalLength)
        {
            RprPp.Filter.ToneMap.SetFocalLength(Ptr, focalLength);
        }

        public void SetAperture(float aperture)
        {
            RprPp.Filter.ToneMap.SetAperture(Ptr, aperture);
        }

        /// <summary>
        /// Gamma is forwarded as given; no default or clamp is applied on the managed side.
        /// </summary>
        public void SetGamma(float gamma)
        {
            RprPp.Filter.ToneMap.SetGamma(Ptr, gamma);
        }

        public Color3F GetWhitepoint()
        {
            // Three out floats are filled by the native side and packed into a new Color3F.
            RprPp.Filter.ToneMap.GetWhitepoint(Ptr, out var r, out var g, out var b);
            return new Color3F(r, g, b);
        }

        public float GetVignetting()
        {
            RprPp.Filter.ToneMap.GetVignetting(Ptr, out var vignetting);
            return vignetting;
        }

        public float GetCrushBlacks()
        {
            RprPp.Filter.ToneMap.GetCrushBlacks(Ptr, out var crushBlacks);
            return crushBlacks;
        }

        public float GetBurnHighlights()
        {
            RprPp.Filter.ToneMap.GetBurnHighlights(Ptr, out var burnHighlights);
            return burnHighlights;
        }

        public float GetSaturation()
        {
            RprPp.Filter.ToneMap.GetSaturation(Ptr, out var saturation);
            return saturation;
        }

        public float GetCm2Factor()
        {
            RprPp.Filter.ToneMap.GetCm2Factor(Ptr, out var cm2Factor);
            return cm2Factor;
        }

        public float GetFilmIso()
        {
            RprPp.Filter.ToneMap.GetFilmIso(Ptr, out var filmIso);
            return filmIso;
        }

        public float GetCameraShutter()
        {
            RprPp.Filter.ToneMap.GetCameraShutter(Ptr, out var cameraShutter);
            return cameraShutter;
        }

        public float GetFNumber()
        {
            RprPp.Filter.ToneMap.GetFNumber(Ptr, out var fNumber);
            return fNumber;
        }

        public float GetFocalLength()
        {
            RprPp.Filter.ToneMap.GetFocalLength(Ptr, out var focalLength);
            return focalLength;
        }

        public float GetAperture()
        {
            RprPp.Filter.ToneMap.GetAperture(Ptr, out var aperture);
            return aperture;
        }

        public float GetGamma()
        {
            RprPp.Filter.ToneMap.GetGamma(Ptr, out var gamma);
            return gamma;
        }
    }
}
