/*
 * Checks what the service reports about itself: build and release names, with the startup line it
 * writes to ServiceDebug.txt. Also checks that license calls leave it unlicensed and add no files
 * to the data folder. ShutdownTests makes its own Service outside the shared collection, because
 * its test ends that process.
 */
using System.IO;
using CalvaRa.Info;
using Xunit;

namespace CalvaRa.Tests
{
    [Collection("service")]
    public class ProgramTests
    {
        readonly Service service;

        public ProgramTests(Service service)
        {
            this.service = service;
        }

        [Fact]
        public void GetInfoAnswersBuildAndRelease()
        {
            Information info = service.Client.GetInfo();
            Assert.Equal("94", info.Build);
            Assert.Equal("Brandi", info.ReleaseName);
            // The debug file is read as UTF-16, matching the encoding the service writes it in.
            Assert.Contains("Starting CalvaRa build# 94", File.ReadAllText(Path.Combine(Service.DataRoot, "ServiceDebug.txt"), System.Text.Encoding.Unicode));
        }

        [Fact]
        public void LicenceStaysInForce()
        {
            Assert.False(service.Client.CheckLicense());
            string number = service.Client.GetProgramNumber();
            Assert.Equal(3, number.Split('-').Length);
            // Counted first so that the refused licenses can be seen to write no file.
            int files = Directory.GetFiles(Service.DataRoot).Length;
            Assert.False(service.Client.SetLicense("A7/3kf93/JD02m"));
            Assert.False(service.Client.SetLicense(""));
            Assert.Equal(files, Directory.GetFiles(Service.DataRoot).Length);
            Assert.False(service.Client.CheckLicense());
        }
    }

    public class ShutdownTests
    {
        [Fact]
        public void Erpdfi1EndsTheService()
        {
            Service service = new Service();
            service.Client.Test();
            service.Client.erpdfi1();
            // WaitForExit returns false if the process is still running after 20 seconds.
            Assert.True(service.Process.WaitForExit(20000));
        }
    }
}
