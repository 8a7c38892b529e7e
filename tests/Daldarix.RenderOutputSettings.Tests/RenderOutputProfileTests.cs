/*
 * xUnit tests for RenderOutputProfile cloning, comparison and binary round trip. They also cover
 * how RenderOutputProfileManager snapshots profiles on add, reports edits through IsModified, and
 * handles Restore, Reset, RemoveProfile and Clear.
 */
using System;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.RenderOutputSettings.Profile;
using Xunit;

namespace Daldarix.RenderOutputSettings.Tests
{
    public class RenderOutputProfileTests
    {
        [Fact]
        public void ProfilesCloneCompareRoundTripAndTheManagerTracksEdits()
        {
            var profile = new RenderOutputProfile();
            Assert.Equal("Render Profile", profile.Name);

            var sameId = (IRenderOutputProfile)profile.Clone(false);
            var newId = (IRenderOutputProfile)profile.Clone(true);
            Assert.Equal(profile.UniqueAndOrderedId, sameId.UniqueAndOrderedId);
            Assert.NotEqual(profile.UniqueAndOrderedId, newId.UniqueAndOrderedId);
            // Compare looks at content, not the id: the clone with a new id still matches.
            Assert.True(profile.Compare(newId));
            sameId.Settings.SizeSettings.ReferenceHeightPixels = 720;
            Assert.False(profile.Compare(sameId));
            // Editing the clone's height leaves the original at 1080, so the clone does not share
            // settings with it.
            Assert.Equal(1080u, profile.Settings.SizeSettings.ReferenceHeightPixels);

            // The profile read back through the helper on RenderOutputSettingsTests keeps its id
            // and content.
            var read = RenderOutputSettingsTests.BinaryRoundTrip(profile);
            Assert.Equal(profile.UniqueAndOrderedId, read.UniqueAndOrderedId);
            Assert.True(profile.Compare(read));

            var manager = new RenderOutputProfileManager();
            manager.AddProfile(profile);
            Assert.False(manager.IsModified(profile));
            profile.Name = "Final frames";
            Assert.True(manager.IsModified(profile));
            // Restore returns the snapshot taken at AddProfile, with the old name and the same id.
            var snapshot = manager.Restore(profile);
            Assert.Equal("Render Profile", snapshot.Name);
            Assert.Equal(profile.UniqueAndOrderedId, snapshot.UniqueAndOrderedId);
            // Reset takes new snapshots, so the renamed profile becomes the baseline.
            manager.Reset();
            Assert.False(manager.IsModified(profile));
            profile.Settings.SizeSettings.ReferenceWidthPixels = 640;
            Assert.True(manager.IsModified(profile));
            // Once removed, the profile is untracked and IsModified reports false.
            manager.RemoveProfile(profile);
            Assert.False(manager.IsModified(profile));
        }

        [Fact]
        public void ManagerIgnoresLockAndUntrackedProfilesResetsOneAndRestoresACopyOfTheStoredSnapshot()
        {
            var first = new RenderOutputProfile();
            var second = new RenderOutputProfile(RenderOutputCaptureMode.Animation);
            var manager = new RenderOutputProfileManager();
            manager.AddProfiles(new IRenderOutputProfile[] { first, second });

            // Only Locked changes here and IsModified stays false, so the lock does not count as
            // an edit.
            first.Locked = true;
            Assert.False(manager.IsModified(first));
            Assert.False(manager.IsModified(null));
            Assert.False(manager.IsModified(new RenderOutputProfile()));
            // Reset throws for an untracked profile, while IsModified on null or untracked
            // profiles just returns false.
            Assert.Throws<InvalidOperationException>(() => manager.Reset(new RenderOutputProfile()));

            first.Name = "A";
            second.Name = "B";
            // Reset with a profile snapshots only that profile, so second stays modified.
            manager.Reset(first);
            Assert.False(manager.IsModified(first));
            Assert.True(manager.IsModified(second));
            // Edits to a restored profile leave the snapshot that the next restore returns.
            manager.Restore(second).Name = "C";
            Assert.Equal("Render Profile", manager.Restore(second).Name);

            manager.Clear();
            Assert.False(manager.IsModified(second));
            // After Clear no snapshot is left, so Restore throws.
            Assert.Throws<InvalidOperationException>(() => manager.Restore(second));
        }
    }
}
