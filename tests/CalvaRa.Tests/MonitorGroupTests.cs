/*
 * Drives the running service through its client to check a monitor group's whole life: version "0"
 * at creation, new versions for edits, folders and renames, refused names and cleaned-up
 * locations, stop, restart and delete, reopening after a service restart, single-file groups, and
 * the task questions sent when a watched folder disappears. NewFolder, Write and NewGroup build
 * fixtures that other test classes reuse. Locations and Stored read back what a group holds,
 * through the client and straight from its store under Service.DataRoot. Every test makes fresh,
 * uniquely named folders, since all tests share one service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CalvaRa.Types;
using Xunit;

namespace CalvaRa.Tests
{
    [Collection("service")]
    public class MonitorGroupTests
    {
        readonly Service service;

        public MonitorGroupTests(Service service)
        {
            this.service = service;
        }

        public static string NewFolder()
        {
            // Names the folder "calvara-" plus eight hex digits of a new GUID, such as
            // "calvara-1a2b3c4d". The group name "g" plus that name, "gcalvara-1a2b3c4d", is then
            // unique in the shared service.
            string dir = Path.Combine(Path.GetTempPath(), "calvara-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Puts text into path in one step (a plain write is seen as two changes, and may become two versions).
        public static void Write(string path, string text)
        {
            string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            File.WriteAllText(temp, text);
            // File.Move throws when the target exists, so an existing file is swapped in with
            // File.Replace and a new one is moved into place.
            if (File.Exists(path))
                File.Replace(temp, path, null);
            else
                File.Move(temp, path);
        }

        // Creates a monitor group over one new folder holding a.txt and waits until it is ready.
        public static string NewGroup(Service service, out string folder)
        {
            // a.txt and sub/b.txt exist before the group is made, so both belong to version "0";
            // the assert on the versions shows that setting up made no further version.
            folder = NewFolder();
            Write(Path.Combine(folder, "a.txt"), "first");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            Write(Path.Combine(folder, "sub", "b.txt"), "second");
            string name = "g" + Path.GetFileName(folder);
            Assert.Equal(name, service.Client.NewMonitorGroup(name, new List<string> { folder }, null));
            Service.WaitFor(() => service.Client.ready(name) == ReadyStates.READY);
            Assert.Equal(new[] { "0" }, service.Client.GetMonitorGroupVersions(name));
            return name;
        }

        [Fact]
        public void NewGroupStoresVersionZero()
        {
            string folder;
            string name = NewGroup(service, out folder);
            // A group's store is a folder named after the group under Service.DataRoot, holding
            // files named after the group with these four extentions.
            string root = Path.Combine(Service.DataRoot, name);
            Assert.True(service.Client.MonitorGroupExist(name));
            Assert.Contains(name, service.Client.GetListOfMonitorGroup());
            Assert.Equal(new[] { folder }, service.Client.GetLocationsInMonitorGroup(name));
            Assert.Equal("0", service.Client.GetCurrentVersion(name));
            foreach (string extention in new[] { ".header", ".versionFile", ".versionList", ".cuStFi" })
                Assert.True(File.Exists(Path.Combine(root, name + extention)), extention);
            MonitorGroupInfo info = service.Client.GetAllMonitorGroupInfo().Find(i => i.name == name);
            Assert.True(info.monitoring);
            Assert.False(info.error);
            // The store is searched by content, not file name: finding "first" and "second" shows
            // that version 0 copied the files' contents.
            string[] stored = Directory.GetFiles(root, "*", SearchOption.AllDirectories);
            Assert.Contains(stored, f => File.ReadAllText(f) == "first");
            Assert.Contains(stored, f => File.ReadAllText(f) == "second");
        }

        [Fact]
        public void ChangesMakeNewVersions()
        {
            string folder;
            string name = NewGroup(service, out folder);
            Write(Path.Combine(folder, "a.txt"), "changed");
            // Each change is awaited before the next one, so each becomes its own version,
            // numbered 1, 2 and 3 in order.
            Service.WaitFor(() => service.Callback.Saw("NewVersion " + name + " 1"));
            Write(Path.Combine(folder, "c.txt"), "third");
            Service.WaitFor(() => service.Callback.Saw("NewVersion " + name + " 2"));
            File.Delete(Path.Combine(folder, "sub", "b.txt"));
            Service.WaitFor(() => service.Callback.Saw("NewVersion " + name + " 3"));
            Assert.Equal(new[] { "0", "1", "2", "3" }, service.Client.GetMonitorGroupVersions(name));
            string[] stored = Directory.GetFiles(Path.Combine(Service.DataRoot, name), "*", SearchOption.AllDirectories);
            Assert.Contains(stored, f => File.ReadAllText(f) == "changed");
            Assert.Contains(stored, f => File.ReadAllText(f) == "third");
        }

        [Fact]
        public void FoldersAndRenamesMakeNewVersions()
        {
            string folder;
            string name = NewGroup(service, out folder);
            Directory.CreateDirectory(Path.Combine(folder, "new"));
            Write(Path.Combine(folder, "new", "d.txt"), "fourth");
            Service.WaitFor(() => Stored(name).Contains("fourth"));
            File.Move(Path.Combine(folder, "a.txt"), Path.Combine(folder, "moved.txt"));
            Directory.Delete(Path.Combine(folder, "sub"), true);
            // The move and the recursive delete must both show in the current version: the file
            // appears under its new location, and the deleted folder's file is gone.
            Service.WaitFor(() => Locations(name).Contains(Path.Combine(folder, "moved.txt")) && !Locations(name).Contains(Path.Combine(folder, "sub")));
            List<string> now = Locations(name);
            Assert.Contains(Path.Combine(folder, "new", "d.txt"), now);
            Assert.DoesNotContain(Path.Combine(folder, "a.txt"), now);
            Assert.DoesNotContain(Path.Combine(folder, "sub", "b.txt"), now);
        }

        // The external locations of the current version's files and folders.
        public List<string> Locations(string name)
        {
            List<string> versions = service.Client.GetMonitorGroupVersions(name);
            // Works like FilterTests.Current, but uses Find, which yields null instead of throwing
            // when no VersionInfo has the last name.
            VersionInfo last = service.Client.GetFullMonitorGroupVer(name).Find(v => v.versionName == versions[versions.Count - 1]);
            return new List<FolderUnit>(service.Client.GetFolderUnit(name, last)).ConvertAll(f => f.externalLocation);
        }

        public static List<string> Stored(string name)
        {
            // Returns the contents of every file under the group's Stor folder, so tests can check
            // what was stored without knowing how store files are named.
            return new List<string>(Directory.GetFiles(Path.Combine(Service.DataRoot, name, "Stor"), "*", SearchOption.AllDirectories)).ConvertAll(File.ReadAllText);
        }

        [Fact]
        public void NewGroupRefusesBadNamesAndReportsFixedLocations()
        {
            string folder;
            string name = NewGroup(service, out folder);
            // Refused calls return null: a name already in use, a name with a separator, and no
            // name at all. Each reason comes back as a report text through the callback.
            Assert.Null(service.Client.NewMonitorGroup(name, new List<string> { folder }, null));
            Assert.Null(service.Client.NewMonitorGroup("a/b", new List<string> { folder }, null));
            Assert.Null(service.Client.NewMonitorGroup(null, new List<string> { folder }, null));
            Service.WaitFor(() => service.Callback.Reported("The name " + name + " is allready in use") && service.Callback.Reported("No name sent")
                && service.Callback.Reported("The name a/b cannot be used as a folder name"));

            string other = NewFolder();
            string inner = Path.Combine(other, "in");
            Directory.CreateDirectory(inner);
            string sibling = other + "2";
            Directory.CreateDirectory(sibling);
            string second = "g" + Path.GetFileName(other);
            // Of the four locations, the second copy of other is dropped, and inner is removed
            // because it lies inside other. sibling is kept although its path begins with other's
            // path text, so nesting goes by folder, not by string prefix. The result is {other,
            // sibling}, in the given order.
            Assert.Equal(second, service.Client.NewMonitorGroup(second, new List<string> { other, other, inner, sibling }, null));
            Service.WaitFor(() => service.Client.ready(second) == ReadyStates.READY);
            Assert.Equal(new[] { other, sibling }, service.Client.GetLocationsInMonitorGroup(second));
            Service.WaitFor(() => service.Callback.Reported("Removed " + inner) && service.Callback.Reported(other + " was added multiple tiles"));
        }

        [Fact]
        public void StopRestartAndDelete()
        {
            string folder;
            string name = NewGroup(service, out folder);
            service.Client.StopMonitoringGroup(name);
            Service.WaitFor(() => service.Callback.Saw("DontMonitor " + name));
            Assert.True(service.Client.DontMonitor(name));
            Write(Path.Combine(folder, "while-stopped.txt"), "stopped");
            // Nothing signals that a change was ignored, so the test waits two seconds and checks
            // that no version was added.
            Thread.Sleep(2000);
            Assert.Equal(new[] { "0" }, service.Client.GetMonitorGroupVersions(name));

            service.Client.RestartMonitoringGroup(name);
            Service.WaitFor(() => service.Callback.Saw("RestartMonitor " + name));
            // The file written while the group was stopped is stored after the restart, so
            // restarting catches up on changes made in the meantime.
            Service.WaitFor(() => Stored(name).Contains("stopped"));
            Assert.False(service.Client.DontMonitor(name));
            Write(Path.Combine(folder, "after.txt"), "after");
            Service.WaitFor(() => Stored(name).Contains("after"));

            service.Client.DeleteMonitoringGroup(name);
            // Deleting removes the whole store folder; after that the group is neither known nor
            // listed.
            Service.WaitFor(() => !Directory.Exists(Path.Combine(Service.DataRoot, name)));
            Assert.False(service.Client.MonitorGroupExist(name));
            Assert.DoesNotContain(name, service.Client.GetListOfMonitorGroup());
        }

        [Fact]
        public void RestartedServiceReopensGroupsAndRecordsChangesMeanwhile()
        {
            string folder;
            string name = NewGroup(service, out folder);
            string gone;
            string emptied = NewGroup(service, out gone);
            // Deleting a group's only location still makes version 1, and the group stays listed
            // through the restarts.
            Directory.Delete(gone, true);
            Service.WaitFor(() => service.Callback.Saw("NewVersion " + emptied + " 1"));
            service.Restart();
            Write(Path.Combine(folder, "a.txt"), "while down");
            service.Restart();
            Service.WaitFor(() => service.Client.ready(name) == ReadyStates.READY);
            // Exactly one new version holds the change made between the restarts, and a later
            // write makes version 2, so watching has resumed.
            Assert.Equal(new[] { "0", "1" }, service.Client.GetMonitorGroupVersions(name));
            Assert.Contains("while down", Stored(name));
            Assert.Contains(emptied, service.Client.GetListOfMonitorGroup());
            Write(Path.Combine(folder, "c.txt"), "watched again");
            Service.WaitFor(() => service.Callback.Saw("NewVersion " + name + " 2"));

            // A group over two locations: both are read back at start, and a file added to the first while down is found.
            string first = NewFolder(), second = NewFolder();
            Write(Path.Combine(first, "f.txt"), "f");
            Write(Path.Combine(second, "s.txt"), "s");
            string two = "g" + Path.GetFileName(first);
            service.Client.NewMonitorGroup(two, new List<string> { first, second }, null);
            Service.WaitFor(() => service.Client.ready(two) == ReadyStates.READY);
            service.Stop();
            Write(Path.Combine(first, "new.txt"), "added while down");
            service.Start();
            Service.WaitFor(() => service.Client.ready(two) == ReadyStates.READY);
            // Locations come back in the order given at creation.
            Assert.Equal(new[] { first, second }, service.Client.GetLocationsInMonitorGroup(two));
            Service.WaitFor(() => service.Client.GetMonitorGroupVersions(two).Contains("1"));
            Assert.Contains("added while down", Stored(two));

            // Deleted at once, while the start may still be writing version 1: the service goes on and the store stays gone.
            service.Client.DeleteMonitoringGroup(two);
            Service.WaitFor(() => !service.Client.MonitorGroupExist(two));
            Thread.Sleep(2000);
            Assert.False(service.Process.HasExited);
            Assert.False(Directory.Exists(Path.Combine(Service.DataRoot, two)));
            Assert.Equal(ReadyStates.READY, service.Client.ready(name));
        }

        [Fact]
        public void SingleFileGroupRecordsTheFileMadeAgain()
        {
            string folder = NewFolder();
            string file = Path.Combine(folder, "one.txt");
            Write(file, "one");
            // "-1" in the store path: the search for a free store name once cut the path there.
            string name = "g" + Path.GetFileName(folder) + "-1";
            service.Client.NewMonitorGroup(name, new List<string> { file }, null);
            Service.WaitFor(() => service.Client.ready(name) == ReadyStates.READY);
            Assert.Equal(new[] { "0" }, service.Client.GetMonitorGroupVersions(name));
            // The location is the file itself: deleting it makes version 1, making it again makes
            // version 2, and later edits are still stored.
            File.Delete(file);
            Service.WaitFor(() => service.Client.GetMonitorGroupVersions(name).Contains("1"));
            Write(file, "made again");
            Service.WaitFor(() => service.Client.GetMonitorGroupVersions(name).Contains("2"));
            Assert.Equal(new[] { "0", "1", "2" }, service.Client.GetMonitorGroupVersions(name));
            Assert.Contains(file, Locations(name));
            Assert.Contains("made again", Stored(name));
            Write(file, "edited");
            Service.WaitFor(() => Stored(name).Contains("edited"));
        }

        [Fact]
        public void TaskAnswerRunsTheChosenCaller()
        {
            string folder;
            string name = NewGroup(service, out folder);
            Directory.Delete(folder, true);
            // With its folder gone, the service asks in a task update whether to stop tracking the
            // group. Answering with that caller's number stops the group just as
            // StopMonitoringGroup does.
            Service.WaitFor(() => StopTracking(name) != null);
            service.Client.TaskAnswer(StopTracking(name).CallerNumber);
            Service.WaitFor(() => service.Callback.Saw("DontMonitor " + name));
            Assert.True(service.Client.DontMonitor(name));
        }

        // The caller, sent in a task update, that stops tracking a group whose location is gone.
        TaskCaller StopTracking(string name)
        {
            // The tests lock Calls whenever they read or clear Tasks, which the callback fills
            // while the test runs; groups without callers are skipped.
            lock (service.Callback.Calls)
                return service.Callback.Tasks.Where(g => g.caller != null).SelectMany(g => g.caller).FirstOrDefault(c => c.text == "Stop tracking " + name);
        }

        [Fact]
        public void OpenQuestionKeepsOneTaskUpdateLoop()
        {
            string folder;
            string name = NewGroup(service, out folder);
            string gone;
            string asking = NewGroup(service, out gone);
            Directory.Delete(gone, true);
            Service.WaitFor(() => StopTracking(asking) != null);
            // Ten edits to a.txt, each awaited until version i exists, keep the service busy while
            // the question about the other group stays open. The lambda reads i while WaitFor
            // runs, before the loop moves on.
            for (int i = 1; i <= 10; i++)
            {
                Write(Path.Combine(folder, "a.txt"), "edit " + i);
                Service.WaitFor(() => service.Client.GetMonitorGroupVersions(name).Contains(i.ToString()));
            }
            lock (service.Callback.Calls) service.Callback.Tasks.Clear();
            // Updates are counted from here over ten seconds. One loop every two seconds gives
            // about five, and the range 3 to 7 allows for timing, while a second loop would push
            // the count near ten.
            int before = service.Callback.Updates;
            Thread.Sleep(10000);
            // One loop sends the open groups every 2 s.
            Assert.InRange(service.Callback.Updates - before, 3, 7);
            // Tasks was cleared, so finding the caller again shows the open question is being
            // re-sent.
            Assert.NotNull(StopTracking(asking));
            service.Client.TaskAnswer(StopTracking(asking).CallerNumber);
            Service.WaitFor(() => service.Callback.Saw("DontMonitor " + asking));
        }

        [Fact]
        public void DeleteNewMonitorGroupDropsTheGroup()
        {
            string folder = NewFolder();
            string name = "g" + Path.GetFileName(folder);
            service.Client.NewMonitorGroup(name, new List<string> { folder }, null);
            // The group is dropped at once, before it is ready; afterwards it is not listed and
            // ready reports FAILED.
            service.Client.DeleteNewMonitorGroup(name);
            Assert.DoesNotContain(name, service.Client.GetListOfMonitorGroup());
            Assert.Equal(ReadyStates.FAILED, service.Client.ready(name));
        }
    }
}
