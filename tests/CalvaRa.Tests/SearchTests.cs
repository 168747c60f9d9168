/*
 * Checks that DoSearch finds a word in the files of each version that held it, and that results
 * still come back after a restart. Results are reduced to a short string so a whole answer can be
 * compared at once.
 */
using System.IO;
using System.Linq;
using CalvaRa.Types;
using Xunit;

namespace CalvaRa.Tests
{
    [Collection("service")]
    public class SearchTests
    {
        readonly Service service;

        public SearchTests(Service service)
        {
            this.service = service;
        }

        // "version:file,file version:file" for what DoSearch finds of word in the group over folder.
        string Found(string name, string folder, string word)
        {
            // Each path loses the folder and its separator, so with folder "F" the file "F/c.txt"
            // becomes "c.txt". Names are sorted so the order the service lists files in does not
            // matter.
            return string.Join(" ", service.Client.DoSearch(name, word).Select(r =>
                r.version + ":" + string.Join(",", r.FileList.Select(f => f.Substring(folder.Length + 1)).OrderBy(f => f))));
        }

        [Fact]
        public void SearchFindsFilesInTheirVersions()
        {
            string folder;
            string name = MonitorGroupTests.NewGroup(service, out folder);
            MonitorGroupTests.Write(Path.Combine(folder, "c.txt"), "third words");
            Service.WaitFor(() => Found(name, folder, "third") == "1:c.txt");
            MonitorGroupTests.Write(Path.Combine(folder, "a.txt"), "changed words");
            Service.WaitFor(() => Found(name, folder, "changed") == "2:a.txt");

            // a.txt held "first" in versions 0 and 1 only, since version 2 rewrote it.
            Assert.Equal("0:a.txt 1:a.txt", Found(name, folder, "first"));
            Assert.Equal("1:c.txt 2:c.txt", Found(name, folder, "third"));
            // In version 2 both files hold "words", while in version 1 only c.txt does.
            Assert.Equal("1:c.txt 2:a.txt,c.txt", Found(name, folder, "words"));
            Assert.Equal("", Found(name, folder, "nowhere"));

            service.Restart();
            Service.WaitFor(() => service.Client.ready(name) == ReadyStates.READY);
            // The search after a restart must come from what the service stored.
            Assert.Equal("2:a.txt", Found(name, folder, "changed"));
        }
    }
}
