/*
 * Holds a product's feature flags as booleans that outside code can only read. The constructor
 * fixes IsTrial and the eight feature packs. Subclasses can later change any flag except IsTrial
 * through the protected setters, as SwitchOnDriveFeatures does. The single features have no
 * constructor argument, so they stay false until a subclass sets them.
 */
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Rendering.ApplicationLayer.FeaturePacks
{
    /// <summary>
    /// The feature flags of a product: the feature packs it is built with, set at construction, and the
    /// single features a product's licence switches on later.
    /// </summary>
    public abstract class CompositeBaseFeatureSettings : IFeatureSettings
    {
        /// <summary>
        /// The eight flags are positional bools in property order, and swapping two arguments still
        /// compiles, so a subclass must pass them in exactly this sequence.
        /// </summary>
        protected CompositeBaseFeatureSettings(bool isTrial, bool supportAnimation, bool supportPro, bool supportDrive,
            bool supportRTT, bool supportConfigurations, bool supportLights, bool supportZoom)
        {
            IsTrial = isTrial;
            SupportsAnimation = supportAnimation;
            SupportsPro = supportPro;
            SupportsDrive = supportDrive;
            SupportsRTT = supportRTT;
            SupportsConfigurations = supportConfigurations;
            SupportsLights = supportLights;
            SupportsZoom = supportZoom;
        }

        #region Feature packs

        public bool IsTrial { get; private set; }
        public bool SupportsAnimation { get; protected set; }
        public bool SupportsPro { get; protected set; }
        public bool SupportsDrive { get; protected set; }
        public bool SupportsRTT { get; protected set; }
        public bool SupportsConfigurations { get; protected set; }
        public bool SupportsLights { get; protected set; }
        public bool SupportsZoom { get; protected set; }

        #endregion

        #region Single features

        /// <summary>
        /// These default to false. MainApplication.LogFeatures reflects over IFeatureSettings and
        /// lists only the flags that read true.
        /// </summary>
        public bool SupportsWheelBuilding { get; protected set; }
        public bool SupportsTurntablePresentation { get; protected set; }
        public bool SupportsClusterRendering { get; protected set; }
        public bool SupportsCameraMatching { get; protected set; }
        public bool SupportsAutomobileModes { get; protected set; }
        public bool SupportsPhysics { get; protected set; }
        public bool SupportsPowerboostRendering { get; protected set; }
        public bool SupportsPlatform { get; protected set; }

        #endregion

        /// <summary>
        /// Switches on the drive feature pack.
        /// </summary>
        protected void SwitchOnDriveFeatures()
        {
            // This only ever sets the flag to true; nothing here turns a pack off again.
            SupportsDrive = true;
        }
    }
}
