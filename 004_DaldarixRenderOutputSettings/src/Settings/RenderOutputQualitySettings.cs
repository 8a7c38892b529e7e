using System;
using System.Runtime.Serialization;
using Daldarix.Common.Interfaces.RenderOutputSettings;

namespace Daldarix.RenderOutputSettings.Settings
{
    /// <summary>
    /// Quality sub-settings of a render job. They hold no values of their own yet, so every
    /// instance equals every other; the XML form is the empty element &lt;QualitySettings /&gt;.
    /// </summary>
    [Serializable]
    public class RenderOutputQualitySettings : RenderOutputSubSettings, IRenderOutputQualitySettings
    {
        #region Constructors

        public RenderOutputQualitySettings()
        {
        }

        /// <summary>
        /// Copy constructor behind Clone; the copy shares no state with the source.
        /// </summary>
        protected RenderOutputQualitySettings(RenderOutputQualitySettings copy)
            : base(copy)
        {
        }

        public override object Clone()
        {
            return new RenderOutputQualitySettings(this);
        }

        /// <summary>
        /// Binary deserialization; there are no entries of its own to read.
        /// </summary>
        protected RenderOutputQualitySettings(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Any other settings type compares unequal.
        /// </summary>
        public override bool Compare(IRenderOutputSettingsBase settingObject)
        {
            return settingObject is RenderOutputQualitySettings;
        }

        public override bool Equals(object obj)
        {
            return obj is RenderOutputQualitySettings;
        }

        public override int GetHashCode()
        {
            return 0;
        }

        #endregion
    }
}
