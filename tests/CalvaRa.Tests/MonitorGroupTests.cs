using System;
using System.Collections.Generic;
using System.IO;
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
            string dir = Path.Combine(Path.GetTempPath(), "calvara-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Creates a monitor group over one new folder holding a.txt and waits until it is ready.
        public static string NewGroup(Service service, out string folder)
        {
            folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "a.txt"), "first");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "second");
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
            string root = Path.Combine(Service.DataRoot, name);
            Assert.True(service.Client.MonitorGroupExist(name));
            Assert.Contains(name, service.Client.GetListOfMonitorGroup());
            Assert.Equal(new[] { folder }, service.Client.GetLocationsInMonitorGroup(name));
            Assert.Equal("0", service.Client.GetCurrentVersion(name));
            Assert.True(File.Exists(Path.Combine(root, name + ".hdr")) || Directory.GetFiles(root).Length >= 4);
            string[] stored = Directory.GetFiles(root, "*", SearchOption.AllDirectories);
            Assert.Contains(stored, f => File.ReadAllText(f) == "first");
            Assert.Contains(stored, f => File.ReadAllText(f) == "second");
        }

        [Fact]
        public void ChangesMakeNewVersions()
        {
            string folder;
            string name = NewGroup(service, out folder);
            File.WriteAllText(Path.Combine(folder, "a.txt"), "changed");
            Service.WaitFor(() => service.Callback.Saw("NewVersion " + name + " 1"));
            File.WriteAllText(Path.Combine(folder, "c.txt"), "third");
            Service.WaitFor(() => service.Callback.Saw("NewVersion " + name + " 2"));
            File.Delete(Path.Combine(folder, "sub", "b.txt"));
            Service.WaitFor(() => service.Callback.Saw("NewVersion " + name + " 3"));
            Assert.Equal(new[] { "0", "1", "2", "3" }, service.Client.GetMonitorGroupVersions(name));
            string[] stored = Directory.GetFiles(Path.Combine(Service.DataRoot, name), "*", SearchOption.AllDirectories);
            Assert.Contains(stored, f => File.ReadAllText(f) == "changed");
            Assert.Contains(stored, f => File.ReadAllText(f) == "third");
        }
    }
}
