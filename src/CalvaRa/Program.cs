/*
 * Starts the CalvaRa WCF service and keeps it running until a line is read from the console. The
 * other members print file-system watcher events and sleep in a loop.
 */
using System;
using System.ServiceModel;
using System.Threading;

using CalvaRa.Types;
using CalvaRa.Utilities;

using ZetaLongPaths;

namespace CalvaRa
{
    class Program
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void Main(string[] args)
        {
            try
            {
                // Logs the build number from Information, then creates a host for the CalvaRa
                // service type. No base addresses are given, so its endpoints come from the
                // application configuration.
                Util.DBug2("Program", "Starting CalvaRa build# " + (new global::CalvaRa.Info.Information()).Build);
                ServiceHost myServiceHost = new ServiceHost(typeof(CalvaRa));

                myServiceHost.Open();
                // Blocks the main thread so the service keeps listening until Enter is pressed,
                // after which Main returns.
                Console.ReadLine();
            }
            catch (Exception e)
            {
                // Any startup failure is logged through DBug2 before being thrown again.
                Util.DBug2("Program", e.ToString());
                throw e;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void setup()
        {
            // Watches a fixed folder and its subfolders and writes each create, delete, change and
            // rename event to the console through the handlers below.
            System.IO.FileSystemWatcher watcher = new System.IO.FileSystemWatcher(@"C:\Documents and Settings\jdoe\Desktop\test");
            watcher.Created += new System.IO.FileSystemEventHandler(created);
            watcher.Deleted += new System.IO.FileSystemEventHandler(deleted);
            watcher.Changed += new System.IO.FileSystemEventHandler(change);
            watcher.Renamed += new System.IO.RenamedEventHandler(renamed);
            watcher.EnableRaisingEvents = true;
            watcher.IncludeSubdirectories = true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void created(object sender, System.IO.FileSystemEventArgs e)
        {
            Console.Write("\nCreated " + e.FullPath);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void deleted(object sender, System.IO.FileSystemEventArgs e)
        {
            Console.Write("\nDeleted " + e.FullPath);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void change(object sender, System.IO.FileSystemEventArgs e)
        {
            Console.Write("\nChanged " + e.FullPath);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void renamed(object sender, System.IO.RenamedEventArgs e)
        {
            Console.Write("\nRenamed " + e.OldFullPath + "to" + e.FullPath);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void RunThread()
        {
            while (true)
            {
                // Sleeps in 500 ms steps forever, since the loop has no exit.
                System.Threading.Thread.Sleep(500);
            }
        }
    }
}
