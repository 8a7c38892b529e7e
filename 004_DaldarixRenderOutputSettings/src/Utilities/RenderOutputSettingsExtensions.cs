using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.RenderOutputSettings;

namespace Daldarix.RenderOutputSettings.Utilities
{
    /// <summary>
    /// Helpers over render output settings.
    /// </summary>
    public static class RenderOutputSettingsExtensions
    {
        /// <summary>
        /// The fixed output resolution for an aspect ratio (width over height): the largest frame of
        /// that aspect ratio that fits in the reference frame of the size settings. A wider ratio
        /// than the reference keeps the reference width, a narrower one the reference height; the
        /// other side is rounded and at least 1. For example, with the 1920 x 1080 reference, 16:9
        /// gives 1920 x 1080, 2:1 gives 1920 x 960 and 1:1 gives 1080 x 1080.
        /// </summary>
        public static Int2 FixResolution(this IRenderOutputSettings settings, float aspectRatio)
        {
            int referenceWidth = (int)settings.SizeSettings.ReferenceWidthPixels;
            int referenceHeight = (int)settings.SizeSettings.ReferenceHeightPixels;

            if (aspectRatio >= referenceWidth / (double)referenceHeight)
            {
                return new Int2(referenceWidth, Math.Max(1, (int)Math.Round(referenceWidth / (double)aspectRatio)));
            }

            return new Int2(Math.Max(1, (int)Math.Round(referenceHeight * (double)aspectRatio)), referenceHeight);
        }
    }
}
