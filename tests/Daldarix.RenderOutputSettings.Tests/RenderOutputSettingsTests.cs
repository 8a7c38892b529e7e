/*
 * Tests RenderOutputSettings: its defaults, sub-settings lookup, Clone, Equals and Compare, round
 * trips through XML and binary serialization, tolerant reading of older or odd XML and binary
 * data, and FixResolution. BinaryRoundTrip, ToXml and FromXml are shared helpers, and the XML pair
 * uses one static serializer. The binary test builds an older-style SerializationInfo by hand and
 * feeds it to the deserialization constructor through a small subclass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Common.Interfaces.System;
using Daldarix.RenderOutputSettings.Settings;
using Daldarix.RenderOutputSettings.Utilities;
using Xunit;

namespace Daldarix.RenderOutputSettings.Tests
{
    public class RenderOutputSettingsTests
    {
        /// <summary>
        /// Serializes into memory and reads back with BinaryFormatter; the type must be
        /// serializable for this to succeed.
        /// </summary>
        internal static T BinaryRoundTrip<T>(T value)
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, value);
                // Rewinds to the start, or Deserialize would read from the end of the stream.
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Built once and reused, since constructing an XmlSerializer for a type is costly.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(RenderOutputSettings.Settings.RenderOutputSettings));

        private static string ToXml(RenderOutputSettings.Settings.RenderOutputSettings settings)
        {
            var writer = new StringWriter();
            Serializer.Serialize(writer, settings);
            return writer.ToString();
        }

        private static RenderOutputSettings.Settings.RenderOutputSettings FromXml(string xml)
        {
            return (RenderOutputSettings.Settings.RenderOutputSettings)Serializer.Deserialize(new StringReader(xml));
        }

        [Fact]
        public void NewSettingsCloneCompareAndRoundTripThroughXmlAndBinary()
        {
            var settings = new RenderOutputSettings.Settings.RenderOutputSettings { Filename = "frame.png", ThumbnailResolution = new Int2(320, 180) };
            Assert.Equal(RenderEngine.IrayVrs, settings.RenderEngine);
            Assert.Equal(new Int2(320, 180), settings.ThumbnailResolution);
            Assert.Equal(60f, settings.AnimationFramesPerSecond);
            Assert.Equal(10f, settings.UpdateInterval);
            Assert.Equal(TilingStrategy.Space, settings.TilingStrategy);
            Assert.Equal(RenderOutputCaptureMode.Animation, settings.CaptureMode);
            Assert.Equal(1920u, settings.SizeSettings.ReferenceWidthPixels);
            Assert.IsType<RenderOutputMediaSettings>(settings.GetSubSettings(RenderOutputSubSettingsType.Media));
            // The Size lookup returns the very same instance as SizeSettings, not a copy.
            Assert.Same(settings.SizeSettings, settings.GetSubSettings(RenderOutputSubSettingsType.Size));
            Assert.IsType<RenderOutputQualitySettings>(settings.GetSubSettings(RenderOutputSubSettingsType.Quality));
            Assert.IsType<RenderOutputOutputSettings>(settings.GetSubSettings(RenderOutputSubSettingsType.Output));
            Assert.IsType<RenderOutputAnimationSettings>(settings.GetSubSettings(RenderOutputSubSettingsType.Animation));
            Assert.IsType<RenderOutputInteractiveSettings>(settings.GetSubSettings(RenderOutputSubSettingsType.Interactive));
            // An undefined sub-settings kind such as 99 gives null instead of throwing.
            Assert.Null(settings.GetSubSettings((RenderOutputSubSettingsType)99));

            var copy = (RenderOutputSettings.Settings.RenderOutputSettings)settings.Clone();
            Assert.True(settings.Equals(copy) && settings.Compare(copy));
            // Changing the copy leaves the original's 1920 untouched, so Clone copies the
            // sub-settings rather than sharing them.
            copy.SizeSettings.ReferenceWidthPixels = 640;
            Assert.Equal(1920u, settings.SizeSettings.ReferenceWidthPixels);
            Assert.False(settings.Equals(copy));
            Assert.False(settings.Compare(copy));

            settings.OverwriteExistingOutput = true;
            // Assert.Equal uses Equals, so after both round trips every field Equals checks must
            // survive.
            Assert.Equal(settings, FromXml(ToXml(settings)));
            Assert.Equal(settings, BinaryRoundTrip(settings));
        }

        [Fact]
        public void CompareSeesOnlyCaptureModeAndSubSettingsWhileEqualsToleratesTinyFloatDifferences()
        {
            var settings = new RenderOutputSettings.Settings.RenderOutputSettings();
            var copy = (RenderOutputSettings.Settings.RenderOutputSettings)settings.Clone();

            // A 0.0004 difference in AnimationTime is within what Equals tolerates.
            copy.AnimationTime += 0.0004f;
            Assert.Equal(settings, copy);
            // The total difference is now 0.0024, and the file name differs as well, so Equals
            // fails while Compare still holds because it ignores these fields.
            copy.AnimationTime += 0.002f;
            copy.Filename = "other.png";
            Assert.NotEqual(settings, copy);
            Assert.True(settings.Compare(copy));
            // Compared with an object of another type, Compare returns false.
            Assert.False(settings.Compare(settings.SizeSettings));
        }

        [Fact]
        public void XmlReadKeepsDefaultsForMissingTrailingElementsPassesEmptyElementsAndFallsBackOnUnknownEngine()
        {
            var settings = new RenderOutputSettings.Settings.RenderOutputSettings { OverwriteExistingOutput = true, RenderEngine = RenderEngine.Stellar };
            var xml = ToXml(settings);

            // An older file ends after RenderApplication.
            var older = FromXml(xml.Replace("<TilingStrategy>Space</TilingStrategy>", string.Empty)
                .Replace("<OverwriteExistingOutput>true</OverwriteExistingOutput>", string.Empty));
            Assert.False(older.OverwriteExistingOutput);
            Assert.Equal(TilingStrategy.Space, older.TilingStrategy);
            Assert.Equal(RenderEngine.Stellar, older.RenderEngine);

            // An unknown engine name falls back to the IrayVrs default instead of failing the
            // read.
            var unknownEngine = FromXml(xml.Replace("<RenderEngine>Stellar</RenderEngine>", "<RenderEngine>Unknown</RenderEngine>")
                .Replace("<MediaSettings />", "<MediaSettings></MediaSettings>"));
            Assert.Equal(RenderEngine.IrayVrs, unknownEngine.RenderEngine);
            // OverwriteExistingOutput comes after the bad engine value and is still read, so
            // parsing continues past it.
            Assert.True(unknownEngine.OverwriteExistingOutput);

            // Empty elements are stepped over, so a list of them ends instead of looping.
            List<RenderOutputSettings.Settings.RenderOutputSettings> list = null;
            var read = Task.Run(() => list = (List<RenderOutputSettings.Settings.RenderOutputSettings>)new XmlSerializer(typeof(List<RenderOutputSettings.Settings.RenderOutputSettings>))
                .Deserialize(new StringReader("<ArrayOfRenderOutputSettings><RenderOutputSettings/><RenderOutputSettings/></ArrayOfRenderOutputSettings>")));
            // The 30-second wait turns an endless read into a test failure instead of a hang.
            Assert.True(read.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(2, list.Count);
            // Each empty element gives a settings object equal to a new default one.
            Assert.Equal(new RenderOutputSettings.Settings.RenderOutputSettings(), list[1]);
        }

        /// <summary>
        /// Gives the test access to the base type's deserialization constructor.
        /// </summary>
        private class OlderData : RenderOutputSettings.Settings.RenderOutputSettings
        {
            public OlderData(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
        }

        [Fact]
        public void BinaryReadToleratesOlderDataAndReadsTheThumbnailAsText()
        {
            var settings = new RenderOutputSettings.Settings.RenderOutputSettings { OverwriteExistingOutput = true };
            var context = new StreamingContext(StreamingContextStates.All);
            var written = new SerializationInfo(typeof(RenderOutputSettings.Settings.RenderOutputSettings), new FormatterConverter());
            // Fills the SerializationInfo the same way the binary formatter would when writing.
            settings.GetObjectData(written, context);

            var older = new SerializationInfo(typeof(RenderOutputSettings.Settings.RenderOutputSettings), new FormatterConverter());
            // Copies every entry except TilingStrategy and OverwriteExistingOutput, and writes
            // ThumbnailResolution as the text "320,180".
            foreach (var entry in written)
            {
                if (entry.Name == "ThumbnailResolution")
                {
                    older.AddValue(entry.Name, "320,180");
                }
                else if (entry.Name != "TilingStrategy" && entry.Name != "OverwriteExistingOutput")
                {
                    older.AddValue(entry.Name, entry.Value, entry.ObjectType);
                }
            }

            var read = new OlderData(older, context);
            // The reader accepts the text form and parses "320,180" into (320, 180).
            Assert.Equal(new Int2(320, 180), read.ThumbnailResolution);
            Assert.Equal(TilingStrategy.Space, read.TilingStrategy);
            Assert.False(read.OverwriteExistingOutput);
            // Compare still holds although OverwriteExistingOutput now differs, because Compare
            // looks only at capture mode and sub-settings.
            Assert.True(read.Compare(settings));
        }

        [Fact]
        public void FixResolutionFitsTheAspectRatioIntoTheReferenceFrame()
        {
            var settings = new RenderOutputSettings.Settings.RenderOutputSettings();
            // The reference frame is 1920 x 1080; 16/9 fills it exactly.
            Assert.Equal(new Int2(1920, 1080), settings.FixResolution(16f / 9f));
            // At aspect 2, width is the limiting side: 1920 / 2 gives height 960.
            Assert.Equal(new Int2(1920, 960), settings.FixResolution(2f));
            // At aspect 1, height is the limiting side, giving 1080 x 1080.
            Assert.Equal(new Int2(1080, 1080), settings.FixResolution(1f));
            // 1920 / 1e6 is 0.00192, and the height is kept at no less than one pixel.
            Assert.Equal(new Int2(1920, 1), settings.FixResolution(1e6f));
        }
    }
}
