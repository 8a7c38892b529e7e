/*
 * Tracks live render profiles against baseline snapshots so callers can tell whether a profile was
 * edited and roll it back. Each added profile is stored by reference inside a private wrapper,
 * paired with a clone that keeps its id. IsModified compares the live profile with that clone,
 * Reset takes the snapshots again from current state, and Restore hands back a copy of a snapshot.
 */
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Interfaces.RenderOutputSettings;

namespace Daldarix.RenderOutputSettings.Profile
{
    public class RenderOutputProfileManager
    {
        /// <summary>
        /// The wrapper has no Equals override, so dictionary keys match by wrapper identity. Every
        /// lookup instead scans the keys for the wrapped profile by reference, which makes lookups
        /// linear in the number of entries.
        /// </summary>
        private class ProfileEntry
        {
            public IRenderOutputProfile Profile { get; set; }
        }

        private readonly Dictionary<ProfileEntry, IRenderOutputProfile> _runtimeRenderProfilesToOriginalProfilesMapping = new Dictionary<ProfileEntry, IRenderOutputProfile>();

        public void AddProfiles(IEnumerable<IRenderOutputProfile> profiles)
        {
            foreach (var profile in profiles)
            {
                var entry = new ProfileEntry
                {
                    Profile = profile // Just reference, no need to clone
                };

                // Each call creates a new wrapper, so adding the same profile twice yields two
                // entries and later lookups find only the first.
                _runtimeRenderProfilesToOriginalProfilesMapping.Add(entry, (IRenderOutputProfile)profile.Clone(false));
            }
        }

        public void AddProfile(IRenderOutputProfile profile)
        {
            var entry = new ProfileEntry
            {
                Profile = profile // Just reference, no need to clone
            };

            _runtimeRenderProfilesToOriginalProfilesMapping.Add(entry, (IRenderOutputProfile)profile.Clone(false));
        }

        public void RemoveProfile(IRenderOutputProfile profile)
        {
            // Removes at most one entry, and an unknown profile is ignored.
            var entryToRemove = _runtimeRenderProfilesToOriginalProfilesMapping.Keys.FirstOrDefault(k => k.Profile == profile);
            if (entryToRemove != null)
            {
                _runtimeRenderProfilesToOriginalProfilesMapping.Remove(entryToRemove);
            }
        }

        public bool IsModified(IRenderOutputProfile profile)
        {
            if (profile == null)
            {
                return false;
            }

            var entry = _runtimeRenderProfilesToOriginalProfilesMapping.Keys.FirstOrDefault(k => k.Profile == profile);
            if (entry == null)
            {
                return false;
            }

            // Compare checks settings and name only, so toggling Locked alone does not count as a
            // modification.
            return !profile.Compare(_runtimeRenderProfilesToOriginalProfilesMapping[entry]);
        }

        public void Reset()
        {
            // Capture all current profiles (runtime references)
            var currentProfiles = new List<IRenderOutputProfile>(
                _runtimeRenderProfilesToOriginalProfilesMapping.Keys.Select(k => k.Profile)
            );

            // Clearing first drops no profile, because the captured list keeps each tracked one.
            // Each profile is re-added with a fresh snapshot of its current state as its new
            // baseline.
            _runtimeRenderProfilesToOriginalProfilesMapping.Clear();

            foreach (var profile in currentProfiles)
            {
                var entry = new ProfileEntry
                {
                    Profile = profile
                };

                _runtimeRenderProfilesToOriginalProfilesMapping.Add(entry, (IRenderOutputProfile)profile.Clone(false));
            }
        }

        public void Reset(IRenderOutputProfile renderOutputProfile)
        {
            // First throws InvalidOperationException when the profile was never added, unlike
            // IsModified and RemoveProfile, which tolerate that case.
            var entryToReset = _runtimeRenderProfilesToOriginalProfilesMapping.Keys.First(k => k.Profile == renderOutputProfile);
            _runtimeRenderProfilesToOriginalProfilesMapping[entryToReset] = (IRenderOutputProfile)renderOutputProfile.Clone(false);
        }

        /// <summary>
        /// Returns a copy of the stored snapshot (same id), so edits to the result leave the
        /// baseline as it was.
        /// </summary>
        public IRenderOutputProfile Restore(IRenderOutputProfile renderOutputProfile)
        {
            // As in Reset(profile), an unknown profile makes First throw.
            var entry = _runtimeRenderProfilesToOriginalProfilesMapping.Keys.First(k => k.Profile == renderOutputProfile);
            return (IRenderOutputProfile)_runtimeRenderProfilesToOriginalProfilesMapping[entry].Clone(false);
        }

        public void Clear()
        {
            _runtimeRenderProfilesToOriginalProfilesMapping.Clear();
        }
    }
}
