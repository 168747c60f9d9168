/*
 * Tests version history and restore: the list of versions with their changes and file lists, and
 * setVersion putting files back. It also covers a new write after a restore making a branch
 * version, the cases where the service refuses, and copying a file or a whole version elsewhere.
 * ThreeVersions builds the common layout on a new group, waiting for each NewVersion callback so
 * each step becomes its own version. Results are checked both through client calls and through
 * what the Recorder has collected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CalvaRa.Types;
using Xunit;

namespace CalvaRa.Tests
{
    [Collection("service")]
    public class VersionTests
    {
        readonly Service service;

        public VersionTests(Service service)
        {
            this.service = service;
        }

        // A group with versions 0 (a.txt "first", sub/b.txt "second"), 1 (a.txt "changed"),
        // 2 (c.txt "third" added) and 3 (sub/b.txt deleted).
        string ThreeVersions(out string folder)
        {
            string name = MonitorGroupTests.NewGroup(service, out folder);
            MonitorGroupTests.Write(Path.Combine(folder, "a.txt"), "changed");
            Service.WaitFor(() => service.Callback.Saw("NewVersion " + name + " 1"));
            MonitorGroupTests.Write(Path.Combine(folder, "c.txt"), "third");
            // Each wait keeps the next change out of the version before it, so the numbers match
            // the list above.
            Service.WaitFor(() => service.Callback.Saw("NewVersion " + name + " 2"));
            File.Delete(Path.Combine(folder, "sub", "b.txt"));
            Service.WaitFor(() => service.Callback.Saw("NewVersion " + name + " 3"));
            return name;
        }

        VersionInfo Version(string name, string version)
        {
            // Single throws unless exactly one version has that name, so a wrong name fails here
            // instead of returning null.
            return service.Client.GetFullMonitorGroupVer(name).Single(v => v.versionName == version);
        }

        [Fact]
        public void VersionsCarryTheirChanges()
        {
            string folder;
            string name = ThreeVersions(out folder);
            List<VersionInfo> versions = service.Client.GetFullMonitorGroupVer(name);
            Assert.Equal(new[] { "0", "1", "2", "3" }, versions.Select(v => v.versionName));
            // Dates may be equal, as both versions can fall within the same clock tick.
            Assert.True(versions[1].date >= versions[0].date);
            Assert.Contains(versions[1].changesInVersion, c => c.change == ChangeType.Change && c.externalLocation == Path.Combine(folder, "a.txt"));
            Assert.Contains(versions[2].changesInVersion, c => c.change == ChangeType.Add && c.externalLocation == Path.Combine(folder, "c.txt"));
            Assert.Contains(versions[3].changesInVersion, c => c.change == ChangeType.Delete && c.externalLocation == Path.Combine(folder, "sub", "b.txt"));
            Assert.Equal("3", service.Client.GetCurrentVersion(name));

            // The file list as of version 0 still has sub/b.txt and does not yet have c.txt.
            string[] inZero = service.Client.GetFolderUnit(name, versions[0]).Select(f => f.externalLocation).ToArray();
            Assert.Contains(Path.Combine(folder, "sub", "b.txt"), inZero);
            Assert.DoesNotContain(Path.Combine(folder, "c.txt"), inZero);
            IList<ChangeInstruction> history = service.Client.GetFolderUnitInfo(name, versions[3], Path.Combine(folder, "a.txt"));
            // Only versions 0 and 1 changed a.txt, so its history has two entries even when asked
            // from version 3.
            Assert.Equal(new[] { "0", "1" }, history.Select(c => c.folderUnit.firstMGVersion));
        }

        [Fact]
        public void SetVersionPutsTheFilesBackAndBranches()
        {
            string folder;
            string name = ThreeVersions(out folder);
            Assert.True(service.Client.setVersion(name, "1"));
            // setVersion's result comes before the files are certain to be back, so the test waits
            // for the callback before reading them.
            Service.WaitFor(() => service.Callback.Saw("NewCurrentVersion " + name + " 1"));
            Assert.Equal("changed", File.ReadAllText(Path.Combine(folder, "a.txt")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(folder, "sub", "b.txt")));
            // c.txt was added in version 2, so going back to 1 removes it while sub/b.txt returns.
            Assert.False(File.Exists(Path.Combine(folder, "c.txt")));
            Assert.Equal("1", service.Client.GetCurrentVersion(name));

            service.Client.AddUserVersionForVersion(name, "1", new List<string> { "Fix" }, false);
            MonitorGroupTests.Write(Path.Combine(folder, "a.txt"), "branch");
            // With version 1 current rather than the latest, a write makes the branch version
            // "1.1" instead of "4".
            Service.WaitFor(() => service.Callback.Saw("NewVersion " + name + " 1.1"));
            // Fix starts at version 1, so the first version after it, "1.1", is Fix.1.
            Assert.Equal(new[] { "Fix.1" }, service.Client.GetUserVersionForVersion(name, "1.1"));
            Assert.True(service.Client.setVersion(name, "0"));
            Service.WaitFor(() => File.ReadAllText(Path.Combine(folder, "a.txt")) == "first");

            // Files a filter keeps out, still in place, are left as they are, with no wait for them.
            FilterChangeOb filter = new FilterChangeOb();
            filter.addFilfer.Add("*.txt");
            service.Client.SetFilter(name, filter);
            // The filter takes effect asynchronously, so the test waits until the current version
            // lists no .txt file at all.
            Service.WaitFor(() => !service.Client.GetFolderUnit(name, Version(name, service.Client.GetCurrentVersion(name))).Any(f => f.externalLocation.EndsWith(".txt")));
            Stopwatch watch = Stopwatch.StartNew();
            Assert.True(service.Client.setVersion(name, "1"));
            // With every .txt filtered out, the restore must not wait for those files, so it has
            // to return within 10 seconds.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), watch.Elapsed.ToString());
            // The filtered file keeps its content from version 0 rather than being set to version
            // 1's.
            Assert.Equal("first", File.ReadAllText(Path.Combine(folder, "a.txt")));
        }

        [Fact]
        public void SetVersionRefusals()
        {
            string folder;
            string name = ThreeVersions(out folder);
            // No version "9" exists, so the call fails and the current version stays "3".
            Assert.False(service.Client.setVersion(name, "9"));
            Assert.Equal("3", service.Client.GetCurrentVersion(name));

            // A monitored folder removed with its parent, and made again where nothing watches it, is in the way.
            string parent = MonitorGroupTests.NewFolder();
            string inner = Path.Combine(parent, "inner");
            Directory.CreateDirectory(inner);
            MonitorGroupTests.Write(Path.Combine(inner, "x.txt"), "x");
            string innerName = "g" + Path.GetFileName(parent);
            service.Client.NewMonitorGroup(innerName, new List<string> { inner }, null);
            Service.WaitFor(() => service.Client.ready(innerName) == ReadyStates.READY);
            service.Client.GetMonitorGroupVersions(innerName);
            Directory.Delete(inner, true);
            VersionInfo removed = null;
            // The assignment inside the condition keeps the version whose changes delete inner.
            Service.WaitFor(() => (removed = Removed(inner)) != null);
            Directory.Delete(parent, true);
            // inner now exists again, but nothing is watching it.
            Directory.CreateDirectory(inner);
            Assert.False(service.Client.setVersion(innerName, "0"));
            // The refused restore leaves the group on the version that recorded the deletion.
            Assert.Equal(removed.versionName, service.Client.GetCurrentVersion(innerName));
            Service.WaitFor(() => service.Callback.Reported("Can not perform because " + inner + " allready exist"));

            service.Client.StopMonitoringGroup(name);
            Service.WaitFor(() => service.Callback.Saw("DontMonitor " + name));
            // A group no longer monitored refuses setVersion, and c.txt still being there shows
            // nothing was restored.
            Assert.False(service.Client.setVersion(name, "0"));
            Assert.True(File.Exists(Path.Combine(folder, "c.txt")));
        }

        VersionInfo Removed(string location)
        {
            // Reads under the Calls lock, and returns null until a matching NewVersion has
            // arrived, which keeps WaitFor polling.
            lock (service.Callback.Calls)
                return service.Callback.Versions.Find(v => v.changesInVersion.Any(c => c.change == ChangeType.Delete && c.externalLocation == location));
        }

        [Fact]
        public void UseCopyAndCopyVersion()
        {
            string folder;
            string name = ThreeVersions(out folder);
            string a = Path.Combine(folder, "a.txt");
            string target = MonitorGroupTests.NewFolder();

            // Each case gets its own error: a missing target folder, a file not in the version and
            // a version the group lacks.
            Assert.Equal(Errors.None, service.Client.CopyFolderUnit(name, Version(name, "0"), a, Path.Combine(target, "old-a.txt")));
            Assert.Equal("first", File.ReadAllText(Path.Combine(target, "old-a.txt")));
            Assert.Equal(Errors.LocationNotFound, service.Client.CopyFolderUnit(name, Version(name, "0"), a, Path.Combine(target, "no", "a.txt")));
            Assert.Equal(Errors.FileNotFound, service.Client.CopyFolderUnit(name, Version(name, "0"), Path.Combine(folder, "none.txt"), Path.Combine(target, "x.txt")));
            VersionInfo missing = new VersionInfo { versionName = "9" };
            Assert.Equal(Errors.VersionNotFound, service.Client.CopyFolderUnit(name, missing, a, Path.Combine(target, "x.txt")));

            Assert.Equal(Errors.None, service.Client.CopyVersion(name, "0", new Dictionary<string, string> { { folder, target } }));
            // A copied folder lands under the target by its own name.
            string copied = Path.Combine(target, Path.GetFileName(folder));
            Assert.Equal("first", File.ReadAllText(Path.Combine(copied, "a.txt")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(copied, "sub", "b.txt")));

            // Only a.txt is put back, so c.txt from the later version stays.
            service.Client.UseFolderUnit(name, Version(name, "0"), a);
            Service.WaitFor(() => File.ReadAllText(a) == "first");
            Assert.True(File.Exists(Path.Combine(folder, "c.txt")));

            // Of two locations whose names begin alike, only the one asked for is copied.
            string first = MonitorGroupTests.NewFolder();
            // The sibling's path begins with the first one's, as "X" and "X2" do.
            string sibling = first + "2";
            Directory.CreateDirectory(sibling);
            MonitorGroupTests.Write(Path.Combine(first, "f.txt"), "f");
            MonitorGroupTests.Write(Path.Combine(sibling, "s.txt"), "s");
            string pair = "g" + Path.GetFileName(first);
            service.Client.NewMonitorGroup(pair, new List<string> { first, sibling }, null);
            Service.WaitFor(() => service.Client.ready(pair) == ReadyStates.READY);
            string into = MonitorGroupTests.NewFolder();
            Assert.Equal(Errors.None, service.Client.CopyVersion(pair, "0", new Dictionary<string, string> { { first, into } }));
            // Only the asked-for folder appears under into, so the sibling was not copied along
            // with it.
            Assert.Equal(new[] { Path.Combine(into, Path.GetFileName(first)) }, Directory.GetDirectories(into));
        }
    }
}
