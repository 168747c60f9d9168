/*
 * Checks through the service's client that file filters and exclusion rules decide which files a
 * group's current version holds. Changing them takes files out or brings them back, and both
 * settings must survive a service restart. Classes in the "service" collection share one running
 * Service and do not run in parallel with each other, so each test makes its own uniquely named
 * group and polls with Service.WaitFor instead of relying on timing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CalvaRa.ExclusionRules;
using CalvaRa.Types;
using Xunit;

namespace CalvaRa.Tests
{
    [Collection("service")]
    public class FilterTests
    {
        readonly Service service;

        public FilterTests(Service service)
        {
            this.service = service;
        }

        /// <summary>
        /// Gets the external locations in the newest version. Its name is the last of
        /// GetMonitorGroupVersions, and Single throws unless exactly one VersionInfo has that name.
        /// </summary>
        List<string> Current(string name)
        {
            List<string> versions = service.Client.GetMonitorGroupVersions(name);
            VersionInfo last = service.Client.GetFullMonitorGroupVer(name).Single(v => v.versionName == versions.Last());
            return service.Client.GetFolderUnit(name, last).Select(f => f.externalLocation).ToList();
        }

        [Fact]
        public void FiltersKeepMatchingFilesOutAndAreKept()
        {
            string folder;
            string name = MonitorGroupTests.NewGroup(service, out folder);
            string log = Path.Combine(folder, "x.log");
            MonitorGroupTests.Write(log, "log");
            // x.log is recorded first, so adding the filter is seen to take out a file that is
            // already there.
            Service.WaitFor(() => Current(name).Contains(log));

            FilterChangeOb add = new FilterChangeOb();
            add.addFilfer.Add("*.log");
            add.addFilfer.Add("*.bak*.bak");
            service.Client.SetFilter(name, add);
            Service.WaitFor(() => !Current(name).Contains(log));
            Assert.Equal(new[] { "*.log", "*.bak*.bak" }, service.Client.GetFilters(name));
            MonitorGroupTests.Write(Path.Combine(folder, "y.log"), "log");
            MonitorGroupTests.Write(Path.Combine(folder, "z.bak"), "text");
            // z.bak is written after y.log, so once z.bak is in the version the service has had
            // y.log's change too, and the absence of y.log shows the filter kept it out. z.bak
            // being recorded also shows that "*.bak*.bak" does not match a plain "z.bak".
            Service.WaitFor(() => Current(name).Contains(Path.Combine(folder, "z.bak")));
            Assert.DoesNotContain(Path.Combine(folder, "y.log"), Current(name));

            service.Restart();
            Service.WaitFor(() => service.Client.ready(name) == ReadyStates.READY);
            Assert.Equal(new[] { "*.log", "*.bak*.bak" }, service.Client.GetFilters(name));

            FilterChangeOb remove = new FilterChangeOb();
            remove.removeFilter.Add("*.log");
            remove.removeFilter.Add("*.bak*.bak");
            service.Client.SetFilter(name, remove);
            // y.log was created while the filter held, yet it comes back, so removing a filter
            // brings in files it kept out, not only the ones it took out.
            Service.WaitFor(() => Current(name).Contains(log) && Current(name).Contains(Path.Combine(folder, "y.log")));
            Assert.Empty(service.Client.GetFilters(name));
        }

        [Fact]
        public void ExclusionRulesKeepProgramFilesOutWhileActive()
        {
            string folder;
            string name = MonitorGroupTests.NewGroup(service, out folder);
            Options options = service.Client.GetOptions(name);
            // A new group starts with six exclusion rules, all active.
            Assert.Equal(6, options.proper.Count);
            Assert.All(options.proper, p => Assert.True(p.active));

            string lockFile = Path.Combine(folder, "~$report.docx");
            MonitorGroupTests.Write(lockFile, "lock");
            MonitorGroupTests.Write(Path.Combine(folder, "report.docx"), "doc");
            Service.WaitFor(() => Current(name).Contains(Path.Combine(folder, "report.docx")));
            Assert.DoesNotContain(lockFile, Current(name));

            GuiInfoMGProperties word = options.proper.Single(p => p.Name == "Microsoft Word");
            word.active = false;
            // Only the changed rule is sent. A new ~$ file is recorded afterwards, which shows the
            // Word rule is what kept such files out.
            service.Client.OptionChanges(name, new Options { proper = new List<GuiInfoMGProperties> { word } });
            string other = Path.Combine(folder, "~$other.docx");
            MonitorGroupTests.Write(other, "lock");
            Service.WaitFor(() => Current(name).Contains(other));

            service.Restart();
            Service.WaitFor(() => service.Client.ready(name) == ReadyStates.READY);
            Assert.False(service.Client.GetOptions(name).proper.Single(p => p.Name == "Microsoft Word").active);
        }

        [Fact]
        public void NewGroupOptionsApplyFromTheFirstVersion()
        {
            string folder = MonitorGroupTests.NewFolder();
            MonitorGroupTests.Write(Path.Combine(folder, ".hidden"), "hidden");
            MonitorGroupTests.Write(Path.Combine(folder, "~$a.docx"), "lock");
            string name = "g" + Path.GetFileName(folder);
            // Rule 5 is switched off when the group is created. The asserts show that files with a
            // leading dot are then recorded from version 0 on, while the ~$ file stays out.
            Options options = new Options { proper = new List<GuiInfoMGProperties> { new GuiInfoMGProperties { ID = 5, active = false } } };
            service.Client.NewMonitorGroup(name, new List<string> { folder }, options);
            Service.WaitFor(() => service.Client.ready(name) == ReadyStates.READY);
            Assert.Contains(Path.Combine(folder, ".hidden"), Current(name));
            Assert.DoesNotContain(Path.Combine(folder, "~$a.docx"), Current(name));
            Assert.False(service.Client.GetOptions(name).proper.Single(p => p.ID == 5).active);
            MonitorGroupTests.Write(Path.Combine(folder, ".later"), "hidden");
            Service.WaitFor(() => Current(name).Contains(Path.Combine(folder, ".later")));
        }
    }
}
