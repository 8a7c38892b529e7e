/*
 * Holds one named render output profile: a settings object, a name, a locked flag and a read-only
 * id built from elapsed ticks and a static counter. Setters raise change notifications only when
 * the value changes. The copy and serialization constructors set state directly. Clone(bool)
 * either keeps the source id, so the copy still stands for the same profile, or draws a fresh one.
 * Binary serialization round-trips all four values under the same keys in GetObjectData and the
 * serialization constructor.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.LocalizationResources.RenderingResources;

namespace Daldarix.RenderOutputSettings.Profile
{
    [Serializable]
    public class RenderOutputProfile : BindableObject, IRenderOutputProfile
    {
        #region Member Fields

        private IRenderOutputSettings _settings;
        private string _name;
        private bool _locked;

        #endregion

        #region Properties

        public IRenderOutputSettings Settings
        {
            get => _settings;
            set
            {
                // This is a reference check only, so assigning an equal but distinct settings
                // object still replaces the field and raises a notification.
                if (ReferenceEquals(value, _settings))
                {
                    return;
                }

                _settings = value;
                RaiseThisPropertyChanged(nameof(Settings));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (value == _name)
                {
                    return;
                }

                _name = value;
                RaiseThisPropertyChanged(nameof(Name));
            }
        }

        public bool Locked
        {
            get => _locked;
            set
            {
                if (value == _locked)
                {
                    return;
                }

                _locked = value;
                RaiseThisPropertyChanged(nameof(Locked));
            }
        }

        /// <summary>
        /// The initializer runs in every constructor before its body. Even the copy and
        /// serialization constructors therefore draw a new id and advance the counter before
        /// overwriting the property.
        /// </summary>
        public string UniqueAndOrderedId { get; } = GetUniqueAndOrderedId();

        #endregion

        #region Constructors

        public RenderOutputProfile()
        {
            Settings = new Settings.RenderOutputSettings();
            Name = RenderingOptionsResource.RO_RenderProfile;
            Locked = false;
        }

        public RenderOutputProfile(RenderOutputCaptureMode captureMode)
        {
            Settings = new Settings.RenderOutputSettings { CaptureMode = captureMode };
            Name = RenderingOptionsResource.RO_RenderProfile;
            Locked = false;
        }

        protected RenderOutputProfile(RenderOutputProfile copy, bool replaceGuid)
        {
            // Fields are set directly, so building the copy raises no change notifications. The
            // settings go through their own Clone, and the as-cast yields null if that returns
            // something other than IRenderOutputSettings.
            _settings = copy._settings.Clone() as IRenderOutputSettings;
            _name = string.Copy(copy._name);
            _locked = copy._locked;

            // Keeping the id lets a snapshot stand for the same profile, while replacing it gives
            // an independent profile.
            if (replaceGuid)
            {
                UniqueAndOrderedId = GetUniqueAndOrderedId();
            }
            else
            {
                UniqueAndOrderedId = copy.UniqueAndOrderedId;
            }
        }

        public object Clone(bool replaceGuid)
        {
            return new RenderOutputProfile(this, replaceGuid);
        }

        protected RenderOutputProfile(SerializationInfo serializationInfo, StreamingContext streamingContext)
        {
            Settings = serializationInfo.GetValue("Settings", typeof(Settings.RenderOutputSettings)) as IRenderOutputSettings;
            Name = serializationInfo.GetString("Name");
            Locked = serializationInfo.GetBoolean("Locked");
            UniqueAndOrderedId = serializationInfo.GetString("UniqueAndOrderedId");
        }

        #endregion

        #region Methods

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Settings", Settings);
            info.AddValue("Name", Name);
            info.AddValue("Locked", Locked);
            info.AddValue("UniqueAndOrderedId", UniqueAndOrderedId);
        }

        /// <summary>
        /// Only settings and name take part; Locked and the id are ignored, so copies differing in
        /// those still compare equal. A null other throws when its Settings is read.
        /// </summary>
        public bool Compare(IRenderOutputProfile other)
        {
            return Settings.Compare(other.Settings) &&
                   Name == other.Name;
        }

        public void UnhookHandlers()
        {
            UnHookAllHandlers();
            Settings.UnhookHandlers();
        }

        private static string GetUniqueAndOrderedId()
        {
            // The id is the elapsed 100-nanosecond ticks since a fixed static reference instant, a
            // dash, then the counter padded to at least four digits. For example, ticks 5000 with
            // counter 7 give "5000-0007", and past 9999 the counter simply gets more digits.
            return string.Format("{0}-{1:D4}", (DateTime.UtcNow - FirstSolidWorksRelease).Ticks, _uniquenessCounter++);
        }

        private static readonly DateTime FirstSolidWorksRelease = new DateTime(1995, 11, 1);
        private static uint _uniquenessCounter;
        #endregion
    }
}
