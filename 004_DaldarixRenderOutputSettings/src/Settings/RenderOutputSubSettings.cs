/*
 * Base for the render output sub-settings types, giving them change notification, a clone and
 * compare contract, and empty binary and XML serialization hooks that subclasses extend. The
 * XmlInclude attributes name the concrete subclasses so XmlSerializer can handle them when they
 * are typed as this base.
 */
using System;
using System.Security.Permissions;
using System.Xml.Serialization;
using Daldarix.Common.Base.General;
using Daldarix.Common.Interfaces.RenderOutputSettings;

namespace Daldarix.RenderOutputSettings.Settings
{
    [Serializable]
    [XmlInclude(typeof(RenderOutputAnimationSettings))]
    [XmlInclude(typeof(RenderOutputMediaSettings))]
    [XmlInclude(typeof(RenderOutputOutputSettings))]
    [XmlInclude(typeof(RenderOutputQualitySettings))]
    [XmlInclude(typeof(RenderOutputSizeSettings))]
    [XmlInclude(typeof(RenderOutputInteractiveSettings))]
    public abstract class RenderOutputSubSettings : BindableObject, IRenderOutputSubSettings
    {
        public abstract bool Compare(IRenderOutputSettingsBase settingsObject);

        protected RenderOutputSubSettings()
        { }

        /// <summary>
        /// Copies nothing; subclasses copy their own values after calling this.
        /// </summary>
        protected RenderOutputSubSettings(RenderOutputSubSettings copy)
        { }

        public abstract object Clone();

        protected RenderOutputSubSettings(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext)
        {
        }

        /// <summary>
        /// Adds no values; overrides add their own and may call this.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext)
        {
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Steps past this object's wrapper element, in its empty or its start/end form; subclasses
        /// with values of their own read them.
        /// </summary>
        public virtual void ReadXml(System.Xml.XmlReader reader)
        {
            // An empty element has no end tag, so a single Read moves past it instead of
            // ReadStartElement and ReadEndElement.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.ReadStartElement();
            // Expects the end tag straight after the start tag, so any content inside the element
            // would make this throw.
            reader.ReadEndElement();
        }

        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
        }

        public void UnhookHandlers()
        {
            UnHookAllHandlers();
        }
    }
}
