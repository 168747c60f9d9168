/*
 * Runs CalvaRa.exe under mono as a child process and talks to it over a duplex net.tcp channel on
 * localhost port 8080, recording every callback in a Recorder. Service is the "service" collection
 * fixture. Start retries until the service answers Test, Restart stops the process and starts it
 * again with a new client and Recorder, and Dispose stops it and deletes test folders. Recorder
 * guards all its lists with the Calls lock, since callbacks may arrive on several threads at once.
 * Parallel test runs are turned off for the assembly, so collections run one after another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using CalvaRa.Types;
using CalvaRa.WCFContracts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalvaRa.Tests
{
    // The test's own callback class: records what the service sends.
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class Recorder : CalvaRaCallBack
    {
        /// <summary>
        /// Each callback as one text line, in arrival order.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// Only NewVersion calls add here, so entry n matches the n-th NewVersion line in Calls.
        /// </summary>
        public readonly List<VersionInfo> Versions = new List<VersionInfo>();
        /// <summary>
        /// Task groups from every non-null TaskUpdate, guarded by the Calls lock like the other
        /// lists.
        /// </summary>
        public readonly List<TaskGroup> Tasks = new List<TaskGroup>();
        /// <summary>
        /// Counts every TaskUpdate, even those with no groups, and is raised with Interlocked
        /// because it is updated outside the lock.
        /// </summary>
        public int Updates;

        void Note(string call, VersionInfo version = null)
        {
            // Taking the lock around both adds keeps each NewVersion line paired with its
            // VersionInfo for readers.
            lock (Calls)
            {
                Calls.Add(call);
                if (version != null) Versions.Add(version);
            }
        }

        public bool Saw(string call)
        {
            lock (Calls) return Calls.Contains(call);
        }

        // Whether a task group sent so far holds a task with this action or error.
        public bool Reported(string text)
        {
            lock (Calls) return Tasks.Exists(g => g.TaskList.Values.Any(t => t.Action == text || t.ErrorDiscrip == text));
        }

        public void PleaseRegister() { Note("PleaseRegister"); }
        public void NewCurrentVersion(string group, VersionInfo version) { Note("NewCurrentVersion " + group + " " + version.versionName); }
        public void DontMonitor(string group) { Note("DontMonitor " + group); }
        public void RestartMonitor(string group) { Note("RestartMonitor " + group); }
        public void NewVersion(string group, VersionInfo version) { Note("NewVersion " + group + " " + version.versionName, version); }
        public void NewDiscription(string group, VersionInfo version) { Note("NewDiscription " + group + " " + version.versionName + " " + version.freeText); }
        public void SendNewUserVersion(string group, List<string> names) { Note("SendNewUserVersion " + group + " " + string.Join(",", names)); }
        public void NewVersionInformation(string group, List<VersionInfo> versions) { Note("NewVersionInformation " + group + " " + versions.Count); }
        public void TaskUpdate(TaskGroup[] groups)
        {
            Interlocked.Increment(ref Updates);
            // A null update is counted but adds nothing.
            if (groups == null) return;
            lock (Calls) Tasks.AddRange(groups);
        }
    }

    // Starts the built CalvaRa.exe under Mono as its users do, and connects duplex clients to it.
    public class Service : IDisposable
    {
        /// <summary>
        /// The service's data folder under the machine-wide application data folder;
        /// ServiceDebug.txt and the "gcalvara-*" folders are read there.
        /// </summary>
        public static readonly string DataRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CalvaRa", "CalvaRa");
        public Process Process;
        public Recorder Callback;
        public FolderTackContract Client;

        public Service()
        {
            Start();
        }

        public void Start()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // The path is quoted so a base directory with spaces stays one argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "--debug \"" + Path.Combine(dir, "CalvaRa.exe") + "\"");
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            // Standard input is redirected so that Stop can write a line to it.
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            Process = Process.Start(info);
            Process.OutputDataReceived += (s, e) => Log(e.Data);
            Process.ErrorDataReceived += (s, e) => Log(e.Data);
            // Both output streams go to service.log through Log as lines arrive.
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();
            // Tries every 250 ms until Test succeeds. Once i reaches 120 (about 30 seconds) or the
            // process has exited, the filter no longer matches and the last exception is thrown.
            for (int i = 0; ; i++)
            {
                try
                {
                    Connect();
                    // Making the channel does not contact the service, so Test is the call that
                    // shows it is listening.
                    Client.Test();
                    return;
                }
                catch (Exception) when (i < 120 && !Process.HasExited)
                {
                    Thread.Sleep(250);
                }
            }
        }

        static void Log(string line)
        {
            // DataRoot serves as a shared lock so lines from the output and error handlers do not
            // interleave in the log file.
            lock (DataRoot) File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "service.log"), line + "\n");
        }

        public FolderTackContract Connect()
        {
            // A new Recorder for each connection means callbacks seen before a Restart are gone
            // afterwards.
            Callback = new Recorder();
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            // Lets large answers such as full version lists be received.
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.SendTimeout = TimeSpan.FromSeconds(60);
            DuplexChannelFactory<FolderTackContract> factory = new DuplexChannelFactory<FolderTackContract>(
                new InstanceContext(Callback), binding, new EndpointAddress("net.tcp://localhost:8080/CalvaRa"));
            Client = factory.CreateChannel();
            return Client;
        }

        public void Stop()
        {
            if (!Process.HasExited)
            {
                // Writes an empty line to the service's input, then waits up to 10 seconds before
                // killing it.
                Process.StandardInput.WriteLine();
                if (!Process.WaitForExit(10000)) Process.Kill();
            }
            // Waiting again, without a timeout, also lets the output handlers finish.
            Process.WaitForExit();
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        /// <summary>
        /// The condition is checked before any sleep, so a condition that already holds returns at
        /// once. Otherwise it polls every 100 ms and fails the test with "timed out" after the
        /// given seconds, 30 by default.
        /// </summary>
        public static void WaitFor(Func<bool> done, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(100);
            }
        }

        // Stops the service and removes the test groups and their folders.
        public void Dispose()
        {
            // Stops first so the service no longer holds the folders being deleted.
            Stop();
            foreach (string dir in Directory.GetDirectories(DataRoot, "gcalvara-*"))
                Directory.Delete(dir, true);
            foreach (string dir in Directory.GetDirectories(Path.GetTempPath(), "calvara-*"))
                Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// Every class marked [Collection("service")] gets this one Service, made before the first of
    /// their tests and disposed after the last.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<Service> { }
}
