using System;
using System.Runtime.Serialization;
using Daldarix.Common.Interfaces.RenderOutputSettings;

namespace Daldarix.RenderOutputSettings.Settings
{
    /// <summary>
    /// Output sub-settings of a render job. They hold no values of their own yet, so every
    /// instance equals every other; the XML form is the empty element &lt;OutputSettings /&gt;.
    /// </summary>
    [Serializable]
    public class RenderOutputOutputSettings : RenderOutputSubSettings, IRenderOutputOutputSettings
    {
        #region Constructors

        public RenderOutputOutputSettings()
        {
        }

        /// <summary>
        /// Copy constructor behind Clone; the copy shares no state with the source.
        /// </summary>
        protected RenderOutputOutputSettings(RenderOutputOutputSettings copy)
            : base(copy)
        {
        }

        public override object Clone()
        {
            return new RenderOutputOutputSettings(this);
        }

        /// <summary>
        /// Binary deserialization; there are no entries of its own to read.
        /// </summary>
        protected RenderOutputOutputSettings(SerializationInfo serializationInfo, StreamingContext streamingContext)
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
            return settingObject is RenderOutputOutputSettings;
        }

        public override bool Equals(object obj)
        {
            return obj is RenderOutputOutputSettings;
        }

        public override int GetHashCode()
        {
            return 0;
        }

        #endregion
    }
}
