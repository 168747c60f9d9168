/*
 * Keeps the catalogue of watched files and folders in step with file-system events and names the
 * stored copies of file versions. change handles Change, Delete, Remove, First and Add, and rename
 * handles renames. Both edit FolderUnit entries in versionInfo.CurrentVersionInfo and queue
 * ChangeInstruction records in csinf.newChanges and, when one is passed, a per-version list.
 * Several paths then bump the parent folder by calling change again. They merge that parent into
 * the queue through the thread-static parentLookup probe under a lock on storparams.
 * getNextVersion, nextFileVersion and getNewInternalLocation supply version strings and copy
 * paths.
 */
namespace CalvaRa
{
    using System;
    using global::CalvaRa.Types;
    using global::CalvaRa.Utilities;
    using System.Text;
    using System.Collections.Generic;
    using ZetaLongPaths;

    class Namer
    {
        /// <summary>
        /// Type codes compared with FolderUnit.type. FolderKind selects the folder branches:
        /// recursive delete and rename, and parent-folder updates. FileKind selects the branches
        /// that keep a stored copy under an internal location.
        /// </summary>
        private const int FolderKind = 34;
        private const int FileKind = 60;

        /// <summary>
        /// Single-character delimiter arrays, since String.Split takes a char array.
        /// PreviousVersion uses dot[0]. change passes und to getNextVersion, so versions created
        /// there gain segments joined by '_'.
        /// </summary>
        public static readonly char[] dot = new char[] { '.' };
        public static readonly char[] und = new char[] { '_' };

        /// <summary>
        /// Reusable probe for finding a parent folder's queued instruction with List.IndexOf;
        /// ThreadStatic gives each thread its own instance. change assigns a fresh one on entry, so
        /// a nested call replaces it. Callers therefore set its folderUnit.id only after that call
        /// returns.
        /// </summary>
        [ThreadStatic]
        public static ChangeInstruction parentLookup;

        /// <summary>
        /// When creating a new filename, we want to be sure that it does not collide
        /// with an existing version.  Base the newest version by looking at the
        /// current version and calculting the most recent.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string getNextVersion(string currentVersion, ICollection<string> MonitorGroupVersons, char[] delim)
        {
            // With no known versions to collide with, the current version is returned unchanged
            // rather than incremented.
            if (MonitorGroupVersons == null)
            {
                return currentVersion;
            }

            int length; // length of version string
            string mostRecentVersion; // most recent revision
            int versionNumber;
            string nextVersion;
            int counter = 0; // for when a new file is named over the current 
            // # of lettered files
            StringBuilder sb = new StringBuilder();
            string nextLetterVersion = null;

            // Only the last segment is incremented, and the earlier segments are copied back
            // joined by delim[0]. Example with '_': "3_2" splits to ["3","2"], 2 becomes 3 and the
            // candidate is "3_3". Int32.Parse throws if the last segment is not a plain number.
            string[] versionArray = currentVersion.Split(delim);
            length = versionArray.Length - 1;
            mostRecentVersion = versionArray[length];
            versionNumber = Int32.Parse(mostRecentVersion);
            nextVersion = versionNumber + 1 + "";

            // create new version
            for (int i = 0; i < length; i++)
            {
                sb.Append(versionArray[i]);
                sb.Append(delim[0]);
            }

            sb.Append(nextVersion);
            nextLetterVersion = sb.ToString();

            // If the incremented version is already taken, the result branches off the current one
            // instead. It first tries current + delim + "1", so "3_2" gives "3_2_1". Then it tries
            // current + Util.getLetterVersion(0), (1), ..., each followed by delim + "1", until it
            // finds a name not in the collection.
            if (MonitorGroupVersons.Contains(sb.ToString()))
            {
                nextLetterVersion = currentVersion + delim[0] + "1";
                while (MonitorGroupVersons.Contains(nextLetterVersion))
                {
                    nextLetterVersion = currentVersion + Util.getLetterVersion(counter);
                    nextLetterVersion = nextLetterVersion + delim[0] + "1";
                    counter++;
                }
            }

            return nextLetterVersion;
        }

        /// <summary>
        /// The version a version was made from: "5" from "4", "3.2" from "3.1",
        /// "3.1" and "3a.1" from "3". Null for "0".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string PreviousVersion(string version)
        {
            // With no dot, lastDot is -1 and the whole string is parsed, so "5" gives "" + 4 = "4"
            // and "1" gives "0".
            int lastDot = version.LastIndexOf(dot[0]);
            int number = Convert.ToInt32(version.Substring(lastDot + 1));
            // A first branch ending in ".1" goes back to the version it branched from: the text
            // before the dot with trailing lowercase letters removed, so "3a.1" becomes "3".
            if (lastDot >= 0 && number == 1)
            {
                return version.Substring(0, lastDot).TrimEnd("abcdefghijklmnopqrstuvwxyz".ToCharArray());
            }
            // Any zero ending, such as "0" or "3.0", has no predecessor.
            if (number == 0)
            {
                return null;
            }
            return version.Substring(0, lastDot + 1) + (number - 1);
        }

        /// <summary>
        /// Tells whether next is begin itself or one step after it. A step is the last segment plus
        /// one ("3.1" to "3.2", "4" to "5"), a first branch begin + ".1", or a lettered branch:
        /// begin, then letters, then delim and "1" ("3" to "3b.1" with '.').
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool DirectNext(string begin, string next, char delim)
        {
            if (begin.Equals(next))
            {
                return true;
            }

            // lastiKeyIndex is -1 when begin has no delim, so the whole string is parsed as the
            // number and the kept prefix is empty.
            int lastiKeyIndex = begin.LastIndexOf(delim);
            string versionNum = begin.Substring(lastiKeyIndex + 1);
            int vers = Convert.ToInt32(versionNum);
            vers++;
            string newString = begin.Substring(0, lastiKeyIndex + 1) + vers;

            if (next.Equals(newString))
            {
                return true;
            }

            //test for .1 like rename

            if (next.Equals(begin + ".1"))
            {
                return true;
            }


            // From here next must extend begin, and the extension is checked to be letters
            // followed by exactly delim and "1".
            if (!next.StartsWith(begin))
            {
                return false;
            }

            string end = next.Remove(0, begin.Length);
            int lastCounter = -1;

            // lastCounter marks the first non-letter after begin, where a lettered branch's
            // delimiter sits. For end "b.1" it is 1, sub is ".1" and the result is true.
            for (int i = 0; i < end.Length; i++)
            {
                if (!Char.IsLetter(end[i]))
                {
                    lastCounter = i;
                    break;
                }
            }

            string sub = end.Substring(lastCounter);

            if (sub.Equals(delim + "1"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Performs all nessissary updates to the file information in response to a rename event.
        /// </summary>
        /// <param name="oldLocation">Old absolute path name before the name change</param>
        /// <param name="newLocation">New absolute path after the name change</param>
        /// <param name="versionInfo">The entire version and folder information store</param>
        /// <returns>Updated FolderUnit</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static FolderUnit rename(string oldLocation, string newLocation, IFolderUnitInfo versionInfo,
            StoreParameters storparams, CurrentStatusInfo csinf, List<ChangeInstruction> ChangesInVersion,
            bool SkipFolderCh, String OriginalMonitor)
        {
            FolderUnit fu = null;
            // Looks up the entry by its old external path and moves it to the new path in place,
            // recording the old path and the current time.
            fu = versionInfo.CurrentVersionInfo.FolderUnitFromExLocation(oldLocation);
            fu.externalLocation = newLocation;
            fu.oldLocation = oldLocation;
            fu.time = DateTime.Now;
            // OriginalMonitorLocation is set only on the path where the parent-folder update is
            // skipped.
            if (SkipFolderCh)
            {
                fu.OriginalMonitorLocation = OriginalMonitor;
            }

            // Folders go through folderNameChange, which queues the folder's rename and rewrites
            // every entry below it. Other kinds queue one Rename to newChanges and, when given, to
            // ChangesInVersion.
            if (fu.type == FolderKind)
            {
                folderNameChange(fu, versionInfo.CurrentVersionInfo, csinf, ChangesInVersion);
            }
            else
            {
                csinf.newChanges.Add(new ChangeInstruction(fu, ChangeType.Rename));
                if (ChangesInVersion != null)
                {
                    ChangesInVersion.Add(new ChangeInstruction(fu, ChangeType.Rename));
                }
            }

            if (!SkipFolderCh)
            {
                // The new parent folder gets a version bump through change. That call replaces
                // parentLookup, so the probe is created afterwards and filled inside the lock.
                string parentFolder = ZlpPathHelper.GetDirectoryNameFromFilePath(fu.externalLocation);
                FolderUnit fuP = change(parentFolder, ChangeType.Change, versionInfo, storparams, csinf, FolderKind, null, false);

                parentLookup = new ChangeInstruction(true);
                // Under the storparams lock, the probe carrying the parent's id finds any
                // instruction already queued for the parent. A match is overwritten with the fresh
                // parent entry and set to Change; otherwise a new Change is appended.
                // ChangesInVersion is touched only in the append case.
                lock (storparams)
                {
                    parentLookup.folderUnit.id = fuP.id;
                    int index = csinf.newChanges.IndexOf(parentLookup);

                    if (index != -1)
                    {
                        csinf.newChanges[index].folderUnit = fuP;
                        csinf.newChanges[index].change = ChangeType.Change;
                    }
                    else
                    {
                        csinf.newChanges.Add(new ChangeInstruction(fuP, ChangeType.Change));
                        if (ChangesInVersion != null)
                        {
                            ChangesInVersion.Add(new ChangeInstruction(fuP, ChangeType.Change));
                        }
                    }
                }
            }

            return fu;
        }

        /// <summary>
        /// Performs all nessissary updates to the file information in response to an edit (change) event.
        /// </summary>
        /// <param name="extLocation">External location of the file being changed</param>
        /// <param name="change">The kind of change being made</param>
        /// <param name="versionInfo">The entire version and folder information store</param>
        /// <param name="storparams">A reference to our StoreParameter object</param>
        /// <returns>Updated FolderUnit</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static FolderUnit change(string extLocation, ChangeType change, IFolderUnitInfo versionInfo,
            StoreParameters storparams, CurrentStatusInfo csinf, int type, List<ChangeInstruction> ChangesInVersion,
            bool skipReversFol)
        {
            FolderUnit fu = null;
            // Fresh probe for this call. A recursive change below replaces it, and only its
            // folderUnit.id is set and read afterwards.
            parentLookup = new ChangeInstruction(true);

            // Each case updates versionInfo.CurrentVersionInfo and may queue instructions. The
            // returned unit is what callers use as the parent after they recurse here; Rename does
            // nothing and returns null.
            switch (change)
            {
                case ChangeType.Rename:
                    //logic for this case is in rename function
                    return null;
                case ChangeType.Change:
                    // Change bumps the entry's version against the versions recorded for its id,
                    // and for files points internalLocation at a new stored copy. The timestamp is
                    // refreshed only while the path still exists.
                    fu = versionInfo.CurrentVersionInfo.FolderUnitFromExLocation(extLocation);
                    ICollection<string> vers = versionInfo.getVersions(fu.id, fu.version);

                    if (ZlpIOHelper.FileExists(extLocation) || ZlpIOHelper.DirectoryExists(extLocation))
                    {
                        fu.time = new System.IO.FileInfo(extLocation).LastWriteTime;
                    }
                    // For example "0" becomes "1", or becomes "0_1" when "1" is already among
                    // vers.
                    fu.version = Namer.getNextVersion(fu.version, vers, und);

                    if (fu.type == FileKind)
                    {
                        // The old copy path is saved before nextFileVersion runs. nextFileVersion
                        // builds the new name from the current internalLocation and fu.version,
                        // which must already hold the new version.
                        fu.ChangedFromInternalLocation = fu.internalLocation;
                        fu.internalLocation = nextFileVersion(fu, storparams);
                    }
                    break;
                case ChangeType.Delete:
                case ChangeType.Remove:
                    // Delete finds the entry by path and stamps the current time. Remove instead
                    // calls FindDuplicateLocation repeatedly, passing the growing list of units
                    // already returned. It stops at the one whose external path equals
                    // extLocation, or when none is returned.
                    if (change == ChangeType.Delete)
                    {
                        fu = versionInfo.CurrentVersionInfo.FolderUnitFromExLocation(extLocation);
                        fu.time = DateTime.Now;
                    }
                    else
                    {
                        List<FolderUnit> moveUp = new List<FolderUnit>();

                        while (true)
                        {
                            fu = versionInfo.CurrentVersionInfo.FindDuplicateLocation(moveUp);

                            if (fu == null)
                            {
                                break;
                            }
                            else
                            {
                                moveUp.Add(fu);
                            }

                            if (fu.externalLocation.Equals(extLocation))
                            {
                                break;
                            }
                        }
                    }

                    // Deleting a folder also deletes every entry below it through folderDelete.
                    // Anything else, including Remove of a folder, queues a single Delete
                    // instruction.
                    if (fu.type == FolderKind && change == ChangeType.Delete)
                    {
                        folderDelete(fu, versionInfo.CurrentVersionInfo, csinf, ChangesInVersion);
                    }
                    else
                    {
                        csinf.newChanges.Add(new ChangeInstruction(fu, ChangeType.Delete));
                        if (ChangesInVersion != null)
                        {
                            ChangesInVersion.Add(new ChangeInstruction(fu, ChangeType.Delete));
                        }
                    }

                    // the fileunit should only be added to the newChanges list and then removed if
                    // it hasn't been sent to a client yet. if it has then move it down and record its
			        // removal.
                    if (change == ChangeType.Remove)
                    {
                        // Remove takes the entry out through RemoveByIdOn, while Delete uses
                        // Remove.
                        versionInfo.CurrentVersionInfo.RemoveByIdOn(fu.id);
                    }
                    else if (change == ChangeType.Delete)
                    {
                        versionInfo.CurrentVersionInfo.Remove(fu.id);
                    }

                    // The parent is bumped only for Delete and only while that parent folder still
                    // exists. It is skipped when the deleted path is itself one of the
                    // MonitorLocations or when the caller set skipReversFol. The merge into the
                    // queue works as in rename.
                    string parentFolder = ZlpPathHelper.GetDirectoryNameFromFilePath(fu.externalLocation);
                    if (ZlpIOHelper.DirectoryExists(parentFolder) && change == ChangeType.Delete &&
                        storparams.MonitorLocations.Contains(fu.externalLocation) == false
                        && skipReversFol == false)
                    {
                        FolderUnit fuP = Namer.change(parentFolder, ChangeType.Change, versionInfo, storparams, csinf, FolderKind, null, false);

                        lock (storparams)
                        {
                            parentLookup.folderUnit.id = fuP.id;
                            int index = csinf.newChanges.IndexOf(parentLookup);

                            if (index != -1)
                            {
                                csinf.newChanges[index].folderUnit = fuP;
                                csinf.newChanges[index].change = ChangeType.Change;
                            }
                            else
                            {
                                csinf.newChanges.Add(new ChangeInstruction(fuP, ChangeType.Change));
                                if (ChangesInVersion != null)
                                {
                                    ChangesInVersion.Add(new ChangeInstruction(fuP, ChangeType.Change));
                                }
                            }
                        }
                    }
                    break;
                case ChangeType.First:
                case ChangeType.Add:
                    // create the new entry
                    fu = new FolderUnit();

                    // A new entry starts at version "0", takes the creation time of the path and
                    // records csinf.VersionName as its first version. The type comes from the
                    // caller because the entry is not on record yet.
                    fu.type = type;
                    fu.externalLocation = extLocation;

                    fu.time = new System.IO.FileInfo(extLocation).CreationTime;

                    fu.version = "0";
                    fu.firstMGVersion = csinf.VersionName;

                    // Files get a stored-copy path now. getNewInternalLocation is called here only
                    // for files, so its folder branch, which appends ".0" to the external path, is
                    // not reached from here.
                    if (fu.type == FileKind)
                    {
                        getNewInternalLocation(fu, storparams);
                    }

                    // Ids come from the counter in csinf, so they increase across all entries
                    // created with the same status object.
                    fu.id = getnewNextID(csinf);

                    // Add, but not First, also bumps the parent. A catalogued parent gets a
                    // Change; an unknown one is added with ChangeType.Add, which repeats this step
                    // one level up. The new entry itself is not queued in csinf.newChanges here,
                    // only its parent.
                    if (change == ChangeType.Add && skipReversFol == false)
                    {
                        // reverance folder
                        parentFolder = ZlpPathHelper.GetDirectoryNameFromFilePath(fu.externalLocation);
                        FolderUnit fuP;
                        if (versionInfo.CurrentVersionInfo.Contains(parentFolder))
                        {
                            fuP = Namer.change(parentFolder, ChangeType.Change, versionInfo, storparams, csinf, FolderKind, null, false);
                        }
                        else
                        {
                            fuP = Namer.change(parentFolder, ChangeType.Add, versionInfo, storparams, csinf, FolderKind, null, false);
                        }

                        lock (storparams)
                        {
                            parentLookup.folderUnit.id = fuP.id;
                            int index = csinf.newChanges.IndexOf(parentLookup);

                            if (index != -1)
                            {
                                csinf.newChanges[index].folderUnit = fuP;
                                csinf.newChanges[index].change = ChangeType.Change;
                            }
                            else
                            {
                                csinf.newChanges.Add(new ChangeInstruction(fuP, ChangeType.Change));
                                if (ChangesInVersion != null)
                                {
                                    ChangesInVersion.Add(new ChangeInstruction(fuP, ChangeType.Change));
                                }
                            }
                        }
                    }

                    // The entry joins the catalogue only after its parent chain has been handled.
                    versionInfo.CurrentVersionInfo.Add(fu);

                    if (fu.externalLocation.Equals(@"C:\Users\jdoe\Documents\My Web Sites\CalvaRa\blog\wp-content\plugins"))
                    {
                        Console.WriteLine(fu.externalLocation);
                    }
                    // Logs every addition with its path and id.
                    global::CalvaRa.Utilities.Util.debug("Namer", "Added " + fu.externalLocation + " " + fu.id);
                    break;
            }

            return fu;
        }

        /// <summary>
        /// Deletes a folder and every entry under it in two passes, so the catalogue is not changed
        /// while it is being enumerated. The first pass collects ids. The second gives each a
        /// Delete instruction and removes it, the folder itself last.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void folderDelete(FolderUnit fu, FolderUnitList currentVersionInfo,
            CurrentStatusInfo csinf, List<ChangeInstruction> ChangesInVersion)
        {
            string folderName = fu.externalLocation;
            // file implementation: delete all
            System.Collections.ArrayList removeThese = new System.Collections.ArrayList(currentVersionInfo.Count);

            foreach(FolderUnit iter in currentVersionInfo)
            {
                // Appending the separator keeps out siblings that only share a prefix: deleting
                // "C:\a\b" matches "C:\a\b\x.txt" but not "C:\a\bc".
                if (iter.externalLocation.StartsWith(folderName + System.IO.Path.DirectorySeparatorChar))
                {
                    removeThese.Add(iter.id);
                }
            }

            removeThese.Add(fu.id);

            // remove collected folderunits
            foreach (ulong id in removeThese)
            {
                // Each unit is read by id for its instruction before Remove takes it out of the
                // list.
                csinf.newChanges.Add(new ChangeInstruction(currentVersionInfo.FolderUnitFromID(id), ChangeType.Delete));
                if (ChangesInVersion != null)
                {
                    ChangesInVersion.Add(new ChangeInstruction(currentVersionInfo.FolderUnitFromID(id), ChangeType.Delete));
                }
                currentVersionInfo.Remove(id);
            }
        }

        /// <summary>
        /// Queues the folder's Rename, then rewrites the path of every entry under the old folder.
        /// With old "C:\a" and new "C:\b", "C:\a\x\f.txt" becomes "C:\b\x\f.txt" and keeps the old
        /// path as oldLocation. Descendant renames go to csinf.newChanges only, not to
        /// ChangesInVersion.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void folderNameChange(FolderUnit fu, FolderUnitList currentVersionInfo,
            CurrentStatusInfo csinf, List<ChangeInstruction> ChangesInVersion)
        {
            // Trailing separators make the prefix test match whole folder names only.
            string newPath = fu.externalLocation + System.IO.Path.DirectorySeparatorChar;
            string oldPath = fu.oldLocation + System.IO.Path.DirectorySeparatorChar;

            csinf.newChanges.Add(new ChangeInstruction(fu, ChangeType.Rename));
            if (ChangesInVersion != null)
            {
                ChangesInVersion.Add(new ChangeInstruction(fu, ChangeType.Rename));
            }
            foreach (FolderUnit iter in currentVersionInfo)
            {
                if (iter.externalLocation.StartsWith(oldPath))
                {
                    string remain = iter.externalLocation.Substring(oldPath.Length);
                    string newVal = newPath + remain;
                    iter.oldLocation = iter.externalLocation;
                    iter.externalLocation = newVal;

                    csinf.newChanges.Add(new ChangeInstruction(iter, ChangeType.Rename));
                }
            }
        }

        /// <summary>
        /// Builds the path of a file's next stored copy from its current copy path and its already
        /// updated fu.version, replacing everything after the last dot. Example: "S\3\report.txt.0"
        /// with version "1" gives "S\3\report.txt.1".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string nextFileVersion(FolderUnit fu, StoreParameters SP)
        {
            // create base next version name
            string retName;
            string namePrefix = "";
            string newVersion = "";
            int dotIndex = 0;
            int letterIndex = 0;
            switch (fu.type)
            {
                case FolderKind:
                    dotIndex = fu.externalLocation.LastIndexOf('.');
                    namePrefix = fu.externalLocation.Substring(0, dotIndex + 1);
                    break;
                case FileKind:
                    string intloc = ZlpPathHelper.GetDirectoryNameFromFilePath(fu.internalLocation);
                    int length = 0;
                    if (ZlpIOHelper.DirectoryExists(intloc))
                    {
                        ZlpFileInfo[] names = ZlpIOHelper.GetFiles(intloc);
                        length = names.Length;
                    }
                    // When the current copy's folder is full, the copy goes to the sibling folder
                    // numbered one higher, which is created. That folder name must parse as an
                    // integer. Example: "S\3" reaching MaxAmountOfFilesPerFolder sends the new
                    // copy to "S\4\report.txt." plus the version.
                    if (length >= SP.MaxAmountOfFilesPerFolder)
                    {
                        // special case because we want something different
                        string tempIntLoc = ZlpPathHelper.GetFileNameFromFilePath(intloc);
                        int dirnum = Convert.ToInt32(tempIntLoc);
                        dirnum++;
                        tempIntLoc = ZlpPathHelper.GetDirectoryNameFromFilePath(intloc) + System.IO.Path.DirectorySeparatorChar + dirnum;
                        ZlpIOHelper.CreateDirectory(tempIntLoc);
                        tempIntLoc = tempIntLoc + System.IO.Path.DirectorySeparatorChar + ZlpPathHelper.GetFileNameFromFilePath(fu.internalLocation);

                        dotIndex = tempIntLoc.LastIndexOf('.');
                        namePrefix = tempIntLoc.Substring(0, dotIndex + 1);
                    }
                    else
                    {
                        // general case
                        dotIndex = fu.internalLocation.LastIndexOf('.');
                        namePrefix = fu.internalLocation.Substring(0, dotIndex + 1);
                    }
                    break;
            }
            newVersion = namePrefix;


            //loop until availible name is found
            letterIndex = -1;

            // The first try is prefix + version, because newVersion advances only after retName is
            // built. If that file exists, later tries put Util.getLetterVersion(0), (1), ...
            // between prefix and version until a free name is found.
            do
            {
                letterIndex++;
                retName = newVersion + fu.version;
                newVersion = namePrefix + Util.getLetterVersion(letterIndex);
            }
            while (ZlpIOHelper.FileExists(retName));

            return retName;
        }

        /// <summary>
        /// Returns the first entry, in the dictionary's enumeration order, whose external path
        /// matches extLocation and whose folder or file no longer exists on disk. Matches that
        /// still exist, or are of neither kind, are skipped. Returns null when extLocation is null
        /// or nothing qualifies.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static FolderUnit returnVersionerDFU(string extLocation, IDictionary<UInt64, FolderUnit> currentVersionInfo)
        {
            if (extLocation == null)
            {
                return null;
            }

            foreach (FolderUnit iter in currentVersionInfo.Values)
            {
                if (iter.ExtEquals(extLocation))
                {
                    if (iter.type == FolderKind && ZlpIOHelper.DirectoryExists(extLocation) == false)
                    {
                        return iter;
                    }
                    else if (iter.type == FileKind && ZlpIOHelper.FileExists(extLocation) == false)
                    {
                        return iter;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first entry matching extLocation by ExtEquals, whatever is on disk. Returns
        /// null when extLocation is null or nothing matches.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static FolderUnit returnVersionerFU(string extLocation, IDictionary<UInt64, FolderUnit> currentVersionInfo)
        {
            if (extLocation == null)
            {
                return null;
            }

            foreach (FolderUnit iter in currentVersionInfo.Values)
            {
                if (iter.ExtEquals(extLocation))
                {
                    return iter;
                }
            }

            return null;
        }

        /// <summary>
        /// Chooses a new file's stored-copy path under StoreParams.LocationToStoreFiles, in the
        /// highest numbered subfolder, or in the next number when that one is full. Example:
        /// "C:\docs\report.txt" at version "0", with subfolders "0" to "2" and room in "2", gives
        /// store + "\2\report.txt.0". The path is written to fu.internalLocation and returned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string getNewInternalLocation(FolderUnit fu, StoreParameters StoreParams)
        {
            // For folders the only change to the entry is ".0" appended to its external path; no
            // internal location is chosen.
            if (fu.type == FolderKind)
            {
                fu.externalLocation = fu.externalLocation + ".0";
            }

            //check if store folder exists
            if (!ZlpIOHelper.DirectoryExists(StoreParams.LocationToStoreFiles))
            {
                //create the store folder
                ZlpIOHelper.CreateDirectory(StoreParams.LocationToStoreFiles);
            }

            if (fu.type == FileKind)
            {
                ZlpDirectoryInfo[] dirInfo = ZlpIOHelper.GetDirectories(StoreParams.LocationToStoreFiles);
                int place = 0;
                int num = 0;
                string dirName;
                // Subfolders whose names are not integers are skipped. With none numbered, place
                // stays 0 and folder "0" is used.
                foreach (ZlpDirectoryInfo d in dirInfo)
                {
                    dirName = d.FullName;
                    try
                    {
                        num = Convert.ToInt32(ZlpPathHelper.GetFileNameFromFilePath(dirName));
                        if (num > place)
                        {
                            place = num;
                        }
                    }
                    catch (FormatException)
                    {
                        //since we are only interested with directories with numbers
                    }
                }

                string fileDir = StoreParams.LocationToStoreFiles + System.IO.Path.DirectorySeparatorChar + System.Convert.ToString(place);

                if (!ZlpIOHelper.DirectoryExists(fileDir))
                {
                    ZlpIOHelper.CreateDirectory(fileDir);
                }

                ZlpFileInfo[] fileInfo = ZlpIOHelper.GetFiles(fileDir);
                string[] fileNames = new string[fileInfo.Length];

                for(int i = 0; i < fileInfo.Length; i++)
                {
                    fileNames[i] = fileInfo[i].FullName;
                }

                // A folder holding MaxAmountOfFilesPerFolder files or more moves the copy to place
                // + 1, which is created here. The count includes files only.
                if (fileNames.Length >= StoreParams.MaxAmountOfFilesPerFolder)
                {
                    place++;
                    ZlpIOHelper.CreateDirectory(StoreParams.LocationToStoreFiles + System.IO.Path.DirectorySeparatorChar + System.Convert.ToString(place));
                }

                string storeFolder = StoreParams.LocationToStoreFiles + System.IO.Path.DirectorySeparatorChar + System.Convert.ToString(place);

                // append persumet structure
                int iKeyIndex = fu.externalLocation.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                // The substring from the last separator keeps that separator, so the file name
                // joins storeFolder directly, followed by "." and the version.
                string internalPath = fu.externalLocation.Substring(iKeyIndex);
                internalPath = storeFolder + internalPath + "." + fu.version;

                int attemptNum = 0;
                // On a name clash, the path is passed through Util.removeVersion. From the second
                // retry on, the previous attempt number is cut at its last occurrence. Then the
                // current attempt number and ".0" are appended, with attempts counting 0, 1, 2,
                // ... until the path is free.
                while (ZlpIOHelper.FileExists(internalPath))
                {
                    internalPath = Util.removeVersion(internalPath);
                    iKeyIndex = internalPath.LastIndexOf(Convert.ToString(attemptNum - 1));
                    if (attemptNum > 0 && iKeyIndex > 0)
                    {
                        internalPath = internalPath.Substring(0, iKeyIndex);
                    }
                    internalPath = internalPath + Convert.ToString(attemptNum);
                    internalPath = internalPath + ".0";

                    attemptNum++;
                }

                fu.internalLocation = internalPath;

            }
            return fu.internalLocation;
        }

        /// <summary>
        /// Increments the shared counter in csIn and returns it, so a counter at 0 hands out 1.
        /// When the ulong wraps from its maximum to 0, the extra increment makes the result 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static ulong getnewNextID(CurrentStatusInfo csIn)
        {
            csIn.nextID++;
            if (csIn.nextID == 0)
            {
                // our uninit value...cant use it
                csIn.nextID++;
            }
            return csIn.nextID;
        }
    }
}
