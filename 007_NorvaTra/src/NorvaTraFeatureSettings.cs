/*
 * Holds which product features are on. All seven optional base flags start off, and three switch
 * methods turn on groups of features; NorvaTraProductSettings calls them once a license has been
 * set.
 */
using Daldarix.Rendering.ApplicationLayer.FeaturePacks;
using Daldarix.Common.Interfaces.System;

namespace NorvaTra
{
    public class NorvaTraFeatureSettings :  CompositeBaseFeatureSettings
    {
        private readonly NorvaTraProductSettings _productSettings;

        /// <summary>
        /// These statics go to the base constructor, where configurations come before lights and
        /// zoom, unlike the field order here.
        /// </summary>
        private static readonly bool _supportAnimation = false;
        private static readonly bool _supportPro = false;
        private static readonly bool _supportDrive = false;
        private static readonly bool _supportRTT = false;
        private static readonly bool _supportLights = false;
        private static readonly bool _supportZoom = false;
        private static readonly bool _supportConfigurations = false;

        public NorvaTraFeatureSettings(bool isTrial, NorvaTraProductSettings productSettings) : 
            base(isTrial, _supportAnimation, _supportPro, _supportDrive, _supportRTT, _supportConfigurations, _supportLights, _supportZoom)
        {
            _productSettings = productSettings;
        }

        /// <summary>
        /// Calls the base drive switch, then adds four more flags; it never turns anything off.
        /// </summary>
        public void SwitchOnDriveLicenseFeatures()
        {
            SwitchOnDriveFeatures();
            SupportsWheelBuilding = true;
            SupportsTurntablePresentation = true;
            SupportsClusterRendering = true;
            SupportsCameraMatching = true;
        }

        public void SwitchOnPowerBoostFeatures()
        {
            SupportsAutomobileModes = true;
            SupportsPhysics = true;
            SupportsPowerboostRendering = true;
        }

        /// <summary>
        /// Unlike the other switches, this one can write false, so calling it with false after
        /// SwitchOnPowerBoostFeatures clears SupportsPowerboostRendering.
        /// </summary>
        public void SwitchOnPlatformFeatures(bool enableClusterRendering)
        {
            SupportsPlatform = true;
            SupportsPowerboostRendering = enableClusterRendering;
            SupportsClusterRendering = enableClusterRendering;
        }
    }
}
