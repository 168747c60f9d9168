/*
 * Helpers for a versioned file store. Version counters convert to and from lowercase letter
 * strings, and stored names carry the version after their last dot. One overload of changesNeeded
 * turns two FolderUnitLists into Add, Delete, Change and Rename instructions, and the other merges
 * such instructions into a pending list. createInitialCopy walks each monitored location, names
 * every entry through Namer.change, copies files with Copy and records an Add instruction in both
 * tSP.Changes and tcsi.newChanges while holding a lock on each. Progress and errors from these
 * steps go to a TaskGroup, and DBug2 writes log lines to a text file under a shared lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalvaRa.Types;
using System.Reflection;
using System.Text;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Threading;
using ZetaLongPaths;

namespace CalvaRa.Utilities
{
    public static class Util
    {
        /// <summary>
        /// Result codes returned by fileCompare.
        /// </summary>
        public const int MATCH = 1;
        public const int FILE_NOT_FOUND = 2;
        public const int IO_EXCEPTION = 3;
        public const int NOT_MATCH = 0;
        /// <summary>
        /// Lets DBug2 calls in this process write to the log file one at a time.
        /// </summary>
        static object lockObject = new object();
        static AssemblyCompanyAttribute aca = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(typeof(Util).Assembly, typeof(AssemblyCompanyAttribute));
        static AssemblyProductAttribute apa = (AssemblyProductAttribute)Attribute.GetCustomAttribute(typeof(Util).Assembly, typeof(AssemblyProductAttribute));
        /// <summary>
        /// The log folder is the common application data folder, then the assembly's company and
        /// product names, with a trailing separator so a file name can be appended directly.
        /// </summary>
        static string LocOfFiles = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + aca.Company + Path.DirectorySeparatorChar + apa.Product + Path.DirectorySeparatorChar;
        /// <summary>
        /// The numeric base of the letter versions: 26 symbols, 'a' through 'z'.
        /// </summary>
        static double posDig = 26;

        /// <summary>
        /// Maps a counter to a bijective base-26 string, most significant letter first, where
        /// 0→"a", 25→"z", 26→"aa", 27→"ab", 52→"ba" and 702→"aaa". Each pass emits the leading
        /// letter and then strips it with getSetBefore, which drops x into the range of strings one
        /// letter shorter. The loop ends when x becomes -1. A negative input returns an empty
        /// string. getVersionLetter reverses the mapping.
        /// </summary>
        public static string getLetterVersion(int ver)
        {
            double x = ver;
            int digit;
            double amDig;
            StringBuilder sb = new StringBuilder();
            amDig = getAmOfDig(x);
            while (x >= 0)
            {
                // Leading letter of x. For x=52: amDig=2, the two-letter range begins at 26,
                // floor((52-26)/26)=1, so the letter is 'b'.
                digit = (int)(Math.Floor((x - getBeginOfSet(posDig, amDig)) / Math.Pow(posDig, amDig - 1)) % (posDig));
                digit = digit + 'a';
                sb.Append((char)digit);

                // For 52 this returns 0, which becomes the next letter 'a', giving "ba". For 25 it
                // returns -1, which ends the loop.
                x = getSetBefore(x);
                amDig = getAmOfDig(x);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Inverse of getLetterVersion. Each letter counts as 1..26 times its power of 26, and 1 is
        /// subtracted at the end. For "ba": 'a' gives 1*1 and 'b' gives 2*26, totalling 53, so the
        /// result is 52. An empty string gives -1. Letters are read relative to lowercase 'a'.
        /// </summary>
        public static int getVersionLetter(string let)
        {
            double total = 0;

            int digit;

            int totalVer = 0;

            for (int i = 0; i < let.Length; i++)
            {
                // Reads the string from its last character, so i is the power of 26 for that
                // position.
                digit = let[let.Length - 1 - i];
                digit = digit - 97;
                total += (digit + 1) * Math.Pow(posDig, i);

            }

            totalVer = (int)total - 1;

            return totalVer;
        }

        /// <summary>
        /// Counts how many letters the string for z needs. It keeps adding 26^index until the
        /// running sum passes z: 0..25 need 1 letter, 26..701 need 2, and 702..18277 need 3.
        /// </summary>
        private static int getAmOfDig(double z)
        {
            double amount = 0;
            double index = 0;
            while (z >= amount)
            {
                index++;
                amount += Math.Pow(posDig, index);
            }

            return (int)index;
        }

        /// <summary>
        /// Returns the first counter that has a letters: the sum of z^i for i from 1 to a-1. With
        /// z=26, a=1 gives 0, a=2 gives 26 and a=3 gives 702.
        /// </summary>
        private static double getBeginOfSet(double z, double a)
        {
            double amount = 0;
            for (int i = 1; i < a; i++)
            {
                amount += Math.Pow(z, i);
            }
            return amount;
        }

        /// <summary>
        /// Removes the leading letter's weight from z. For z=27 it subtracts 1*26 and returns 1
        /// ("ab" becomes "b"). For z=702 it subtracts 1*676 and returns 26 ("aaa" becomes "aa").
        /// </summary>
        private static double getSetBefore(double z)
        {
            double amDig = getAmOfDig(z);
            double beginAm = getBeginOfSet(posDig, amDig);

            double slideAm = z - beginAm;

            // slideIndex is the 1-based value of the leading letter, so 'a' removes one full block
            // of 26^(amDig-1).
            double slideIndex = Math.Floor(slideAm / (Math.Pow(posDig, amDig - 1))) + 1;

            return z - ((Math.Pow(posDig, amDig - 1)) * (slideIndex));
        }


        /// <summary>
        /// Squishes the origonal file path untill it reaches the version part
        /// that is appended after the last .
        /// 
        /// version number is used as reference since that is what the user sees
        /// the most.
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public static string getVersion(string f)
        {
            // Stored names end in ".version". For "C:\data\report.txt.ab" this returns "ab". With
            // no dot, lastIndex becomes 0 and the result is null. A trailing dot gives an empty
            // string.
            int lastIndex = f.LastIndexOf('.');
            lastIndex++;
            string version = null;
            if (lastIndex > 0)
            {
                version = f.Substring(lastIndex, f.Length - lastIndex);
            }
            return version;
        }

        /// <summary>
        /// You have to show the user one first version name,
        /// then if color coded file compares from 1st to current version,
        /// but shows the user what he requested on the client side.
        /// Also this lines up closely with how we do a versioning system for software.
        /// 
        /// but there is a default start version.
        /// 
        /// returns null when a part of the start version contains letters.
        /// </summary>
        /// <param name="StartVersion"></param>
        /// <param name="CurVersion"></param>
        /// <param name="userVersionName"></param>
        /// <returns></returns>
        public static string UserVersionCalc(string StartVersion, string CurVersion, string userVersionName)
        {
            // Equal versions return the user name unchanged, with no suffix appended.
            if (StartVersion.Equals(CurVersion))
            {
                return userVersionName;
            }
            // Both versions split on the Namer.dot separator. The loop walks the current version's
            // parts.
            string[] starts = StartVersion.Split(Namer.dot);
            string[] curs = CurVersion.Split(Namer.dot);
            int cur, start, total;

            // Result starts as userVersionName plus a dot. Only parts that differ from the start
            // version, or that extend past it, are appended. For start "1.0", current "1.3b" and
            // name "v2": part 0 is equal and skipped, part 1 gives 3-0=3 plus the letters "b", so
            // the result is "v2.3b".
            StringBuilder retVal = new StringBuilder(userVersionName + ".");
            for (int i = 0; i < curs.Length; i++)
            {
                if (i < starts.Length)
                {
                    if (!starts[i].Equals(curs[i]))
                    {
                        // The numeric difference needs a letter-free start part. Convert.ToInt32
                        // throws FormatException if either part yields an empty or non-numeric
                        // string.
                        if (!Util.ContainsLetter(starts[i]))
                        {
                            cur = Convert.ToInt32(Util.RemoveLetters(curs[i]));
                            start = Convert.ToInt32(starts[i]);
                            total = cur - start;
                            // The letters of the current part are kept after the difference, so
                            // "3b" against "0" gives "3b".
                            retVal.Append(total + Util.GetLetters(curs[i]));
                            if (i + 1 < curs.Length)
                            {
                                retVal.Append(".");
                            }
                        }
                        else
                        {
                            // A start part that contains letters has no numeric base to subtract
                            // from, so the whole result is null.
                            return null;
                        }

                    }
                }
                else
                {
                    // Parts beyond the end of the start version are copied as they are. Start
                    // "1.0" with current "1.0.5" gives "v2.5".
                    retVal.Append(curs[i]);
                    if (i + 1 < curs.Length)
                    {
                        retVal.Append(".");
                    }
                }
            }
            // A separator can be left dangling when the last part was skipped as equal. Start
            // "1.2.3" with current "1.4.3" builds "v2.2." and trims it to "v2.2". When every part
            // is equal this trims "v2." to "v2".
            if (retVal[retVal.Length - 1] == '.')
            {
                retVal.Length--;
            }

            return retVal.ToString();
        }

        /// <summary>
        /// Removes everything that is not a digit
        /// Specifically useful for very lage version numbers when we want to compare 
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static string RemoveLetters(string version)
        {
            // Keeps only Char.IsDigit characters, so punctuation is dropped as well as letters:
            // "12b-3" becomes "123".
            StringBuilder sb = new StringBuilder();
            foreach (char l in version)
            {
                if (Char.IsDigit(l))
                {
                    sb.Append(l);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Determins if a version contains a letter.
        /// Letters are used when mapping out the large number that is Version.TotalChanges
        /// && we some times want to compare the totalchanges number to an actual number
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static bool ContainsLetter(string version)
        {
            // Uses Char.IsLetter, which also counts non-Latin letters.
            foreach (char l in version)
            {
                if (Char.IsLetter(l))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns all letters in string passed in
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static string GetLetters(string version)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char l in version)
            {
                if (Char.IsLetter(l))
                {
                    sb.Append(l);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// squishes the origional file path untill it reaches the version part
        /// -> 
        /// that is appended after the last .
        /// Removes the version, which is necessary to get the origional file name and location to 
        /// be able to match location / compare & user interface
        ///  
        /// version number is used as reference since that is what the user sees
        /// the most.
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public static string removeVersion(string f)
        {
            // Counterpart of getVersion: the text before the last dot. "C:\data\report.txt.ab"
            // becomes "C:\data\report.txt", and a string with no dot is returned unchanged.
            int lastIndex = f.LastIndexOf('.');
            string normal = f;
            if (lastIndex >= 0)
            {
                normal = f.Substring(0, lastIndex);
            }
            return normal;
        }

        /// <summary>
        /// Takes a list of changes.  Removes any duplicates from exitlist.  Also combines any entries.
        /// Does not allow any double entrys in a list to FolderUnit.   This algorithim works for the upcomming change
        /// method.
        /// THe main purpose is to remove all of the double entrys
        /// </summary>
        /// <param name="changes"></param>
        /// <param name="to"></param>
        /// <param name="exitList"></param>
        /// <returns></returns>
        public static IList<ChangeInstruction> changesNeeded(IList<ChangeInstruction> changes, IList<ChangeInstruction> to, FolderUnitList exitList)
        {
            // Merges the instructions in 'to' into 'changes' in place and returns the same list.
            // For Delete, Rename and Change, every entry in changes equal to t is first removed
            // while t.change is temporarily set to ChangeType.Everything. Which entries count as
            // equal depends on ChangeInstruction's equality. t keeps its own type afterwards. Add
            // and None are appended without removing anything. Any other type in 'to' is ignored.
            bool r;
            foreach (ChangeInstruction t in to)
            {
                if (t.change == ChangeType.Delete)
                {
                    if (exitList.Contains(t.folderUnit.id))
                    {
                        // Remove drops one match per call, so the loop repeats until no entry
                        // equal to t is left.
                        do
                        {
                            t.change = ChangeType.Everything;
                            r = changes.Remove(t);
                        } while (r);
                        t.change = ChangeType.Delete;
                        changes.Add(t);
                    }
                    else
                    {
                        // A unit that is not in exitList has its earlier entries cleared, and the
                        // Delete itself is not added.
                        do
                        {
                            t.change = ChangeType.Everything;
                            r = changes.Remove(t);
                        } while (r);
                        t.change = ChangeType.Delete;
                    }
                }
                else if (t.change == ChangeType.Rename)
                {
                    if (exitList.Contains(t.folderUnit.id))
                    {
                        do
                        {
                            t.change = ChangeType.Everything;
                            r = changes.Remove(t);
                        } while (r);
                        t.change = ChangeType.Rename;
                        changes.Add(t);
                    }
                    else
                    {
                        do
                        {
                            t.change = ChangeType.Everything;
                            r = changes.Remove(t);
                        } while (r);
                        t.change = ChangeType.Rename;
                        // A renamed unit outside exitList is queued as a fresh Add of the same
                        // FolderUnit, not as a Rename.
                        changes.Add(new ChangeInstruction(t.folderUnit, ChangeType.Add));
                    }
                }
                else if (t.change == ChangeType.Add || t.change == ChangeType.None)
                {
                    // Added without a duplicate check, so repeated Adds in 'to' all end up in
                    // changes.
                    changes.Add(t);
                }
                else if (t.change == ChangeType.Change)
                {
                    if (exitList.Contains(t.folderUnit.id))
                    {
                        do
                        {
                            t.change = ChangeType.Everything;
                            r = changes.Remove(t);
                        } while (r);
                        t.change = ChangeType.Change;
                        changes.Add(t);
                    }
                    else
                    {
                        do
                        {
                            t.change = ChangeType.Everything;
                            r = changes.Remove(t);
                        } while (r);
                        t.change = ChangeType.Change;
                        // As with Rename, a changed unit outside exitList is queued as an Add.
                        changes.Add(new ChangeInstruction(t.folderUnit, ChangeType.Add));
                    }
                }
            }
            return changes;
        }

        /// <summary>
        /// Copies source to dest and reports the progress to the task group.
        /// Returns false if the copy failed.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="dest"></param>
        /// <param name="gro"></param>
        /// <param name="taskNumber"></param>
        /// <returns></returns>
        public static bool Copy(string source, string dest, TaskGroup gro, int taskNumber)
        {

            // Missing parent folders throw DirectoryNotFoundException instead of returning false.
            // That exception derives from IOException, which the directory walk in
            // createInitialCopy catches and retries.
            if (!ZlpIOHelper.DirectoryExists(ZlpPathHelper.GetDirectoryNameFromFilePath(source)))
            {
                throw new DirectoryNotFoundException("Directory for " + source + " not found");
            }
            if (!ZlpIOHelper.DirectoryExists(ZlpPathHelper.GetDirectoryNameFromFilePath(dest)))
            {
                throw new DirectoryNotFoundException("Directory for " + dest + " not found");
            }

            long fileLength;

            FileStream input = null;
            FileStream output = null;

            try
            {
                input = Win32File.Open(source, FileMode.Open, FileAccess.Read, FileShare.Read);
                // FileMode.Create truncates an existing destination. FileShare.None keeps other
                // openers out while copying.
                output = Win32File.Open(dest, FileMode.Create, FileAccess.Write, FileShare.None);
                fileLength = input.Length;

                byte[] buffer = new byte[4096];
                int bytesRead = -1;
                bytesRead = input.Read(buffer, 0, 4096);

                long total = 0;
                // Writes in 4096-byte blocks. The first block is read before the loop and the next
                // one after each write, so the loop stops on the first zero-length read.
                do
                {
                    output.Write(buffer, 0, bytesRead);

                    total += bytesRead;

                    // Reports the percentage copied so far. After 8192 of 16384 bytes the value is
                    // 50.
                    gro.UpDateTask(taskNumber, (int)ProgressType.Percent, (int)(((double)total / (double)fileLength) * 100));

                    bytesRead = input.Read(buffer, 0, 4096);

                }
                while (bytesRead > 0);

                output.Close();
                input.Close();

            }
            catch (Exception e)
            {
                // On any failure the task gets the message, a FOLDER_FILE unit naming the source,
                // and ERROR status. The whole group is also marked ERROR.
                gro.UpDateTask(taskNumber, (int)ProgressType.Error, e.Message);

                FolderUnit create = new FolderUnit();
                create.type = FolderUnit.FOLDER_FILE;
                create.externalLocation = source;
                gro.UpDateTask(taskNumber, (int)ProgressType.ObjectInvolved, create);

                gro.UpDateTask(taskNumber, (int)ProgressType.StatusType, TaskGroup.ERROR);
                gro.Status = TaskGroup.ERROR;

                // Either stream may still be null if opening failed. The empty catches absorb
                // that, so false is still returned.
                try { output.Close(); }
                catch { }
                try { input.Close(); }
                catch { }

                return false;

            }

            try
            {
                // After a successful copy, an allow rule for the "Everyone" account is added to
                // the destination. Failures here are ignored and do not change the result.
                AddFileSecurity(dest, @"Everyone", FileSystemRights.FullControl, AccessControlType.Allow);
            }
            catch
            {
            }
            return true;
        }


        /// <summary>
        /// Reads the file's access control list, adds one rule of the given type, and writes the
        /// whole list back.
        /// </summary>
        public static void AddFileSecurity(string fileName, string account,
          FileSystemRights rights, AccessControlType controlType)
        {
            FileSecurity fSecurity = File.GetAccessControl(fileName);
            fSecurity.AddAccessRule(new FileSystemAccessRule(account, rights,
                                                            controlType));
            File.SetAccessControl(fileName, fSecurity);
        }


        /// <summary>
        /// Put all locations in ChangeInstructions lost
        /// -> by calling the copy function
        /// </summary>
        /// <param name="MonitorLocations"></param>
        /// <param name="tver"></param>
        /// <param name="tSP"></param>
        /// <param name="tcsi"></param>
        /// <returns></returns>
        public static bool createInitialCopy(IList<string> MonitorLocations, IFolderUnitInfo tver, StoreParameters tSP, CurrentStatusInfo tcsi, int taskNumber, Filter filter, MGProperties prop)
        {

            FolderUnit fu = new FolderUnit();
            FolderUnit nfu;
            ChangeInstruction cIns;
            bool error = false;
            int type;
            // Returns false at the first location that fails: one that does not exist, or one
            // whose copy fails. Instructions recorded for earlier locations stay in tSP.Changes
            // and tcsi.newChanges.
            TaskGroup t = TaskManager.GetTaskGroup(taskNumber);
            foreach (string folder in MonitorLocations)
            {
                type = FolderUnit.FOLDER;
                if (ZlpIOHelper.FileExists(folder))
                {
                    type = FolderUnit.FOLDER_FILE; //file

                }
                else if (ZlpIOHelper.DirectoryExists(folder))
                {
                    type = FolderUnit.FOLDER_FOLDER; //Folder

                }
                else
                {
                    // A location that is neither a file nor a folder is reported as an ignored
                    // task, and processing stops here.
                    int taskNumber1 = t.AddTask(folder + " not found", "", (int)ProgressType.Null, "Please check location");
                    t.UpDateTask(taskNumber1, (int)ProgressType.StatusType, TaskGroup.TASK_IGNORE);
                    return false;
                }

                // Namer.change gives the unit for the location. Its externalLocation is the copy
                // source and its internalLocation the destination.
                nfu = Namer.change(folder, ChangeType.First, tver, tSP, tcsi, type, null, false);
                if (ZlpIOHelper.FileExists(folder))
                {
                    // The attribute value must differ from exactly FileAttributes.Directory before
                    // the file is copied.
                    if (ZlpIOHelper.GetFileAttributes(folder) != ZetaLongPaths.Native.FileAttributes.Directory)
                    {
                        int TaskNumber = t.AddTask("Copying " + nfu.externalLocation, "Started", (int)ProgressType.Null, null);
                        if (!Util.Copy(nfu.externalLocation, nfu.internalLocation, t, TaskNumber))
                        {
                            t.Status = TaskGroup.ERROR;
                            return false;
                        }
                        else
                        {
                            t.UpDateTask(TaskNumber, (int)ProgressType.Status, "Complete");
                            t.UpDateTask(TaskNumber, (int)ProgressType.StatusType, TaskGroup.COMPLETE);
                        }
                    }
                }



                // The same instruction object goes into both lists. Each list is locked on itself
                // while it is added to.
                lock (tSP.Changes)
                {
                    tSP.Changes.Add(cIns = new ChangeInstruction(nfu, ChangeType.Add));
                }

                lock (tcsi.newChanges)
                {
                    tcsi.newChanges.Add(cIns);
                }
                if (ZlpIOHelper.DirectoryExists(folder))
                {
                    List<string> added = new List<string>();
                    // Rescans the whole tree until a pass finishes without an IOException. Records
                    // already in 'added' are removed from each rescan, so files copied before a
                    // failure are not copied or recorded twice.
                    do
                    {
                        try
                        {
                            // The listing puts each directory before everything inside it, so a
                            // folder's Add is recorded before its children's Adds. The root folder
                            // is removed here because it was recorded above.
                            List<string> direcandfil = GetDirectoriesAndFile(folder);
                            direcandfil.Remove(folder);
                            direcandfil.RemoveAll(added.Contains);
                            foreach (string record in direcandfil)
                            {
                                // Filtered or excluded records are not put in 'added', so each
                                // retry checks them again.
                                if (!filter.isFiltered(record))
                                {
                                    if (ZlpIOHelper.FileExists(record))
                                    {
                                        {
                                            if (prop != null && prop.isExcluded(record, new FolderUnit(record, FolderUnit.FOLDER_FILE)))
                                            {
                                                continue;
                                            }
                                            nfu = Namer.change(record, ChangeType.First, tver, tSP, tcsi, FolderUnit.FOLDER_FILE, null, false); //file
                                            int TaskNumber = t.AddTask("Copying " + nfu.externalLocation, "Started", (int)ProgressType.Null, null);

                                            // A copy that reports failure ends the whole call with
                                            // false. A DirectoryNotFoundException thrown by Copy
                                            // lands in the IOException retry instead.
                                            if (!Util.Copy(nfu.externalLocation, nfu.internalLocation, t, TaskNumber))
                                            {
                                                t.Status = TaskGroup.ERROR;

                                                return false;
                                            }
                                            else
                                            {
                                                t.UpDateTask(TaskNumber, (int)ProgressType.Status, "Complete");
                                                t.UpDateTask(TaskNumber, (int)ProgressType.StatusType, TaskGroup.COMPLETE);
                                            }
                                            lock (tSP.Changes)
                                            {
                                                tSP.Changes.Add(cIns = new ChangeInstruction(nfu, ChangeType.Add));
                                            }

                                            lock (tcsi.newChanges)
                                            {
                                                tcsi.newChanges.Add(cIns);
                                            }
                                            // Marks the record done only after it is copied and
                                            // recorded, so a retry picks up from the first
                                            // unfinished entry.
                                            added.Add(record);
                                        }
                                    }
                                    else if (ZlpIOHelper.DirectoryExists(record))
                                    {
                                        {
                                            if (prop != null && prop.isExcluded(record, new FolderUnit(record, FolderUnit.FOLDER_FOLDER)))
                                            {
                                                continue;
                                            }
                                            // Folders get a unit and an Add instruction but
                                            // nothing is copied.
                                            fu = Namer.change(record, ChangeType.First, tver, tSP, tcsi, FolderUnit.FOLDER_FOLDER, null, false); //Folder
                                            cIns = new ChangeInstruction(fu, ChangeType.Add);
                                            lock (tSP.Changes)
                                            {
                                                tSP.Changes.Add(cIns);
                                            }

                                            lock (tcsi.newChanges)
                                            {
                                                tcsi.newChanges.Add(cIns);
                                            }
                                            added.Add(record);
                                        }
                                    }
                                }
                            }
                            error = false;
                        }
                        catch (IOException)
                        {
                            // Waits 400 ms before rescanning the tree.
                            error = true;
                            Thread.Sleep(400);
                        }
                    } while (error);
                }
            }



            return true;
        }

        public static List<string> GetFiles(string location)
        {
            List<string> direcandfilLis = new List<string>();
            GetFilesAr(location, direcandfilLis);
            return direcandfilLis;
        }

        private static void GetFilesAr(string location, List<string> direcandfilLis)
        {
            try
            {
                // If a folder's files cannot be listed, that folder and its whole subtree are left
                // out and no error is raised. The GetDirectories call below is outside the try, so
                // its exceptions propagate.
                ZlpFileInfo[] info = ZlpIOHelper.GetFiles(location, System.IO.SearchOption.TopDirectoryOnly);
                foreach (ZlpFileInfo inf in info)
                {
                    direcandfilLis.Add(inf.FullName);
                }
            } 
            catch
            {
                return;
            }
            ZlpDirectoryInfo[] localSubDirectories =
                ZlpIOHelper.GetDirectories(location, "*");
            foreach (ZlpDirectoryInfo localSubDirectory in localSubDirectories)
            {
                GetFilesAr(localSubDirectory.FullName, direcandfilLis);
            }
        }

        public static List<string> GetDirectories(string location)
        {
            List<string> direcandfilLis = new List<string>();
            GetDirectoriessAr(location, direcandfilLis);
            return direcandfilLis;
        }

        private static void GetDirectoriessAr(string location, List<string> direcandfilLis)
        {
            try
            {
                // This call only tests whether the folder can be listed. On success the folder
                // itself is added, so the result includes the starting location and then each
                // subfolder depth-first.
                ZlpIOHelper.GetDirectories(location);
                direcandfilLis.Add(location);
            } catch
            {
                return;
            }
            ZlpDirectoryInfo[] localSubDirectories =
                ZlpIOHelper.GetDirectories(location, "*");
            foreach (ZlpDirectoryInfo localSubDirectory in localSubDirectories)
            {
                GetDirectoriessAr(localSubDirectory.FullName, direcandfilLis);
            }
        }

        public static List<string> GetDirectoriesAndFile(string location)
        {
            List<string> direcandfilLis = new List<string>();
            GetDirectoriesAndFilesAr(location, direcandfilLis);
            return direcandfilLis;
        }

        private static void GetDirectoriesAndFilesAr(string location, List<string> direcandfilLis)
        {
            try
            {
                // Acts as a probe. An unreadable folder is skipped with its subtree.
                ZlpIOHelper.GetFiles(location);
                direcandfilLis.Add(location);
            } catch
            {
                return;
            }
            // Subfolders are visited before this folder's own files. Each folder still appears
            // ahead of its contents because it is added before the recursion.
            ZlpDirectoryInfo[] localSubDirectories =
                ZlpIOHelper.GetDirectories(location, "*");
            foreach (ZlpDirectoryInfo localSubDirectory in localSubDirectories)
            {
                GetDirectoriesAndFilesAr(localSubDirectory.FullName, direcandfilLis);
            }
            ZlpFileInfo[] localFiles = ZlpIOHelper.GetFiles(location, "*", System.IO.SearchOption.TopDirectoryOnly);
            foreach (ZlpFileInfo localFile in localFiles)
            {
                direcandfilLis.Add(localFile.FullName);
            }
        }

        /// <summary>
        /// Updates all instances where a folder name change occurs.
        /// </summary>
        /// <param name="fu"></param>
        public static void folderNameChange(FolderUnit fu, FolderUnitList currentVersionInfo)
        {
            // Both paths get a trailing separator so the prefix test matches only entries inside
            // the renamed folder. Renaming "C:\a\docs" to "C:\a\papers" rewrites "C:\a\docs\x.txt"
            // to "C:\a\papers\x.txt" but leaves "C:\a\docs2\y.txt" and "C:\a\docs" itself alone.
            string newLocation = fu.externalLocation + Path.DirectorySeparatorChar;
            string oldLocation = fu.oldLocation + Path.DirectorySeparatorChar;
            string oLoc;

            foreach (FolderUnit l in currentVersionInfo)
            {
                if (l.externalLocation.StartsWith(oldLocation))
                {
                    oLoc = l.externalLocation.Substring(oldLocation.Length);
                    oLoc = newLocation + oLoc;
                    l.externalLocation = oLoc;
                }
            }
        }

        /// <summary>
        /// Updates all instances where a folder name change occurs.
        /// </summary>
        /// <param name="fu"></param>
        public static void folderNameChangeOldLoc(FolderUnit fu, ICollection<ChangeInstruction> changeI)
        {
            string newLocation = fu.externalLocation + Path.DirectorySeparatorChar;
            string oldLocation = fu.oldLocation + Path.DirectorySeparatorChar;
            string oLoc;
            int a;
            int nextLocat;

            foreach (ChangeInstruction l in changeI)
            {
                // Rewrites the oldLocation prefix the same way as folderNameChange. Then, in
                // externalLocation, it replaces the path segment at the renamed folder's depth
                // with the folder's new name.
                if (l.folderUnit.oldLocation != null && l.folderUnit.oldLocation.StartsWith(oldLocation))
                {
                    oLoc = l.folderUnit.oldLocation.Substring(oldLocation.Length);
                    oLoc = newLocation + oLoc;
                    l.folderUnit.oldLocation = oLoc;

                    oLoc = l.folderUnit.externalLocation;
                    // For fu.oldLocation "C:\a\docs" the parent "C:\a" has length 4, so the search
                    // starts at index 4. In "C:\a\docs\x.txt" it finds the separator at 4, and the
                    // next separator is at 9.
                    a = oLoc.IndexOf(Path.DirectorySeparatorChar, ZlpPathHelper.GetDirectoryNameFromFilePath(fu.oldLocation).Length);
                    nextLocat = oLoc.IndexOf(Path.DirectorySeparatorChar, a + 1);
                    // Removes the 4 characters "docs" (9-4-1) after index 4 and inserts "papers",
                    // giving "C:\a\papers\x.txt". A separator must follow the replaced segment;
                    // with none, nextLocat is -1 and Remove throws ArgumentOutOfRangeException.
                    oLoc = oLoc.Remove(a + 1, nextLocat - a - 1);
                    oLoc = oLoc.Insert(a + 1, ZlpPathHelper.GetFileNameFromFilePath(fu.externalLocation));
                    l.folderUnit.externalLocation = oLoc;
                }
            }
        }

        public static string ReadFile(string filePath)
        {
            byte[] buffer;
            // Reads the whole file into a buffer sized from the stream length. Read can return
            // fewer bytes than asked, so the loop continues until it returns 0.
            FileStream fileStream = Win32File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                int length = (int)fileStream.Length;
                buffer = new byte[length];
                int count;
                int sum = 0;
                while ((count = fileStream.Read(buffer, sum, length - sum)) > 0)
                    sum += count;  // sum is a buffer offset for next reading
            }
            finally
            {
                fileStream.Close();
            }
            // Decodes as UTF-16 little-endian and strips a leading byte order mark, which would
            // otherwise appear as U+FEFF at the start of the text.
            return System.Text.Encoding.Unicode.GetString(buffer).TrimStart('\uFEFF');
        }

        /// <summary>
        /// creates .bak file
        /// </summary>
        /// <param name="filePath"></param>
        public static void BackFile(string filePath)
        {
            // Does nothing if the file is missing. Otherwise any old ".bak" is deleted first so
            // the move has a free target, and afterwards the original path no longer exists.
            if (ZlpIOHelper.FileExists(filePath))
            {
                if (ZlpIOHelper.FileExists(filePath + ".bak"))
                {
                    ZlpIOHelper.DeleteFile(filePath + ".bak");
                }
                Win32File.Move(filePath, filePath + ".bak");
            }
        }

        /// <summary>
        /// Only compares location
        /// if filenames are the same it is not saved
        /// 
        /// ModifiedFiles is the from, vice versa
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static IList<ChangeInstruction> changesNeeded(FolderUnitList from, FolderUnitList to)
        {
            // Indexes 'to' by id. Dictionary.Add throws ArgumentException if two units share an
            // id. Each match found while walking 'from' is removed, so whatever is left at the end
            // is new. With a null 'from', every unit in 'to' comes back as Add.
            Dictionary<ulong, FolderUnit> dict = new Dictionary<ulong, FolderUnit>();
            foreach (FolderUnit f in to)
            {
                dict.Add(f.id, f);
            }
            FolderUnit find;
            IList<ChangeInstruction> lis = new List<ChangeInstruction>();
            if (from != null)
            {
                foreach (FolderUnit fr in from)
                {
                    dict.TryGetValue(fr.id, out find);
                    // An id missing from 'to' is reported as a Delete that carries the old unit
                    // from 'from'.
                    if (find != null)
                    {
                        dict.Remove(fr.id);
                        if (fr.externalLocation.Equals(find.externalLocation))
                        {
                            //Same location
                            //check for file changes
                            try
                            {
                                // Same outside path: a different internalLocation means the stored
                                // copy changed, so the result is a Change carrying the new unit.
                                // Only a null internalLocation on the 'from' side throws. A null
                                // on the 'to' side makes Equals return false and yields a Change.
                                if (!fr.internalLocation.Equals(find.internalLocation))
                                {
                                    lis.Add(new ChangeInstruction(find, ChangeType.Change));
                                }
                                //else no change
                            }
                            catch (NullReferenceException e)
                            {
                                // A null internalLocation is expected for folders and means no
                                // change. For other types the stack trace is printed and no
                                // instruction is added.
                                if (fr.type != FolderUnit.FOLDER_FOLDER) Console.Write(e.StackTrace);
                                else
                                {
                                    //Expected Behaviour for Folders
                                    //Do Nothing
                                }
                            }
                        }
                        else
                        {
                            //location changed
                            //check for file changes
                            //location of internal files changed
                            try
                            {
                                // Moved but same stored copy becomes a Rename, with oldLocation
                                // set to the previous outside path. For example, id 1 moving from
                                // "C:\a.txt" to "C:\b.txt" with the same internalLocation gives
                                // Rename with oldLocation "C:\a.txt". A different stored copy
                                // gives a Change.
                                if (fr.internalLocation.Equals(find.internalLocation))
                                {
                                    find.oldLocation = fr.externalLocation;
                                    lis.Add(new ChangeInstruction(find, ChangeType.Rename));
                                }
                                else
                                {
                                    lis.Add(new ChangeInstruction(find, ChangeType.Change));
                                }
                            }
                            catch (NullReferenceException e)
                            {
                                // A folder that moved has no internalLocation, so the null
                                // reference is treated as a plain Rename.
                                if (fr.type != FolderUnit.FOLDER_FOLDER) Console.Write(e.StackTrace);
                                else
                                {
                                    //Expected Behaviour for Folders
                                    //Folders only have 2 attributes, name and id
                                    find.oldLocation = fr.externalLocation;
                                    lis.Add(new ChangeInstruction(find, ChangeType.Rename));
                                }
                            }
                        }
                    }
                    else
                    {
                        //Must have been deleted
                        lis.Add(new ChangeInstruction(fr, ChangeType.Delete));
                    }
                }
            }
            // Ids present only in 'to' become Adds, in dictionary order after all instructions
            // derived from 'from'.
            foreach (FolderUnit l in dict.Values)
            {
                lis.Add(new ChangeInstruction(l, ChangeType.Add));
            }
            return lis;
        }

        /// <summary>
        /// Compares 2 files
        /// 
        /// Does not compare as FileInfo objects
        /// 
        /// -returns
        /// 
        /// ERROR FILE_NOT_FOUND = 2;
        /// ERROR IO_EXCEPTION = 3;
        /// MATCH = 1;
        /// NOT_MATCH = 0;
        /// </summary>
        /// <param name="fileA"></param>
        /// <param name="fileB"></param>
        /// <returns></returns>
        public static int fileCompare(string fileA, string fileB)
        {
            int file_noF = FILE_NOT_FOUND;
            int matchF = MATCH;
            int ioExF = IO_EXCEPTION;

            int byteA = 0;
            int byteB = 0;

            try
            {
                int file_compaired_with_no_match = NOT_MATCH;
                // Files of different length return NOT_MATCH without being opened. A missing file
                // makes FileInfo.Length throw FileNotFoundException, which the outer catch maps to
                // FILE_NOT_FOUND.
                long fi = new FileInfo(fileA).Length;
                if (fi != new FileInfo(fileB).Length)
                    return file_compaired_with_no_match;

                // Open the two files.
                FileStream fs1;

                // If the first file opened but the second cannot, the first is closed before
                // FILE_NOT_FOUND or IO_EXCEPTION is returned.
                try
                {
                    fs1 = Win32File.Open(fileA, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                catch (FileNotFoundException pe)
                {
                    Console.WriteLine(pe.Message);
                    return file_noF;
                }
                catch (IOException etwo)
                {
                    Console.WriteLine(etwo.Message);
                    return ioExF;
                }

                FileStream fs2;

                try
                {
                    fs2 = Win32File.Open(fileB, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                catch (FileNotFoundException pe)
                {
                    Console.WriteLine(pe.Message);
                    fs1.Close();
                    return file_noF;
                }
                catch (IOException)
                {
                    fs1.Close();
                    return ioExF;
                }

                // Read and compare a byte from each file until either a
                // non-matching set of bytes is found or the end of either 
                // file is reached.
                try
                {
                    // Compares one byte at a time until a mismatch or the end marker -1. Because
                    // the lengths are equal, both streams reach -1 together when the contents
                    // match.
                    do
                    {
                        // Read one byte from each file.
                        byteA = fs1.ReadByte();
                        byteB = fs2.ReadByte();
                    }
                    while ((byteA == byteB) && (byteA != -1) && (byteB != -1));
                }
                catch (IOException e)
                {
                    Console.WriteLine(e.Message);
                    fs1.Close();
                    fs2.Close();
                    return ioExF;
                }

                // Close the files.
                fs1.Close();
                fs2.Close();

                // Return the success of the comparison.
                if (byteA != byteB)
                {
                    // A differing pair of bytes ends the loop early, so the files differ.
                    return file_compaired_with_no_match;
                }

                return matchF;
            }
            catch (FileNotFoundException)
            {
                // Any exception not handled above returns IO_EXCEPTION, apart from
                // FileNotFoundException.
                return file_noF;
            }
            catch (Exception)
            {
                return ioExF;
            }
        }

        public static void debug(string location, string text)
        {
        }

        public static void DBug2(string location, string text)
        {
            // The lock keeps lines from different threads of this process from interleaving. Any
            // error, such as an unwritable folder, is swallowed.
            lock (lockObject)
            {

                try
                {
                    if (!ZlpIOHelper.DirectoryExists(LocOfFiles))
                    {
                        ZlpIOHelper.CreateDirectory(LocOfFiles);
                    }
                    // Appends to ServiceDebug.txt in the log folder, creating the folder if
                    // needed. Each line is the location, the current time and the text, encoded as
                    // UTF-16.
                    FileStream fs = Win32File.OpenReadAppend(LocOfFiles + "ServiceDebug.txt");
                    StreamWriter m_streamWriter = new StreamWriter(fs, Encoding.Unicode);
                    m_streamWriter.WriteLine(location + " " + DateTime.Now + " : " + text);
                    m_streamWriter.Flush();
                    m_streamWriter.Close();
                }
                catch (Exception)
                {

                }
            }

        }

        public static string GetFileNameFromFilePath(string filePath)
        {
            // A path without a separator is returned whole. A trailing separator gives an empty
            // string.
            int index = filePath.LastIndexOf(Path.DirectorySeparatorChar);
            if (index < 0)
                return filePath;
            return filePath.Substring(index + 1);
        }

        public static void UserDebug(string text)
        {

        }

        /// <summary>
        /// Returns the saved program info file name
        /// </summary>
        /// <param name="SP"></param>
        /// <param name="VersionName"></param>
        /// <returns></returns>
        public static string ProgramInformationFileName(StoreParameters SP, string VersionName)
        {
            // The extension is appended directly after the version name with nothing between.
            // "D:\store", "ab" and ".inf" give "D:\store\ab.inf".
            return SP.LocationOfProgramInfo + Path.DirectorySeparatorChar + VersionName +
                                                SP.ProgramInfoExtention;
        }
    }
}
