/*
 * Tests the per-version notes kept by the running service: free text, program info pairs and
 * user-version labels, all set and read through the shared fixture's client. Each test builds its
 * own group with numbered versions by rewriting a.txt. It waits for the matching callback before
 * it sets notes, and often restarts the service to check that the values come back from storage.
 * Callback lists are read under the Recorder's Calls lock because the service adds to them on
 * other threads.
 */
using System.Collections.Generic;
using System.IO;
using CalvaRa.Types;
using Xunit;

namespace CalvaRa.Tests
{
    [Collection("service")]
    public class NotesTests
    {
        /// <summary>
        /// Shared with every class in the "service" collection, so all these tests talk to one
        /// service process and each test keeps apart by making its own group.
        /// </summary>
        readonly Service service;

        public NotesTests(Service service)
        {
            this.service = service;
        }

        // Makes versions "1" to "count" by changing a.txt.
        string GroupWithVersions(int count, out string folder)
        {
            string name = MonitorGroupTests.NewGroup(service, out folder);
            // Waiting for each NewVersion before the next write gives one version per change, so
            // with count 3 the group ends with versions "0" to "3".
            for (int i = 1; i <= count; i++)
            {
                MonitorGroupTests.Write(Path.Combine(folder, "a.txt"), "change " + i);
                Service.WaitFor(() => service.Callback.Saw("NewVersion " + name + " " + i));
            }
            return name;
        }

        VersionInfo Full(string name, string version)
        {
            // Find returns null when no version has that name, so a caller reading a field of the
            // result would throw.
            return service.Client.GetFullMonitorGroupVer(name).Find(v => v.versionName == version);
        }

        // NewVersionInformation for the group, whatever its number of versions.
        bool SawInformation(string name)
        {
            // Matched by prefix because the recorded line ends with the number of versions sent,
            // which these tests do not fix.
            lock (service.Callback.Calls) return service.Callback.Calls.Exists(c => c.StartsWith("NewVersionInformation " + name + " "));
        }

        void Restart(string name)
        {
            service.Restart();
            // Asserts made right after a restart wait for this state so that they read what the
            // service reloaded, not a group still loading.
            Service.WaitFor(() => service.Client.ready(name) == ReadyStates.READY);
        }

        [Fact]
        public void FreeTextIsKeptShownAndAnnounced()
        {
            string folder;
            string name = GroupWithVersions(1, out folder);
            service.Client.SetFreeTextForVersion(name, "1", "my note");
            Service.WaitFor(() => service.Callback.Saw("NewDiscription " + name + " 1 my note"));
            // After the restart the text can only come from what the service stored.
            Restart(name);
            Assert.Equal("my note", service.Client.GetFreeTextForVersion(name, "1"));
            // Version "0" never had text set, so the answer is null rather than an empty string.
            Assert.Null(service.Client.GetFreeTextForVersion(name, "0"));
            Assert.Equal("my note", Full(name, "1").freeText);
        }

        [Fact]
        public void ProgramInfoIsKeptPerVersion()
        {
            string folder;
            string name = GroupWithVersions(1, out folder);
            service.Client.SetProgramInfoForVersion(name, "1", "editor", "vim");
            service.Client.SetProgramInfoForVersion(name, "1", "os", "linux");
            // A second value for the same key replaces the first, so "editor" reads back as the
            // last one set.
            service.Client.SetProgramInfoForVersion(name, "1", "editor", "nano");
            Restart(name);
            Assert.Equal("nano", service.Client.GetProgramInfoForVersion(name, "1", "editor"));
            Assert.Equal("linux", service.Client.GetProgramInfoForVersion(name, "1", "os"));
            Assert.Null(service.Client.GetProgramInfoForVersion(name, "0", "editor"));
        }

        [Fact]
        public void UserVersionsLabelTheirVersions()
        {
            string folder;
            string name = GroupWithVersions(5, out folder);
            // Release starts at version 3 and Beta at version 1, so labels count from their own
            // start: at version 3 Release has no suffix and Beta is Beta.2 (3 minus 1), and at
            // version 5 they are Release.2 and Beta.4.
            service.Client.AddUserVersionForVersion(name, "3", new List<string> { "Release" }, false);
            Service.WaitFor(() => service.Callback.Saw("SendNewUserVersion " + name + " Release"));
            service.Client.AddUserVersionForVersion(name, "1", new List<string> { "Beta" }, true);
            Service.WaitFor(() => service.Callback.Saw("SendNewUserVersion " + name + " Beta"));
            Service.WaitFor(() => SawInformation(name));
            // Labels are listed in the order they were added, not by their start version.
            Assert.Equal(new[] { "Release", "Beta" }, service.Client.UserVersionList(name));
            // Version 0 comes before both starts, so it carries no labels and the answer is null.
            Assert.Null(service.Client.GetUserVersionForVersion(name, "0"));
            Assert.Equal(new[] { "Release", "Beta.2" }, service.Client.GetUserVersionForVersion(name, "3"));
            Assert.Equal(new[] { "Release.2", "Beta.4" }, service.Client.GetUserVersionForVersion(name, "5"));
            VersionInfo five = Full(name, "5");
            Assert.Equal(new[] { "Release.2", "Beta.4" }, five.userVersName);
            Assert.Equal(new[] { "Release", "Beta" }, five.userVersionsThatContain.ConvertAll(s => s.name));
            MonitorGroupTests.Write(Path.Combine(folder, "a.txt"), "change 6");
            Service.WaitFor(() => service.Callback.Saw("NewVersion " + name + " 6"));
            int six;
            // Recorder adds a VersionInfo only for NewVersion calls, so the position among
            // NewVersion lines is also the position in Versions.
            lock (service.Callback.Calls) six = service.Callback.Calls.FindAll(c => c.StartsWith("NewVersion ")).IndexOf("NewVersion " + name + " 6");
            // The new version 6 arrives already labelled, each count one more than at version 5.
            Assert.Equal(new[] { "Release.3", "Beta.5" }, service.Callback.Versions[six].userVersName);
        }

        [Fact]
        public void UserVersionsStopAndSurviveRestart()
        {
            string folder;
            string name = GroupWithVersions(5, out folder);
            // Both labels start together at version 1 and are listed in the order given.
            service.Client.AddUserVersionForVersion(name, "1", new List<string> { "Beta", "Release" }, false);
            service.Client.StopUserVersion(name, new List<string> { "Beta" }, "3", true, false);
            service.Client.StopUserVersion(name, new List<string> { "Release" }, "4", false, false);
            // Version 2 is one past the start, so both labels have suffix 1.
            Assert.Equal(new[] { "Beta.1", "Release.1" }, service.Client.GetUserVersionForVersion(name, "2"));
            // Beta was stopped at 3, so only Release still reaches version 4, as Release.3.
            Assert.Equal(new[] { "Release.3" }, service.Client.GetUserVersionForVersion(name, "4"));
            // Release was stopped at 4, so version 5 has no labels left.
            Assert.Null(service.Client.GetUserVersionForVersion(name, "5"));
            service.Client.RemoveStopUserVersion(name, "Release", "4");
            // Removing Release's stop lets it run on to version 5 with its count going on, as
            // Release.4.
            Assert.Equal(new[] { "Release.4" }, service.Client.GetUserVersionForVersion(name, "5"));

            UserVersionSet set = new UserVersionSet();
            set.AddUserVersion.Add("Final");
            set.LastUserVersions.Add("Release");
            set.RemoveStop.Add("Beta");
            // At version 3 this adds Final, makes 3 the last version for Release and lifts Beta's
            // stop. Version 5 then holds Beta.4 and Final.2, while Release ends at 3.
            service.Client.SetUserVersion(name, "3", set);
            Service.WaitFor(() => SawInformation(name));
            Restart(name);
            Assert.Equal(new[] { "Beta", "Release", "Final" }, service.Client.UserVersionList(name));
            Assert.Equal(new[] { "Beta.2", "Release.2", "Final" }, service.Client.GetUserVersionForVersion(name, "3"));
            Assert.Equal(new[] { "Beta.4", "Final.2" }, Full(name, "5").userVersName);
        }
    }
}
