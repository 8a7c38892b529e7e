/*
 * Holds the settings for one render output: scalar values such as file names, engine, frame rate
 * and thumbnail size, plus six nested sub-settings objects for animation, media, output, quality,
 * size and interactive options. Instances can be deep-copied through Clone, stored through binary
 * ISerializable under named entries, and stored as XML through IXmlSerializable, where ReadXml
 * consumes child elements in exactly the order WriteXml emits them, with the last two optional.
 * Compare checks only the capture mode and the sub-settings, while Equals and GetHashCode cover
 * the scalar fields as well. UnhookHandlers releases handlers on this object and then on every
 * sub-settings object.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.General;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.RenderOutputSettings.Settings
{
    /// <summary>
    /// The class is marked both [Serializable] and ISerializable, so binary formatters call
    /// GetObjectData and the protected (SerializationInfo, StreamingContext) constructor instead of
    /// copying fields directly; the entry names used by those two must stay identical.
    /// </summary>
    [Serializable()]
    public class RenderOutputSettings : BindableObject, Common.Interfaces.RenderOutputSettings.IRenderOutputSettings, IXmlSerializable, ISerializable
    {
        #region Constants

        /// <summary>
        /// Equals treats FrameComplexityEstimate, AnimationTime and AnimationFramesPerSecond as
        /// equal when they differ by less than this amount, e.g. 60 and 60.0005 compare equal but
        /// 60 and 60.002 do not.
        /// </summary>
        private const float Tolerance = 0.001f;

        #endregion Constants

        #region Xml Serializers

        /// <summary>
        /// Each serializer is built once per type with a fixed root element name and reused by
        /// every ReadXml and WriteXml call; the root names are the XML element names, so renaming
        /// one breaks reading of XML written before the change.
        /// </summary>
        static readonly XmlSerializer CaptureModeSerializer = new XmlSerializer(typeof(RenderOutputCaptureMode), new XmlRootAttribute("CaptureMode"));
        static readonly XmlSerializer AnimationSettingsSerializer = new XmlSerializer(typeof(RenderOutputAnimationSettings), new XmlRootAttribute("AnimationSettings"));
        static readonly XmlSerializer MediaSettingsSerializer = new XmlSerializer(typeof(RenderOutputMediaSettings), new XmlRootAttribute("MediaSettings"));
        static readonly XmlSerializer OutputSettingsSerializer = new XmlSerializer(typeof(RenderOutputOutputSettings), new XmlRootAttribute("OutputSettings"));
        static readonly XmlSerializer QualitySettingsSerializer = new XmlSerializer(typeof(RenderOutputQualitySettings), new XmlRootAttribute("QualitySettings"));
        static readonly XmlSerializer SizeSettingsSerializer = new XmlSerializer(typeof(RenderOutputSizeSettings), new XmlRootAttribute("SizeSettings"));
        static readonly XmlSerializer InteractiveSettingsSerializer = new XmlSerializer(typeof(RenderOutputInteractiveSettings), new XmlRootAttribute("InteractiveSettings"));
        static readonly XmlSerializer FrameComplexityEstimateSerializer = new XmlSerializer(typeof(float), new XmlRootAttribute("FrameComplexityEstimate"));
        static readonly XmlSerializer AnimationTimeSerializer = new XmlSerializer(typeof(float), new XmlRootAttribute("AnimationTime"));
        static readonly XmlSerializer FilenameSerializer = new XmlSerializer(typeof(string), new XmlRootAttribute("Filename"));
        static readonly XmlSerializer ProjectNameSerializer = new XmlSerializer(typeof(string), new XmlRootAttribute("ProjectName"));
        static readonly XmlSerializer DeleteFileWhenCompleteSerializer = new XmlSerializer(typeof(bool), new XmlRootAttribute("DeleteFileWhenComplete"));
        /// <summary>
        /// Only WriteXml uses this enum serializer; ReadXml reads the same element through the
        /// string serializer below so an unknown engine name can fall back to a default instead of
        /// failing.
        /// </summary>
        static readonly XmlSerializer RenderEngineSerializer = new XmlSerializer(typeof(RenderEngine), new XmlRootAttribute("RenderEngine"));
        /// <summary>
        /// Shares the "RenderEngine" root name with the enum serializer above, so it reads the
        /// element that one writes, getting back the text content as a plain string.
        /// </summary>
        static readonly XmlSerializer RenderEngineStringSerializer = new XmlSerializer(typeof(string), new XmlRootAttribute("RenderEngine"));
        static readonly XmlSerializer ClusterHeadNodeSerializer = new XmlSerializer(typeof(string), new XmlRootAttribute("ClusterHeadNode"));
        static readonly XmlSerializer MaterialsFileSerializer = new XmlSerializer(typeof(string), new XmlRootAttribute("MaterialsFile"));
        static readonly XmlSerializer MaterialsLocationSerializer = new XmlSerializer(typeof(string), new XmlRootAttribute("MaterialsLocation"));
        static readonly XmlSerializer MaterialsTargetSerializer = new XmlSerializer(typeof(string), new XmlRootAttribute("MaterialsTarget"));
        static readonly XmlSerializer EnableFinalThumbnailSerializer = new XmlSerializer(typeof(bool), new XmlRootAttribute("EnableFinalThumbnail"));
        static readonly XmlSerializer ThumbnailResolutionSerializer = new XmlSerializer(typeof(Int2), new XmlRootAttribute("ThumbnailResolution"));
        static readonly XmlSerializer RenderLocationSerializer = new XmlSerializer(typeof(RenderLocation), new XmlRootAttribute("RenderLocation"));
        static readonly XmlSerializer AnimationFramesPerSecondSerializer = new XmlSerializer(typeof(float), new XmlRootAttribute("AnimationFramesPerSecond"));
        static readonly XmlSerializer UpdateIntervalSerializer = new XmlSerializer(typeof(float), new XmlRootAttribute("UpdateInterval"));
        static readonly XmlSerializer RenderApplicationSerializer = new XmlSerializer(typeof(RenderApplication), new XmlRootAttribute("RenderApplication"));
        static readonly XmlSerializer TilingStrategySerializer = new XmlSerializer(typeof(TilingStrategy), new XmlRootAttribute("TilingStrategy"));
        static readonly XmlSerializer OverwriteExistingOutputSerializer = new XmlSerializer(typeof(bool), new XmlRootAttribute("OverwriteExistingOutput"));

        #endregion Xml Serializers

        #region Public Properties

        /// <summary>
        /// The default constructor fills every property with an initial value or an empty
        /// sub-settings object; properties without an explicit default keep their type default
        /// until set.
        /// </summary>
        public RenderOutputCaptureMode CaptureMode { get; set; }

        /// <summary>
        /// The six sub-settings are created in the constructor, but binary deserialization assigns
        /// them with "as" casts and ReadXml with the XML content, so their values depend on the
        /// stored data; Compare, GetHashCode, Clone and UnhookHandlers all call into each of them.
        /// </summary>
        public IRenderOutputAnimationSettings AnimationSettings { get; set; }
        public IRenderOutputMediaSettings MediaSettings { get; set; }
        public IRenderOutputOutputSettings OutputSettings { get; set; }
        public IRenderOutputQualitySettings QualitySettings { get; set; }
        public IRenderOutputSizeSettings SizeSettings { get; set; }
        public IRenderOutputInteractiveSettings InteractiveSettings { get; set; }
        public float FrameComplexityEstimate { get; set; }
        public float AnimationTime { get; set; }
        public string Filename { get; set; }
        public string ProjectName { get; set; }
        public bool DeleteFileWhenComplete { get; set; }
        public RenderEngine RenderEngine { get; set; }
        public string ClusterHeadNode { get; set; }
        public string MaterialsFile { get; set; }
        public string MaterialsLocation { get; set; }
        public string MaterialsTarget { get; set; }
        public bool EnableFinalThumbnail { get; set; }
        public Int2 ThumbnailResolution { get; set; }
        public RenderLocation RenderLocation { get; set; }
        public float AnimationFramesPerSecond { get; set; }
        public float UpdateInterval { get; set; }
        public RenderApplication RenderApplication { get; set; }
        public TilingStrategy TilingStrategy { get; set; }
        public bool OverwriteExistingOutput { get; set; }

        /// <summary>
        /// Maps a sub-settings kind to the matching property, e.g. Size returns SizeSettings; any
        /// value not listed in the switch returns null.
        /// </summary>
        public IRenderOutputSubSettings GetSubSettings(RenderOutputSubSettingsType subSettings)
        {
            switch (subSettings)
            {
                case RenderOutputSubSettingsType.Media: return MediaSettings;
                case RenderOutputSubSettingsType.Size: return SizeSettings;
                case RenderOutputSubSettingsType.Quality: return QualitySettings;
                case RenderOutputSubSettingsType.Output: return OutputSettings;
                case RenderOutputSubSettingsType.Animation: return AnimationSettings;
                case RenderOutputSubSettingsType.Interactive: return InteractiveSettings;
            }
            return null;
        }

        #endregion Public Properties

        /// <summary>
        /// Sets the starting values that ReadXml keeps when an element is empty or an optional
        /// element is absent.
        /// </summary>
        public RenderOutputSettings()
        {
            AnimationTime = 0;
            DeleteFileWhenComplete = false;
            // IrayVrs is also the value ReadXml falls back to when the stored engine name cannot
            // be parsed.
            RenderEngine = RenderEngine.IrayVrs;
            EnableFinalThumbnail = false;
            // 128 by 72 pixels is a 16:9 aspect, since 128 / 72 = 1.777...
            ThumbnailResolution = new Int2(128, 72);
            AnimationFramesPerSecond = 60;
            UpdateInterval = 10;
            TilingStrategy = TilingStrategy.Space;
            CaptureMode = RenderOutputCaptureMode.Animation;
            AnimationSettings = new RenderOutputAnimationSettings();
            MediaSettings = new RenderOutputMediaSettings();
            OutputSettings = new RenderOutputOutputSettings();
            QualitySettings = new RenderOutputQualitySettings();
            SizeSettings = new RenderOutputSizeSettings();
            InteractiveSettings = new RenderOutputInteractiveSettings();
            OverwriteExistingOutput = false;
        }

        /// <summary>
        /// Copies the scalar properties by assignment and clones each sub-settings object, so a
        /// copy never shares the sub-settings instances of its source; every sub-settings property
        /// on the source must be non-null or the Clone call on it throws.
        /// </summary>
        protected RenderOutputSettings(RenderOutputSettings copy)
        {
            FrameComplexityEstimate = copy.FrameComplexityEstimate;
            AnimationTime = copy.AnimationTime;
            Filename = copy.Filename;
            ProjectName = copy.ProjectName;
            DeleteFileWhenComplete = copy.DeleteFileWhenComplete;
            RenderEngine = copy.RenderEngine;
            ClusterHeadNode = copy.ClusterHeadNode;
            MaterialsFile = copy.MaterialsFile;
            MaterialsLocation = copy.MaterialsLocation;
            MaterialsTarget = copy.MaterialsTarget;
            EnableFinalThumbnail = copy.EnableFinalThumbnail;
            ThumbnailResolution = copy.ThumbnailResolution;
            RenderLocation = copy.RenderLocation;
            AnimationFramesPerSecond = copy.AnimationFramesPerSecond;
            UpdateInterval = copy.UpdateInterval;
            RenderApplication = copy.RenderApplication;
            TilingStrategy = copy.TilingStrategy;
            CaptureMode = copy.CaptureMode;
            // Each Clone result is cast back to its interface, so a sub-settings Clone must return
            // an object implementing that same interface or the cast throws InvalidCastException.
            AnimationSettings = (IRenderOutputAnimationSettings)copy.AnimationSettings.Clone();
            MediaSettings = (IRenderOutputMediaSettings)copy.MediaSettings.Clone();
            OutputSettings = (IRenderOutputOutputSettings)copy.OutputSettings.Clone();
            QualitySettings = (IRenderOutputQualitySettings)copy.QualitySettings.Clone();
            SizeSettings = (IRenderOutputSizeSettings)copy.SizeSettings.Clone();
            InteractiveSettings = (IRenderOutputInteractiveSettings)copy.InteractiveSettings.Clone();
            OverwriteExistingOutput = copy.OverwriteExistingOutput;
        }

        #region ICloneable

        /// <summary>
        /// Always builds a RenderOutputSettings through the protected copy constructor, so the
        /// result is of this exact type even when called on a derived instance.
        /// </summary>
        public object Clone()
        {
            return new RenderOutputSettings(this);
        }

        #endregion ICloneable

        #region ISerializable

        /// <summary>
        /// Reads each entry by name, so the order of the calls does not matter, but every name must
        /// exist in the data: a missing entry makes the SerializationInfo getter throw
        /// SerializationException, which is caught only for TilingStrategy and
        /// OverwriteExistingOutput.
        /// </summary>
        protected RenderOutputSettings(SerializationInfo serializationInfo, StreamingContext streamingContext)
        {
            FrameComplexityEstimate = serializationInfo.GetSingle("FrameComplexityEstimate");
            AnimationTime = serializationInfo.GetSingle("AnimationTime");
            Filename = serializationInfo.GetString("Filename");
            ProjectName = serializationInfo.GetString("ProjectName");
            DeleteFileWhenComplete = serializationInfo.GetBoolean("DeleteFileWhenComplete");
            RenderEngine = (RenderEngine)serializationInfo.GetValue("RenderEngine", typeof(RenderEngine));
            ClusterHeadNode = serializationInfo.GetString("ClusterHeadNode");
            MaterialsFile = serializationInfo.GetString("MaterialsFile");
            MaterialsLocation = serializationInfo.GetString("MaterialsLocation");
            MaterialsTarget = serializationInfo.GetString("MaterialsTarget");
            EnableFinalThumbnail = serializationInfo.GetBoolean("EnableFinalThumbnail");
            // GetObjectData stores ThumbnailResolution as an Int2 object, and this line reads it
            // back through its string form, expecting two integers separated by a comma; e.g.
            // "128,72" yields Int2(128, 72), while a value with fewer than two parts throws
            // IndexOutOfRangeException and non-numeric parts throw FormatException.
            string [] thumbnailResolutionComponents = serializationInfo.GetString("ThumbnailResolution").Split(',');
            ThumbnailResolution = new Int2(int.Parse(thumbnailResolutionComponents[0]), int.Parse(thumbnailResolutionComponents[1]));
            RenderLocation = (RenderLocation)serializationInfo.GetValue("RenderLocation", typeof(RenderLocation));
            AnimationFramesPerSecond = serializationInfo.GetSingle("AnimationFramesPerSecond");
            UpdateInterval = serializationInfo.GetSingle("UpdateInterval");
            RenderApplication = (RenderApplication)serializationInfo.GetValue("RenderApplication", typeof(RenderApplication));
			try
			{
				// When the entry is absent the catch below sets Space, the same value the default
				// constructor uses.
				TilingStrategy = (TilingStrategy)serializationInfo.GetValue("TilingStrategy", typeof(TilingStrategy));
			}
			catch(SerializationException)
			{
				// Older data lacks this entry, keep Space as old behavior
				TilingStrategy = TilingStrategy.Space;
			}
            CaptureMode = (RenderOutputCaptureMode)serializationInfo.GetValue("CaptureMode", typeof(RenderOutputCaptureMode));
            // The "as" casts give null instead of throwing when the stored object does not
            // implement the expected interface.
            AnimationSettings = serializationInfo.GetValue("AnimationSettings", typeof(RenderOutputAnimationSettings)) as IRenderOutputAnimationSettings;
            MediaSettings = serializationInfo.GetValue("MediaSettings", typeof(RenderOutputMediaSettings)) as IRenderOutputMediaSettings;
            OutputSettings = serializationInfo.GetValue("OutputSettings", typeof(RenderOutputOutputSettings)) as IRenderOutputOutputSettings;
            QualitySettings = serializationInfo.GetValue("QualitySettings", typeof(RenderOutputQualitySettings)) as IRenderOutputQualitySettings;
            SizeSettings = serializationInfo.GetValue("SizeSettings", typeof(RenderOutputSizeSettings)) as IRenderOutputSizeSettings;
            InteractiveSettings = serializationInfo.GetValue("InteractiveSettings", typeof(RenderOutputInteractiveSettings)) as IRenderOutputInteractiveSettings;
            try
            {
                // When this entry is absent the catch below sets false, matching the default
                // constructor.
                OverwriteExistingOutput = serializationInfo.GetBoolean("OverwriteExistingOutput");
            }
            catch (SerializationException)
            {
				// Older data lacks this entry, keep false as old behavior
				OverwriteExistingOutput = false;
            }
        }

        /// <summary>
        /// The security attribute demands serialization-formatter permission from callers under
        /// code access security; the body writes every property under the same names the
        /// deserialization constructor reads, so an entry added here needs a matching read there.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(SerializationInfo serializationInfo, StreamingContext streamingContext)
        {
            serializationInfo.AddValue("FrameComplexityEstimate", FrameComplexityEstimate);
            serializationInfo.AddValue("AnimationTime", AnimationTime);
            serializationInfo.AddValue("Filename", Filename);
            serializationInfo.AddValue("ProjectName", ProjectName);
            serializationInfo.AddValue("DeleteFileWhenComplete", DeleteFileWhenComplete);
            serializationInfo.AddValue("RenderEngine", RenderEngine);
            serializationInfo.AddValue("ClusterHeadNode", ClusterHeadNode);
            serializationInfo.AddValue("MaterialsFile", MaterialsFile);
            serializationInfo.AddValue("MaterialsLocation", MaterialsLocation);
            serializationInfo.AddValue("MaterialsTarget", MaterialsTarget);
            serializationInfo.AddValue("EnableFinalThumbnail", EnableFinalThumbnail);
            // Stored as the Int2 object itself; the deserialization constructor converts it to a
            // string and splits it on a comma, so the two sides depend on Int2 having that string
            // form.
            serializationInfo.AddValue("ThumbnailResolution", ThumbnailResolution);
            serializationInfo.AddValue("RenderLocation", RenderLocation);
            serializationInfo.AddValue("AnimationFramesPerSecond", AnimationFramesPerSecond);
            serializationInfo.AddValue("UpdateInterval", UpdateInterval);
            serializationInfo.AddValue("RenderApplication", RenderApplication);
            serializationInfo.AddValue("TilingStrategy", TilingStrategy);
            serializationInfo.AddValue("CaptureMode", CaptureMode);
            // Sub-settings are added as whole objects, so the formatter serializes them as well
            // and the constructor reads them back as their concrete types.
            serializationInfo.AddValue("AnimationSettings", AnimationSettings);
            serializationInfo.AddValue("MediaSettings", MediaSettings);
            serializationInfo.AddValue("OutputSettings", OutputSettings);
            serializationInfo.AddValue("QualitySettings", QualitySettings);
            serializationInfo.AddValue("SizeSettings", SizeSettings);
            serializationInfo.AddValue("InteractiveSettings", InteractiveSettings);
            serializationInfo.AddValue("OverwriteExistingOutput", OverwriteExistingOutput);
        }
        #endregion ISerializable

        #region IXmlSerializable

        /// <summary>
        /// No XML schema is supplied for this type; the null result only states that.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// The reader arrives positioned on the wrapper element for this object; each child is then
        /// read in a fixed order, and every Deserialize call expects the reader on an element whose
        /// name matches that serializer's root, otherwise XmlSerializer throws
        /// InvalidOperationException.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // An empty wrapper element has no children, so every property keeps its current value,
            // which for a newly constructed object means the constructor defaults.
            if (reader.IsEmptyElement)
            {
                // Step past the empty element.
                reader.Read();
                // Reading past the empty element leaves the outer reader on the next node;
                // returning without that Read would leave the caller positioned on this same
                // element.
                return;
            }

            // Consumes the wrapper start tag so the reader sits on the first child element.
            reader.ReadStartElement();

            CaptureMode = (RenderOutputCaptureMode)CaptureModeSerializer.Deserialize(reader);
            AnimationSettings = (IRenderOutputAnimationSettings)AnimationSettingsSerializer.Deserialize(reader);
            MediaSettings = (IRenderOutputMediaSettings)MediaSettingsSerializer.Deserialize(reader);
            OutputSettings = (IRenderOutputOutputSettings)OutputSettingsSerializer.Deserialize(reader);
            QualitySettings = (IRenderOutputQualitySettings)QualitySettingsSerializer.Deserialize(reader);
            SizeSettings = (IRenderOutputSizeSettings)SizeSettingsSerializer.Deserialize(reader);
            InteractiveSettings = (IRenderOutputInteractiveSettings)InteractiveSettingsSerializer.Deserialize(reader);
            FrameComplexityEstimate = (float)FrameComplexityEstimateSerializer.Deserialize(reader);
            AnimationTime = (float)AnimationTimeSerializer.Deserialize(reader);
            Filename = (string)FilenameSerializer.Deserialize(reader);
            ProjectName = (string)ProjectNameSerializer.Deserialize(reader);
            DeleteFileWhenComplete = (bool)DeleteFileWhenCompleteSerializer.Deserialize(reader);
            // Read as text rather than as the enum so that an unrecognized name does not make the
            // deserializer throw.
            string renderEngine = (string)RenderEngineStringSerializer.Deserialize(reader);
            RenderEngine output;
            // Enum.TryParse is case-sensitive here and also accepts numeric text; e.g. a name that
            // matches no member fails to parse and the engine becomes IrayVrs.
            RenderEngine = Enum.TryParse(renderEngine, out output) ? output : RenderEngine.IrayVrs;
            ClusterHeadNode = (string)ClusterHeadNodeSerializer.Deserialize(reader);
            MaterialsFile = (string)MaterialsFileSerializer.Deserialize(reader);
            MaterialsLocation = (string)MaterialsLocationSerializer.Deserialize(reader);
            MaterialsTarget = (string)MaterialsTargetSerializer.Deserialize(reader);
            EnableFinalThumbnail = (bool)EnableFinalThumbnailSerializer.Deserialize(reader);
            ThumbnailResolution = (Int2)ThumbnailResolutionSerializer.Deserialize(reader);
            RenderLocation = (RenderLocation)RenderLocationSerializer.Deserialize(reader);
            AnimationFramesPerSecond = (float)AnimationFramesPerSecondSerializer.Deserialize(reader);
            UpdateInterval = (float)UpdateIntervalSerializer.Deserialize(reader);
            RenderApplication = (RenderApplication)RenderApplicationSerializer.Deserialize(reader);
            // IsStartElement skips whitespace and checks the element name, so XML without this
            // element leaves TilingStrategy unchanged; on a new object that is Space from the
            // constructor, but on an object being reused it is whatever value it already held.
            if (reader.IsStartElement("TilingStrategy"))
            {
                TilingStrategy = (TilingStrategy)TilingStrategySerializer.Deserialize(reader);
            }
			// Same optional handling as TilingStrategy: when the element is absent,
			// OverwriteExistingOutput keeps its current value.
			if (reader.IsStartElement("OverwriteExistingOutput"))
			{
				OverwriteExistingOutput = (bool)OverwriteExistingOutputSerializer.Deserialize(reader);
			}

			// Consumes the wrapper end tag; it throws if any unread child element is still ahead,
			// so the reads above must consume every child WriteXml emits.
			reader.ReadEndElement();
        }

        /// <summary>
        /// Writes one child element per property inside the wrapper element that the caller has
        /// already opened, in the same order ReadXml reads them; new elements placed at the end and
        /// read conditionally, like the last two, keep XML without them loadable.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            CaptureModeSerializer.Serialize(writer, CaptureMode);
            // The sub-settings serializers are typed to the concrete classes, so the stored object
            // needs to be of that class for XmlSerializer to write it.
            AnimationSettingsSerializer.Serialize(writer, AnimationSettings);
            MediaSettingsSerializer.Serialize(writer, MediaSettings);
            OutputSettingsSerializer.Serialize(writer, OutputSettings);
            QualitySettingsSerializer.Serialize(writer, QualitySettings);
            SizeSettingsSerializer.Serialize(writer, SizeSettings);
            InteractiveSettingsSerializer.Serialize(writer, InteractiveSettings);
            FrameComplexityEstimateSerializer.Serialize(writer, FrameComplexityEstimate);
            AnimationTimeSerializer.Serialize(writer, AnimationTime);
            FilenameSerializer.Serialize(writer, Filename);
            ProjectNameSerializer.Serialize(writer, ProjectName);
            DeleteFileWhenCompleteSerializer.Serialize(writer, DeleteFileWhenComplete);
            // Written as the enum, which XmlSerializer emits as its member name text; ReadXml
            // reads that text back as a string and parses it.
            RenderEngineSerializer.Serialize(writer, RenderEngine);
            ClusterHeadNodeSerializer.Serialize(writer, ClusterHeadNode);
            MaterialsFileSerializer.Serialize(writer, MaterialsFile);
            MaterialsLocationSerializer.Serialize(writer, MaterialsLocation);
            MaterialsTargetSerializer.Serialize(writer, MaterialsTarget);
            EnableFinalThumbnailSerializer.Serialize(writer, EnableFinalThumbnail);
            ThumbnailResolutionSerializer.Serialize(writer, ThumbnailResolution);
            RenderLocationSerializer.Serialize(writer, RenderLocation);
            AnimationFramesPerSecondSerializer.Serialize(writer, AnimationFramesPerSecond);
            UpdateIntervalSerializer.Serialize(writer, UpdateInterval);
            RenderApplicationSerializer.Serialize(writer, RenderApplication);
            TilingStrategySerializer.Serialize(writer, TilingStrategy);
            OverwriteExistingOutputSerializer.Serialize(writer, OverwriteExistingOutput);
        }

        #endregion IXmlSerializable

        #region UI data comparison

        /// <summary>
        /// Compares only CaptureMode and the six sub-settings, each through its own Compare; scalar
        /// fields such as Filename or RenderEngine play no part, so two settings differing only in
        /// those still compare as true.
        /// </summary>
        public bool Compare(IRenderOutputSettingsBase settingObject)
        {
            // Any argument that is null or not a RenderOutputSettings yields false.
            RenderOutputSettings settings = settingObject as RenderOutputSettings;
            if (settings == null) 
            { 
                return false; 
            }

            // The casts to IRenderOutputSettingsBase reach each sub-settings Compare method; the
            // && chain stops at the first mismatch, so later sub-settings are not compared once
            // one differs.
            return CaptureMode == settings.CaptureMode &&
                ((IRenderOutputSettingsBase)AnimationSettings).Compare(settings.AnimationSettings) &&
                ((IRenderOutputSettingsBase)MediaSettings).Compare(settings.MediaSettings) &&
                ((IRenderOutputSettingsBase)OutputSettings).Compare(settings.OutputSettings) &&
                ((IRenderOutputSettingsBase)QualitySettings).Compare(settings.QualitySettings) &&
                ((IRenderOutputSettingsBase)SizeSettings).Compare(settings.SizeSettings) &&
                ((IRenderOutputSettingsBase)InteractiveSettings).Compare(settings.InteractiveSettings);
        }
        #endregion UI data comparison

        /// <summary>
        /// Unlike Compare, this covers the scalar properties too: floats are compared within
        /// Tolerance, strings with the == operator, and sub-settings through the static
        /// object.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as RenderOutputSettings;
            if (other == null)
            {
                return false;
            }

            // E.g. AnimationTime values of 1.0 and 1.0008 differ by 0.0008, which is below 0.001,
            // so that term is true.
            return Math.Abs(FrameComplexityEstimate - other.FrameComplexityEstimate) < Tolerance &&
                Math.Abs(AnimationTime - other.AnimationTime) < Tolerance &&
                Filename == other.Filename &&
                ProjectName == other.ProjectName &&
                DeleteFileWhenComplete == other.DeleteFileWhenComplete &&
                RenderEngine == other.RenderEngine &&
                ClusterHeadNode == other.ClusterHeadNode &&
                MaterialsFile == other.MaterialsFile &&
                MaterialsLocation == other.MaterialsLocation &&
                MaterialsTarget == other.MaterialsTarget &&
                EnableFinalThumbnail == other.EnableFinalThumbnail &&
                ThumbnailResolution == other.ThumbnailResolution &&
                RenderLocation == other.RenderLocation &&
                Math.Abs(AnimationFramesPerSecond - other.AnimationFramesPerSecond) < Tolerance &&
                RenderApplication == other.RenderApplication &&
                TilingStrategy == other.TilingStrategy &&
                CaptureMode == other.CaptureMode &&
                Equals(AnimationSettings, other.AnimationSettings) &&
                Equals(MediaSettings, other.MediaSettings) &&
                Equals(OutputSettings, other.OutputSettings) &&
                Equals(QualitySettings, other.QualitySettings) &&
                Equals(SizeSettings, other.SizeSettings) &&
                Equals(InteractiveSettings, other.InteractiveSettings) &&
                OverwriteExistingOutput == other.OverwriteExistingOutput;
        }

        /// <summary>
        /// Adds together one hash term per property, most scaled by 17; null strings contribute 0,
        /// while the sub-settings are called directly and so must be non-null.
        /// </summary>
        public override int GetHashCode()
        {
            return FrameComplexityEstimate.GetHashCode() * 17 +
                AnimationTime.GetHashCode() * 17 +
                (Filename?.GetHashCode() ?? 0) +
                (ProjectName?.GetHashCode() ?? 0) +
                DeleteFileWhenComplete.GetHashCode() * 17 +
                RenderEngine.GetHashCode() * 17 +
                (ClusterHeadNode?.GetHashCode() ?? 0) +
                (MaterialsFile?.GetHashCode() ?? 0) +
                (MaterialsLocation?.GetHashCode() ?? 0) +
                (MaterialsTarget?.GetHashCode() ?? 0) +
                EnableFinalThumbnail.GetHashCode() * 17 +
                ThumbnailResolution.GetHashCode() * 17 +
                RenderLocation.GetHashCode() * 17 +
                AnimationFramesPerSecond.GetHashCode() * 17 +
                RenderApplication.GetHashCode() * 17 +
                TilingStrategy.GetHashCode() * 17 +
                CaptureMode.GetHashCode() * 17 +
                AnimationSettings.GetHashCode() * 17 +
                MediaSettings.GetHashCode() * 17 +
                OutputSettings.GetHashCode() * 17 +
                QualitySettings.GetHashCode() * 17 +
                SizeSettings.GetHashCode() * 17 +
                InteractiveSettings.GetHashCode() * 17 +
                OverwriteExistingOutput.GetHashCode();
        }

        #region IHookableObject

        /// <summary>
        /// Removes this object's own handlers through the base class first, then asks each
        /// sub-settings object to remove its own, reaching them through the
        /// IRenderOutputSettingsBase interface.
        /// </summary>
        public void UnhookHandlers()
        {
            UnHookAllHandlers();
            ((IRenderOutputSettingsBase)AnimationSettings).UnhookHandlers();
            ((IRenderOutputSettingsBase)MediaSettings).UnhookHandlers();
            ((IRenderOutputSettingsBase)OutputSettings).UnhookHandlers();
            ((IRenderOutputSettingsBase)QualitySettings).UnhookHandlers();
            ((IRenderOutputSettingsBase)SizeSettings).UnhookHandlers();
            ((IRenderOutputSettingsBase)InteractiveSettings).UnhookHandlers();
        }
        #endregion IHookableObject
    }
}
