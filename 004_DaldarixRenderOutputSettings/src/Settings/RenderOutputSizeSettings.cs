/*
 * Holds the print resolution and the reference pixel width and height for render output, with
 * change-notifying setters and defaults of 96 dpi at 1920 by 1080. Values travel three ways:
 * through the copy constructor used by Clone, through binary serialization via GetObjectData and
 * its matching constructor, and through XML via static per-value XmlSerializers. For XML, the
 * element names and order must match between WriteXml and ReadXml. Compare and Equals apply the
 * same test, comparing the resolution through MathHelpers.DoubleEqual and the pixel counts
 * exactly.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.RenderOutputSettings.Settings;

using System.Xml;
using System.Xml.Serialization;

namespace Daldarix.RenderOutputSettings.Settings
{
    [Serializable]
    public class RenderOutputSizeSettings : RenderOutputSubSettings, IRenderOutputSizeSettings
    {
        #region Member Fields

        private double _printResolutionDpi;
        private uint _referenceWidthPixels;
        private uint _referenceHeightPixels;

        #endregion

        #region Properties

        public double PrintResolutionDpi
        {
            get => _printResolutionDpi;
            set
            {
                // Uses MathHelpers.DoubleEqual rather than ==, matching how Compare and Equals
                // treat this value.
                if (MathHelpers.DoubleEqual(_printResolutionDpi, value))
                {
                    return;
                }

                _printResolutionDpi = value;
                RaiseThisPropertyChanged(nameof(PrintResolutionDpi));
            }
        }

        public uint ReferenceWidthPixels
        {
            get => _referenceWidthPixels;
            set
            {
                if (value == _referenceWidthPixels)
                {
                    return;
                }

                _referenceWidthPixels = value;
                RaiseThisPropertyChanged(nameof(ReferenceWidthPixels));
            }
        }

        public uint ReferenceHeightPixels
        {
            get => _referenceHeightPixels;
            set
            {
                if (value == _referenceHeightPixels)
                {
                    return;
                }

                _referenceHeightPixels = value;
                RaiseThisPropertyChanged(nameof(ReferenceHeightPixels));
            }
        }

        #endregion

        #region Constructors

        public RenderOutputSizeSettings()
        {
            PrintResolutionDpi = 96;
            ReferenceWidthPixels = 1920;
            ReferenceHeightPixels = 1080;
        }

        protected RenderOutputSizeSettings(RenderOutputSizeSettings copy)
            : base(copy)
        {
            // This constructor does not chain to the default one, so fields start at zero. The
            // setters therefore raise a notification for each non-zero copied value.
            PrintResolutionDpi = copy.PrintResolutionDpi;
            ReferenceWidthPixels = copy.ReferenceWidthPixels;
            ReferenceHeightPixels = copy.ReferenceHeightPixels;
        }
        public override object Clone()
        {
            return new RenderOutputSizeSettings(this);
        }

        protected RenderOutputSizeSettings(SerializationInfo serializationInfo, StreamingContext streamingContext) 
            : base(serializationInfo, streamingContext)
        {
            // Keys must match those written in GetObjectData; a missing key makes
            // SerializationInfo throw.
            PrintResolutionDpi = serializationInfo.GetDouble("PrintResolutionDpi");

            ReferenceWidthPixels = serializationInfo.GetUInt32("ReferenceWidthPixels");
            ReferenceHeightPixels = serializationInfo.GetUInt32("ReferenceHeightPixels");
        }

        #endregion

        #region Methods

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo serializationInfo, StreamingContext streamingContext)
        {
            serializationInfo.AddValue("PrintResolutionDpi", PrintResolutionDpi);

            serializationInfo.AddValue("ReferenceWidthPixels", ReferenceWidthPixels);
            serializationInfo.AddValue("ReferenceHeightPixels", ReferenceHeightPixels);

            // The base writes no values of its own, so calling it last does not change the keys
            // written.
            base.GetObjectData(serializationInfo, streamingContext);
        }

        /// <summary>
        /// There is one serializer per value, each with a root element named after the property, so
        /// every value is written as its own element and read back by the same serializer.
        /// </summary>
        private static readonly XmlSerializer PrintResolutionDpiSerializer = new XmlSerializer(typeof(double), new XmlRootAttribute("PrintResolutionDpi"));
        private static readonly XmlSerializer ReferenceWidthPixelsSerializer = new XmlSerializer(typeof(uint), new XmlRootAttribute("ReferenceWidthPixels"));
        private static readonly XmlSerializer ReferenceHeightPixelsSerializer = new XmlSerializer(typeof(uint), new XmlRootAttribute("ReferenceHeightPixels"));
        public override void ReadXml(XmlReader reader)
        {
            // Consumes the wrapper start tag, then the three child elements in exactly the order
            // WriteXml emits them. The fields are assigned directly, so reading raises no change
            // notifications.
            reader.ReadStartElement();

            _printResolutionDpi = (double)PrintResolutionDpiSerializer.Deserialize(reader);
            _referenceWidthPixels = (uint)ReferenceWidthPixelsSerializer.Deserialize(reader);
            _referenceHeightPixels = (uint)ReferenceHeightPixelsSerializer.Deserialize(reader);

            reader.ReadEndElement();
        }

        public override void WriteXml(XmlWriter writer)
        {
            // No wrapper element is written here; the start and end tags that ReadXml consumes
            // come from the caller.
            PrintResolutionDpiSerializer.Serialize(writer, _printResolutionDpi);
            ReferenceWidthPixelsSerializer.Serialize(writer, _referenceWidthPixels);
            ReferenceHeightPixelsSerializer.Serialize(writer, _referenceHeightPixels);
        }

        public override bool Compare(IRenderOutputSettingsBase settingObject)
        {
            // Any other type, including null or a different settings subclass, yields false.
            if (settingObject is RenderOutputSizeSettings other)
            {
                return
                    MathHelpers.DoubleEqual(PrintResolutionDpi, other.PrintResolutionDpi) &&
                    ReferenceWidthPixels == other.ReferenceWidthPixels &&
                    ReferenceHeightPixels == other.ReferenceHeightPixels;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is RenderOutputSizeSettings other))
            {
                return false;
            }

            return
                MathHelpers.DoubleEqual(PrintResolutionDpi, other.PrintResolutionDpi) &&
                ReferenceWidthPixels == other.ReferenceWidthPixels &&
                ReferenceHeightPixels == other.ReferenceHeightPixels;
        }

        public override int GetHashCode()
        {
            // Sums the three hashes times 17, so swapping width and height leaves the hash
            // unchanged. For example, 1920 by 1080 and 1080 by 1920 at 96 dpi hash alike, while
            // Equals tells them apart.
            return PrintResolutionDpi.GetHashCode() * 17 +
                   ReferenceWidthPixels.GetHashCode() * 17 +
                   ReferenceHeightPixels.GetHashCode() * 17;
        }

        #endregion
    }
}
