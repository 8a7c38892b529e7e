/*
 * Carries two values fixed at construction: whether the product is a trial, and its render limit.
 * The private setters keep both unchanged afterwards.
 */
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// What the licence decides about rendering.
    /// </summary>
    public class RenderingSettings : IRenderingSettings
    {
        public RenderingSettings(bool isTrial, int renderLimit)
        {
            IsTrial = isTrial;
            RenderLimit = renderLimit;
        }

        public bool IsTrial { get; private set; }
        public int RenderLimit { get; private set; }
    }
}
