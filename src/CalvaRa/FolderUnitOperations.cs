/*
 * Compares snapshots of tracked files and folders, held as FolderUnitList entries keyed by id, and
 * turns the differences into delete, rename, add and change instructions that are then carried out
 * on disk. changeToInstructions diffs two snapshots into a ChangeListDRAC, and compareToPresent
 * checks one snapshot against what is actually under the monitor locations. performChanges
 * consumes a ChangeListDRAC in a fixed order: deletes first, then renames in two rounds through
 * temporary names, then adds, then changes. It hands each unit to perform, which edits the disk
 * and the curVers snapshot in place and appends a record of what it did to a caller-supplied list.
 * folderNameChange and folderDelete carry a folder's rename or removal down to its children in
 * curVers by path prefix, and every path they move away from or remove is reported to the
 * IChangeProcessed through addFolderToIgnore.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Threading;
using ZetaLongPaths;
using CalvaRa.Utilities;
using CalvaRa.Types;
using System.Security.AccessControl;
using System.Runtime.CompilerServices;

namespace CalvaRa
{
    public class FolderUnitOperations
    {
        /// <summary>
        /// Type tags compared against FolderUnit.type. perform and compareToPresent do nothing for
        /// a unit whose type is neither value, while changeToInstructions treats any type other
        /// than FILE like a folder.
        /// </summary>
        private const int FILE = 60;
        private const int FOLDER = 34;

        /// <summary>
        /// Instructions grouped by kind so that performChanges can run all deletes, then all
        /// renames, then all adds, then all changes; the constructor makes every list non-null so
        /// callers can add to them directly.
        /// </summary>
        public class ChangeListDRAC
        {
            public List<ChangeInstruction> deleteChanges;
            public List<ChangeInstruction> renameChanges;
            public List<ChangeInstruction> addChanges;
            public List<ChangeInstruction> changeChanges;

            public ChangeListDRAC()
            {
                deleteChanges = new List<ChangeInstruction>();
                renameChanges = new List<ChangeInstruction>();
                addChanges = new List<ChangeInstruction>();
                changeChanges = new List<ChangeInstruction>();
            }
        }

        /// <summary>
        /// Diffs two snapshots by id. Each unit in To is looked up in From by its id, so identity
        /// across snapshots is the id and not the path; units that still match yield nothing. A
        /// unit in To with no counterpart becomes an Add, a changed file becomes a Change, an Add
        /// (possibly with a Delete of the old copy) or a Rename, and a folder whose path moved
        /// becomes a Rename. A second pass turns ids that exist only in From into Deletes.
        /// oldLocation is written onto the unit inside To itself, so the caller's To list is
        /// changed as well as the instruction.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ChangeListDRAC changeToInstructions(FolderUnitList From, FolderUnitList To)
        {
            ChangeListDRAC cList = new ChangeListDRAC();
            FolderUnit unit;
            // ct is reset for each mismatch, and if no branch below sets it, the switch adds
            // nothing; for example, a folder that fails Matches but keeps its external path
            // produces no instruction at all.
            ChangeType ct = ChangeType.None;
            foreach (FolderUnit unittoComp in To)
            {
                unit = From.FolderUnitFromID(unittoComp.id);
                if (unit == null || !unit.Matches(unittoComp))//no match
                {
                    ct = ChangeType.None;
                    if (unit == null)
                    {
                        // No unit with this id existed before, so the whole unit is new.
                        ct = ChangeType.Add;
                    }

                    else if (unit.type == FILE) //if its a file  i need to make sure that it isn't jsut a edit
                    {
                        // A different internal location means the stored copy changed. Example: id
                        // 7 goes from internal A at C:\x\a.txt to internal B at C:\x\a.txt, which
                        // becomes a Change; moving it to C:\y\a.txt with internal B instead yields
                        // a Delete of the old unit plus an Add.
                        if (!unit.internalLocation.Equals(unittoComp.internalLocation)) //i need to check if the map is the same file (delete original file, and add mapped copy)
                        {

                            if (!unit.externalLocation.Equals(unittoComp.externalLocation))
                            {//I need to delete the file if I changed the location of the mapped copy
                                // The old external file is only scheduled for deletion if it is
                                // still on disk; the Add is chosen either way.
                                if (ZlpIOHelper.FileExists(unit.externalLocation))
                                {
                                    // The Delete carries the From unit, so it targets the old
                                    // external path rather than the new one.
                                    cList.deleteChanges.Add(new ChangeInstruction(new FolderUnit(unit), ChangeType.Delete));
                                }
                                ct = ChangeType.Add;
                            }
                            else
                            {
                                ct = ChangeType.Change;
                            }
                        }
                        else
                        {
                            // The stored copy is the same, so any other difference is handled as
                            // moving the external file from the From unit's path; oldLocation is
                            // what perform later moves from.
                            ct = ChangeType.Rename; //file rename
                            unittoComp.oldLocation = unit.externalLocation;
                        }
                    }
                    else if (!unittoComp.externalLocation.Equals(unit.externalLocation)) //folder rename
                    {
                        ct = ChangeType.Rename;
                        unittoComp.oldLocation = unit.externalLocation;
                    }


                    Util.debug("FolderUnit", "Writer " + unittoComp.externalLocation + " " + ct);
                    // Every chosen kind is wrapped around a new FolderUnit built from the To unit
                    // and filed into its own list.
                    switch (ct)
                    {
                        case ChangeType.Delete:
                            cList.deleteChanges.Add(new ChangeInstruction(new FolderUnit(unittoComp), ct));

                            break;
                        case ChangeType.Rename:
                            cList.renameChanges.Add(new ChangeInstruction(new FolderUnit(unittoComp), ct));

                            break;
                        case ChangeType.Add:
                            cList.addChanges.Add(new ChangeInstruction(new FolderUnit(unittoComp), ct));
                            break;
                        case ChangeType.Change:
                            cList.changeChanges.Add(new ChangeInstruction(new FolderUnit(unittoComp), ct));
                            break;
                    }
                }


            }
            // Ids present in From but missing from To were removed between snapshots.
            foreach (ulong ID in From.IDs)
            {

                if (!To.Contains(ID))
                {
                    // To has no record for this id, so the Delete is built from the From unit,
                    // which holds the path to remove.
                    cList.deleteChanges.Add(new ChangeInstruction(new FolderUnit(From.FolderUnitFromID(ID)), ChangeType.Delete));

                }

            }


            return cList;

        }

        /// <summary>
        /// Returns the path itself when it is already a directory. Otherwise it walks up one parent
        /// at a time and returns the first ancestor that exists as a file, which is a file
        /// occupying a spot where a directory is needed. If no ancestor is such a file it returns
        /// null. Example: for C:\a\b\c where C:\a is a file, C:\a\b is checked first and is not a
        /// file, then C:\a is, so C:\a is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String DeterMineConflict(String path)
        {
            if (ZlpIOHelper.DirectoryExists(path))
            {
                //I need to make sure that the directory exists
                return path;
            }

            // The walk stops once the ancestor is null or empty or ends with the volume separator
            // character, so it never climbs past the volume root.
            String ancestor = path;

            //I need to check the path up to the the volume seperator
            while (!String.IsNullOrEmpty(ancestor) && !ancestor.EndsWith(Convert.ToString(Path.VolumeSeparatorChar)))
            {
                ancestor = ZlpPathHelper.GetDirectoryNameFromFilePath(ancestor);
                if (ZlpIOHelper.FileExists(ancestor))
                {

                    return ancestor;
                }
            }

            return null;

        }

        /// <summary>
        /// Optionally removes one path and then optionally copies copyFrom to copyTo through the
        /// temp folder. Failures are returned as the exception instead of being thrown, and null
        /// means nothing failed. The removal runs first and a failure there stops the method before
        /// any copying. When Util.Copy reports false, the move is skipped and the method still
        /// returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Exception MakeChange(String copyFrom, String copyTo, String LocationOfTmp, String pathRemove, TaskGroup group)
        {

            if (pathRemove != null)
            {

                try
                {

                    // pathRemove may be a directory, removed recursively, or a file; a path that
                    // is neither is left alone without error.
                    if (ZlpIOHelper.DirectoryExists(pathRemove))
                    {
                        ZlpIOHelper.DeleteDirectory(pathRemove, true);
                    }
                    else if (ZlpIOHelper.FileExists(pathRemove))
                    {
                        ZlpIOHelper.DeleteFile(pathRemove);
                    }
                }
                catch (Exception ex)
                {
                    return ex;
                }
            }
            int taskID;
            // Copying needs both ends; if either is null only the removal above takes place.
            if (copyFrom != null && copyTo != null)
            {
                taskID = group.AddTask("Copying " + copyTo, "Creating copy of " + copyTo, -1, null);
                // The temp file takes only the source's file name, e.g. D:\store\abc.dat with
                // LocationOfTmp D:\tmp is staged as D:\tmp\abc.dat.
                String LocationOfTmpFile = LocationOfTmp + Path.DirectorySeparatorChar + ZlpPathHelper.GetFileNameFromFilePath(copyFrom);

                if (Util.Copy(copyFrom, LocationOfTmpFile, group, taskID))
                {
                    group.UpDateTask(taskID, Task.DETAIL, "Moving ");
                    try
                    {//i need to make sure that the file is closed before I try to delete it
                        // An existing target is removed first so the staged file can be moved into
                        // its name.
                        if (ZlpIOHelper.FileExists(copyTo))
                            ZlpIOHelper.DeleteFile(copyTo);
                    }
                    catch (Exception t)
                    {
                        return t;
                    }
                    try
                    {
                        // The target's parent folder is created so that the move has somewhere to
                        // land.
                        ZlpIOHelper.CreateDirectory(ZlpPathHelper.GetDirectoryNameFromFilePath(copyTo));

                        System.IO.Win32File.Move(LocationOfTmpFile, copyTo);

                    }
                    catch (Exception e)
                    {

                        group.UpDateTask(taskID, Task.ERROR, e.Message);
                        group.UpDateTask(taskID, Task.STATUS, Task.FAILED);
                        return e;
                    }

                    // The task is marked complete only after the move succeeded.
                    group.UpDateTask(taskID, Task.STATUS, Task.COMPLETE);
                }


            }

            return null;

        }

        /// <summary>
        /// Checks a snapshot against the disk. First each cataloged unit is examined: hidden files
        /// are skipped, existing files are compared with their stored copies, and missing files or
        /// folders are counted and become Deletes. Then the entries under the monitor locations are
        /// counted. If the missing count plus the present count is more than the number of units
        /// examined, or any listing failed, everything under the monitor locations is rescanned and
        /// each path not in the catalog becomes an Add. Change and Delete instructions hold the
        /// catalog's own unit objects, and Add instructions hold new units built from the path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<ChangeInstruction> compareToPresent(FolderUnitList From, IList<string> MonitorLocations)
        {
            //for this I need to 1 check if all the files I have cataloged are still there
            List<FolderUnit> allFiles = new List<FolderUnit>();
            // allFiles is the pool of cataloged units that are ticked off as their paths are found
            // again during a rescan.
            allFiles.AddRange(From);
            List<ChangeInstruction> addToChange = new List<ChangeInstruction>();
            // missingFiles counts cataloged files and folders no longer on disk, and cntOfCompare
            // counts every unit examined, including hidden files that are skipped later.
            int missingFiles = 0;//I need to check if all of the files that I have catalgoed are there and unmooed
            int cntOfCompare = 0;
            foreach (FolderUnit unit in From)
            {
                cntOfCompare++;
                if (unit.type == FILE)
                {
                    if (ZlpIOHelper.FileExists(unit.externalLocation))
                    {
                        try
                        {
                            // Hidden files are left out of the content check. If reading the
                            // attributes throws, the file is treated as not hidden and checked
                            // normally.
                            ZetaLongPaths.Native.FileAttributes fa = ZlpIOHelper.GetFileAttributes(unit.externalLocation);
                            if ((fa & ZetaLongPaths.Native.FileAttributes.Hidden) == ZetaLongPaths.Native.FileAttributes.Hidden)
                            {
                                continue;
                            }
                        }
                        catch
                        {

                        }
                    }

                    // The existence test is repeated because the hidden check above only ran when
                    // the file existed.
                    if (ZlpIOHelper.FileExists(unit.externalLocation))
                    {
                        // The stored internal copy is compared with the live external file, and
                        // any difference schedules a Change for this unit.
                        if (Util.NOT_MATCH == Util.fileCompare(unit.internalLocation, unit.externalLocation))
                        {
                            addToChange.Add(new ChangeInstruction(unit, ChangeType.Change));
                        }

                    }
                    else
                    {
                        // A missing file is both counted and scheduled for deletion from the
                        // catalog side.
                        missingFiles++;
                        //add to the addTOChanges list of changes I need to make;
                        addToChange.Add(new ChangeInstruction(unit, ChangeType.Delete));

                    }
                }
                else if (unit.type == FOLDER)
                {
                    // Folders are only checked for existence; there is no content to compare.
                    if (!ZlpIOHelper.DirectoryExists(unit.externalLocation))
                    {
                        missingFiles++;
                        addToChange.Add(new ChangeInstruction(unit, ChangeType.Delete));

                    }
                }
            }
            // presentCount is the number of entries now found under the monitor locations; a
            // monitor location that is a single file counts as one.
            int presentCount = 0;
            bool listingFailed = false;

            foreach (String monLoc in MonitorLocations)
            {
                if (ZlpIOHelper.DirectoryExists(monLoc))
                {
                    try
                    {
                        // If listing a location throws, listingFailed forces the rescan below,
                        // even when the counts would not.
                        presentCount += Util.GetDirectoriesAndFile(monLoc).Count;
                    }
                    catch (Exception)
                    {
                        listingFailed = true;
                    }
                }
                else if (ZlpIOHelper.FileExists(monLoc))
                {
                    presentCount++;
                }

            }


            // Worked example: with 10 units examined and 1 missing, a listing of 9 entries gives 1
            // + 9 = 10, which is not more than 10, so there is no rescan; a listing of 10 entries
            // gives 11 and triggers it.
            if ((missingFiles + presentCount) > cntOfCompare || listingFailed)
            {//if I have more or the same as the filere that the missing files plus the new stuff
             //I am doing something wrong and I should reindex
                allFiles.Clear();
                //we need to add everyone again

                allFiles.AddRange(From);
                // Each monitor location is rescanned, folders first and then files. Every path
                // found is matched against the pool by exact external path and type, and a matched
                // unit leaves the pool so it cannot match twice. Paths with no match become Add
                // instructions.
                foreach (String mon in MonitorLocations)
                {
                    if (ZlpIOHelper.DirectoryExists(mon))
                    {
                        try
                        {
                            List<String> folders = Util.GetDirectories(mon);
                            // The monitor location itself is dropped from the folder list so the
                            // root is not reported as a newly added folder.
                            folders.Remove(mon);
                            foreach (String folderCatched in folders)
                            {
                                FolderUnit foundToRemove = null;
                                //I need to check the fileUnit to see if its there already or if its a added folder;
                                foreach (FolderUnit fi in allFiles)
                                {
                                    if (fi.externalLocation.Equals(folderCatched) && fi.type == FOLDER)
                                    {
                                        foundToRemove = fi;
                                        break;
                                    }
                                }
                                if (foundToRemove != null)
                                {
                                    allFiles.Remove(foundToRemove);
                                }
                                if (foundToRemove == null)
                                {
                                    //if It is not we need to changeAdd it
                                    addToChange.Add(new ChangeInstruction(new FolderUnit(folderCatched, FOLDER), ChangeType.Add));
                                }

                            }
                        }
                        catch (Exception)
                        {
                        }
                        //do the same looking the files
                        try
                        {
                            // A failure while listing folders leaves the Adds already produced in
                            // place and still goes on to the files here.
                            List<String> filesCatched = Util.GetFiles(mon);
                            foreach (String fileCatched in filesCatched)
                            {
                                FolderUnit foundToRemove = null;
                                //I need to check the fileUnit to see if its there already or if its a added folder;
                                foreach (FolderUnit fi in allFiles)
                                {
                                    // The type must be FILE as well, so a folder and a file
                                    // recorded at the same path never stand in for each other.
                                    if (fi.externalLocation.Equals(fileCatched) && fi.type == FILE)
                                    {
                                        foundToRemove = fi;
                                        break;
                                    }
                                }
                                if (foundToRemove != null)
                                {
                                    allFiles.Remove(foundToRemove);
                                }
                                if (foundToRemove == null)
                                {
                                    //if It is not we need to changeAdd it
                                    addToChange.Add(new ChangeInstruction(new FolderUnit(fileCatched, FILE), ChangeType.Add));
                                }

                            }
                        }
                        catch (Exception)
                        {
                        }

                    }
                    else if (ZlpIOHelper.FileExists(mon))
                    {
                        // A monitor location that is itself a file is matched against the pool on
                        // its own.
                        try
                        {
                            FolderUnit foundToRemove = null;
                            //I need to check the fileUnit to see if its there already or if its a added folder;
                            foreach (FolderUnit fi in allFiles)
                            {
                                if (fi.externalLocation.Equals(mon) && fi.type == FILE)
                                {
                                    foundToRemove = fi;
                                    break;
                                }
                            }
                            if (foundToRemove != null)
                            {
                                allFiles.Remove(foundToRemove);
                            }
                            if (foundToRemove == null)
                            {
                                addToChange.Add(new ChangeInstruction(new FolderUnit(mon, FILE), ChangeType.Add));
                            }
                        }
                        catch (Exception)
                        {
                        }

                    }

                }
            }
            // Dumps the final instruction list to the debug log between the markers "Needed" and
            // "End".
            Util.debug("Writer", "Needed");
            foreach (ChangeInstruction ci in addToChange)
            {
                Util.debug("Writer", ci.change + " " + ci.folderUnit.externalLocation);

            }
            Util.debug("Writer", "End");
            return addToChange;
        }

        /// <summary>
        /// Carries out a ChangeListDRAC on disk and in curVers. Deletes run first, then renames
        /// through temporary names, then adds and then changes in repeated passes until a pass
        /// makes no progress. The instructions are changed in place: adds and changes that finish
        /// are removed from ChangeList's own lists, and a kind of None becomes First. The returned
        /// list collects what perform records for deletes, adds and changes; renames are given a
        /// throwaway list, so they are not recorded there.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<ChangeInstruction> performChanges(ChangeListDRAC ChangeList, FolderUnitList curVers, IChangeProcessed chapr, String LocationOfTmp, TaskGroup group, MonitorGroupChanges m_MGChanges, IList<string> MonitorLocations)
        {
            FolderUnit curUnit;

            List<ChangeInstruction> ReverseChanges = new List<ChangeInstruction>();

            // A delete only runs if curVers still holds the id, and it is performed on curVers'
            // unit, so the path removed is the one curVers records rather than the one on the
            // instruction.
            foreach (ChangeInstruction change in ChangeList.deleteChanges)
            {

                //I need to make sure it exist first
                curUnit = curVers.FolderUnitFromID(change.folderUnit.id);
                if (curUnit != null)
                {
                    Util.debug("FolOp", "Perform: Delete " + curUnit.externalLocation);
                    perform(ChangeType.Delete, curUnit, curVers, chapr, LocationOfTmp, ReverseChanges, group);
                }
            }

            // tempNumber is shared by every rename in this call, so each temp name uses a counter
            // value that no earlier rename used.
            Util.debug("Writer", "Rename Order End");
            //There is an issue where when I go to reverse the renames I will end up with a bunch of rename collisions
            long tempNumber = 0;

            //if we have 2 pairs of files where we want to swap them directly (reverse the list of changes triggered by swapping
            //then it would go a - b then b - a both at about the same time
            //what we need to do is possibly change the name to a Id path? then change it to to where it belongs
            //this is just in case of an edge case where we have the transferring to replace deleted files
            {

                // Working copy of the renames; each pass handles the ones whose parent is not
                // itself a pending rename target and defers the rest.
                List<ChangeInstruction> chListPerforming = new List<ChangeInstruction>();

                chListPerforming.AddRange(ChangeList.renameChanges);


                List<ChangeInstruction> orderedChanges = new List<ChangeInstruction>();

                // First round: every rename is moved to a temporary name next to its target, so
                // that swaps such as a to b and b to a cannot collide. Renames whose parent folder
                // is the target of another pending rename are deferred to the next pass, so outer
                // folders move before their contents. The loop ends when a pass defers nothing.
                // Example: renames to C:\new and C:\new\f.txt: the file is deferred, C:\new goes
                // to a temp name, and the next pass handles the file alone.
                do
                {

                    orderedChanges.Clear();
                    String tempName, oldLocation;
                    foreach (ChangeInstruction changeToRename in chListPerforming)
                    {
                        //I need to get its parent Directoy path and make sure that none of the other rename changes has it in its path
                        String parentDir = ZlpPathHelper.GetDirectoryNameFromFilePath(changeToRename.folderUnit.externalLocation);
                        bool parentRenamed = false;
                        bool tempNameTaken = false;
                        foreach (ChangeInstruction possiblyCollideCI in chListPerforming)
                        {
                            // Only the pending list is searched, so after a pass the parent check
                            // sees only the renames that were deferred.
                            if (possiblyCollideCI.folderUnit.externalLocation.Equals(parentDir))
                            {
                                parentRenamed = true;
                                break;
                            }
                        }

                        if (parentRenamed)
                        {
                            orderedChanges.Add(changeToRename);
                        }
                        else
                        {
                            do
                            {
                                do
                                {
                                    // The temp name is the target's parent plus the counter; e.g.
                                    // target C:\data\b.txt with counter 3 gives C:\data\3, and the
                                    // counter keeps rising while that path already exists on disk.
                                    tempNumber++;
                                    //I need to keep creating a new temp name until its not collding with an actual folder
                                    tempName = ZlpPathHelper.GetDirectoryNameFromFilePath(changeToRename.folderUnit.externalLocation) + Path.DirectorySeparatorChar + tempNumber;
                                } while (ZlpIOHelper.FileExists(tempName) || ZlpIOHelper.DirectoryExists(tempName));
                                //I need to make sure that the temp name is not orrupting any of the others
                                tempNameTaken = false;
                                {
                                    // A temp name equal to any rename's final target, pending or
                                    // not, is also rejected and the counter advanced again.
                                    foreach (ChangeInstruction possiblyCollideCI in ChangeList.renameChanges)
                                    {
                                        if (possiblyCollideCI.folderUnit.externalLocation.Equals(tempName))
                                        {
                                            tempNameTaken = true;
                                            break;
                                        }
                                    }
                                }
                            } while (tempNameTaken);
                            //We need to rename the folder to a temp name first

                            //What about if we have a collison in location, we need to keep a pointer to the location in the current version

                            oldLocation = changeToRename.folderUnit.externalLocation;
                            // externalLocation is set to the temp name only for the duration of
                            // this perform call, so the unit moves from its oldLocation into the
                            // temp path.
                            changeToRename.folderUnit.externalLocation = tempName;
                            Util.debug("FolOp", "Perform: Rename " + changeToRename.folderUnit.externalLocation + " From " + changeToRename.folderUnit.oldLocation + " " + changeToRename.folderUnit.id);

                            perform(ChangeType.Rename, changeToRename.folderUnit, curVers, chapr, LocationOfTmp, new List<ChangeInstruction>(), group);
                            // After a folder moves, Util.folderNameChangeOldLoc is given the whole
                            // rename list together with this unit.
                            if (changeToRename.change == ChangeType.Rename && changeToRename.folderUnit.type == FOLDER)
                            {//we need to change the old location of the file
                                //we are that we are renaming it here so we can catch the original location

                                //to avoid the emissions we need to rename the folder to a different temp name first,
                                //then temp it to the appropriate location

                                Util.folderNameChangeOldLoc(changeToRename.folderUnit, ChangeList.renameChanges);

                            }
                            // The temp path becomes the source for the second round and the real
                            // target is restored, so the next perform moves temp to final.
                            changeToRename.folderUnit.oldLocation = tempName;
                            changeToRename.folderUnit.externalLocation = oldLocation;

                        }
                    }
                    chListPerforming.Clear();
                    chListPerforming.AddRange(orderedChanges);



                } while (orderedChanges.Count > 0);
                // Second round, in the original list order: each unit is moved from its temp name
                // to its final path.
                foreach (ChangeInstruction change in ChangeList.renameChanges)
                {
                    Util.debug("FolOp", "Perform: Rename " + change.folderUnit.externalLocation + " From " + change.folderUnit.oldLocation + " " + change.folderUnit.id);
                    //if we're not removing monitors then we are just changing the root monitor to a different location, only change it if its not the path we are removing
                    //so if the monitorLocation is not null and its not equal to the external location of the change we need to pass it on to the MG
                    perform(ChangeType.Rename, change.folderUnit, curVers, chapr, LocationOfTmp, new List<ChangeInstruction>(), group);


                    // When the unit carries an original monitor location that differs from its new
                    // path, the monitor group is told about the new path.
                    if (change.folderUnit.OriginalMonitorLocation != null && !change.folderUnit.OriginalMonitorLocation.Equals(change.folderUnit.externalLocation))
                    {
                        m_MGChanges.HandleMonitorGroupNameCha(change.folderUnit.OriginalMonitorLocation, change.folderUnit.externalLocation);
                    }

                    if (change.change == ChangeType.Rename && change.folderUnit.type == FOLDER)
                    {//we need to change the old location of the file
                        //we are that we are renaming it here so we can catch the original location
                        Util.folderNameChangeOldLoc(change.folderUnit, ChangeList.renameChanges);
                    }


                }
            }





            // fileDirExists and dirFound hold the parent-folder check for the instruction
            // currently being looked at; doneChanges collects instructions that are finished
            // within one pass.
            bool fileDirExists = false, dirFound = false;
            int cntBeforeLoop = 0;
            List<ChangeInstruction> doneChanges = new List<ChangeInstruction>();




            // Pass 0 handles the adds and pass 1 the changes, so every add has been tried before
            // any change.
            for (int timesThrough = 0; timesThrough < 2; timesThrough++)
            {
                List<ChangeInstruction> chListPerforming;
                Util.debug("FolOp", "1 ");
                if (timesThrough == 0)
                {
                    Util.debug("FolOp", "2 ");
                    // chListPerforming refers to the caller's list itself, so the removals below
                    // empty ChangeList.addChanges and ChangeList.changeChanges.
                    chListPerforming = ChangeList.addChanges;
                }
                else
                {
                    Util.debug("FolOp", "3 ");
                    chListPerforming = ChangeList.changeChanges;
                }






                Util.debug("FolOp", "4 ");



                // cntBeforeLoop counts instructions still pending. A pass that removes nothing
                // leaves it equal to tempLoopCount, and that ends the loop.
                cntBeforeLoop = chListPerforming.Count;

                int tempLoopCount;


                // Each pass performs every pending instruction whose parent folder is ready.
                // Example with adds for C:\n\m\f.txt, C:\n\m and C:\n in that order: in pass one
                // the first two are deferred because their parents are pending adds not yet in
                // curVers, and C:\n is created; passes two and three create C:\n\m and then the
                // file.
                do
                {
                    Util.debug("FolOp", "5");
                    //Continue while there are still changes to make or the change list resolves its self
                    tempLoopCount = cntBeforeLoop;
                    Util.debug("FolOp", "cntBeforeloop " + tempLoopCount);
                    Util.debug("FolOp", "6");
                    foreach (ChangeInstruction change in chListPerforming)
                    {
                        Util.debug("FolOp", "7");
                        //KNow that we are dealing with adding directories I need to be considering that the new directories might not be in the changeList as an add because when it gets ordered?
                        curUnit = curVers.FolderUnitFromID(change.folderUnit.id);
                        Util.debug("FolOp", "8");

                        // The instruction is still needed if a non-delete unit is missing from
                        // curVers, a deleted unit is still in curVers, or the unit in curVers no
                        // longer matches; otherwise it is already satisfied and is marked done.
                        bool doPerform = false;

                        if (curUnit == null && change.change != ChangeType.Delete)
                        {
                            doPerform = true;
                        }
                        else if (curUnit != null && change.change == ChangeType.Delete)
                        {
                            doPerform = true;
                        }
                        else if (curUnit != null && !curUnit.Matches(change.folderUnit))
                        {
                            doPerform = true;
                        }

                        Util.debug("FolOp", "do Perform " + doPerform);



                        Util.debug("FolOp", "9");
                        if (doPerform)
                        {//we need to make sure it actually needs to be perfored
                            Util.debug("FolOp", "10");
                            if (change.change == ChangeType.None)
                            {
                                // perform treats First the same as Add and Change, so an
                                // instruction with no kind still results in a create or copy.
                                change.change = ChangeType.First;
                            }
                            Util.debug("FolOp", "11");

                            String dir = ZlpPathHelper.GetDirectoryNameFromFilePath(change.folderUnit.externalLocation);
                            fileDirExists = false;
                            dirFound = false;
                            Util.debug("FolOp", "Checking if parent directory exist " + dir);
                            foreach (ChangeInstruction other in chListPerforming)
                            {
                                Util.debug("FolOp", "12");
                                Util.debug("FolOp", "Changes T " + other.change + " L " + other.folderUnit.externalLocation);
                                // When the parent is itself a pending instruction, it counts as
                                // existing only once curVers holds its id; otherwise this one
                                // waits for a later pass.
                                if (other.folderUnit.externalLocation.Equals(dir))
                                {
                                    Util.debug("FolOp", "13");

                                    Util.debug("FolOp", "dirFound " + dirFound);

                                    //If we find the directory in our list of directories in our list of  changes we know it exists
                                    dirFound = true;

                                    if (!curVers.Contains(other.folderUnit.id))
                                    {
                                        break;
                                    }
                                    Util.debug("FolOp", "14");
                                    //I need to make sure that the folder exist
                                    fileDirExists = true;
                                    Util.debug("FolOp", "dirExist " + fileDirExists);
                                    break;
                                }

                            }
                            Util.debug("FolOp", "15");
                            if (!dirFound)
                            {
                                // A parent that is not among the pending instructions is looked up
                                // on disk instead.
                                fileDirExists = ZlpIOHelper.DirectoryExists(dir);
                            }
                            Util.debug("FolOp", "16");
                            Util.debug("FolOp", "dirFound 2 " + dirFound);
                            Util.debug("FolOp", "dirExist 2 " + fileDirExists);
                            if (fileDirExists)//if the directories already exist we can perform the change
                            {
                                Util.debug("FolOp", "17");
                                // For adds and renames, a target path that already exists as a
                                // file or folder is counted as done without calling perform; a
                                // Change still goes through perform, which replaces what is there.
                                if (change.change == ChangeType.Rename || change.change == ChangeType.Add)
                                {// I am over protecteing but if it already exist then we are golden
                                    Util.debug("FolOp", "18");
                                    if (ZlpIOHelper.DirectoryExists(change.folderUnit.externalLocation) || ZlpIOHelper.FileExists(change.folderUnit.externalLocation))
                                    {
                                        Util.debug("FolOp", "19");
                                        Util.debug("FolOp", "Continue Because  " + change.folderUnit.externalLocation + " exist");
                                        doneChanges.Add(change);
                                        continue;
                                    }

                                }
                                Util.debug("FolOp", "20");
                                Util.debug("FolOp", "Perform: " + change.change + " " + change.folderUnit.externalLocation + " " + change.folderUnit.internalLocation + " " + change.folderUnit.id);

                                // Whether the change took effect is judged by reading curVers
                                // again rather than by perform's return value; an instruction that
                                // still differs stays pending for the next pass.
                                perform(change.change, change.folderUnit, curVers, chapr, LocationOfTmp, ReverseChanges, group);
                                //we need to determine if the change was actually performed
                                curUnit = curVers.FolderUnitFromID(change.folderUnit.id);
                                doPerform = false;
                                Util.debug("FolOp", "21");
                                if (curUnit == null && change.change != ChangeType.Delete)
                                {
                                    Util.debug("FolOp", "22");

                                    doPerform = true;
                                }
                                else if (curUnit != null && change.change == ChangeType.Delete)
                                {
                                    Util.debug("FolOp", "23");
                                    doPerform = true;
                                }
                                else if (curUnit != null && !curUnit.Matches(change.folderUnit))
                                {
                                    Util.debug("FolOp", "24");
                                    doPerform = true;
                                }

                                if (!doPerform)
                                {
                                    Util.debug("FolOp", "25");
                                    Util.debug("FolOp", "Adding to delete " + change.folderUnit.id);
                                    doneChanges.Add(change);
                                }

                                Util.debug("FolOp", "26");
                                // After a folder rename, the pending list is passed to
                                // Util.folderNameChangeOldLoc along with the unit.
                                if (change.change == ChangeType.Rename && change.folderUnit.type == FOLDER)
                                {//we need to change the old location of the file
                                    //we are that we are renaming it here so we can catch the original location
                                    Util.debug("FolOp", "27");
                                    Util.folderNameChangeOldLoc(change.folderUnit, chListPerforming);
                                    Util.debug("FolOp", "28");
                                }

                            }
                        }
                        else
                        {
                            Util.debug("FolOp", "29");
                            doneChanges.Add(change);
                            Util.debug("FolOp", "30");

                        }
                    }
                    Util.debug("FolOp", "31");
                    // Finished instructions are removed only after the foreach, because removing
                    // from a list while enumerating it throws.
                    foreach (ChangeInstruction changeToRemove in doneChanges)
                    {
                        Util.debug("FolOp", "32");
                        chListPerforming.Remove(changeToRemove);
                        Util.debug("FolOp", "33");
                        Util.debug("FolOp", "Removing " + changeToRemove.change + " loc " + changeToRemove.folderUnit.externalLocation);

                        Util.debug("FolOp", "34");
                        cntBeforeLoop--;
                        Util.debug("FolOp", "35");
                        Util.debug("Writer", "beforeLoopCnt " + cntBeforeLoop);
                        Util.debug("FolOp", "36");
                    }

                    Util.debug("FolOp", "37");
                    doneChanges.Clear();
                    Util.debug("FolOp", "38");



                } while (tempLoopCount != cntBeforeLoop && chListPerforming.Count != 0);

                Util.debug("FolOp", "39");
                // Instructions that never became possible are left in the caller's list; the
                // method only pauses for ten seconds and logs the error.
                if (cntBeforeLoop != 0 && chListPerforming.Count != 0)
                {//WE have left someting behind which means there is probaby an error
                    Util.debug("FolOp", "40");
                    Thread.Sleep(10000);
                    Util.debug("FolOp", "41");
                    Console.WriteLine("Error");
                    Util.debug("Writer", "Error");

                }

                Util.debug("FolOp", "42");


            }

            Util.debug("FolOp", "43");
            Util.debug("FolOp", "44");
            return ReverseChanges;
        }

        /// <summary>
        /// Applies one change for one unit to disk and to curVers, and appends to newChanges an
        /// instruction describing each path it created, moved or removed. It returns false when a
        /// retry limit runs out, but many failures are only reported to the task group and still
        /// return true. Folder deletes never set false. curVers is updated before the disk
        /// operation, so curVers reflects the intended state even when the disk step fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool perform(ChangeType change, FolderUnit fu, FolderUnitList curVers, IChangeProcessed mgt, String LocationOfTmp, List<ChangeInstruction> newChanges, TaskGroup group)
        {

            FolderUnit curUnit;
            bool success = true;
            const int RENAMELATE = 1;
            const int RENAMEDIRECT = 2;
            int renameFileTye;
            int cnt, taskID;
            bool done;

            // A Delete with no unit has nothing to do and counts as success.
            if (fu == null && change == ChangeType.Delete)
            {
                //when can't delete a file that is already null
                return success;
            }
            if (fu.type == FOLDER)
            {
                switch (change)
                {
                    case ChangeType.First:

                    case ChangeType.Change:

                    case ChangeType.Add:
                        // Creating a folder for First, Change or Add: the unit is copied into
                        // curVers, or inserted when its id is absent, and then the directory is
                        // created.
                        newChanges.Add(new ChangeInstruction(new FolderUnit(fu.externalLocation, FOLDER), change));

                        Util.debug("Writer", " Create Directory: " + fu.externalLocation);
                        //if the version already contains it, we need to do this becaues I might be using this as a change to create the same file adding it to a different location
                        curUnit = curVers.FolderUnitFromID(fu.id);

                        if (curUnit != null)
                        {
                            curUnit.Set(fu);
                        }
                        else
                        {
                            curUnit = new FolderUnit(fu);
                            curVers.Add(curUnit);
                        }
                        cnt = 0;
                        done = false;
                        taskID = group.AddTask("Create " + fu.externalLocation, "Started", -1, null);
                        // Up to ten tries: each creates the directory, waits 100 ms and checks it
                        // exists. A thrown error is only reported, because the existence check
                        // decides, and the tenth failed check sets success to false.
                        do
                        {
                            try
                            {
                                ZlpIOHelper.CreateDirectory(fu.externalLocation);
                            }
                            catch (Exception e)
                            {
                                group.UpDateTask(taskID, Task.ERROR, e.ToString());
                                group.UpDateTask(taskID, Task.STATUS, Task.FAILED);
                            }
                            Thread.Sleep(100);

                            if (ZlpIOHelper.DirectoryExists(fu.externalLocation))
                            {
                                done = true;
                            }
                            else
                            {
                                cnt++;
                                if (cnt >= 10)
                                {
                                    success = false;
                                    break;
                                }
                                group.UpDateTask(taskID, Task.ACTION, "Attempt " + cnt + " Create " + fu.externalLocation);

                                Thread.Sleep(100);
                            }
                        } while (!done);
                        break;
                    case ChangeType.Rename:

                        // A rename within the same parent folder is recorded as a Rename; a move
                        // to another parent is recorded as a Delete of the old path plus an Add of
                        // the new one. For example, C:\a\x to C:\a\y is direct and C:\a\x to
                        // C:\b\x is late. Either way the old path is reported to the
                        // IChangeProcessed as one to ignore.
                        if (ZlpPathHelper.GetDirectoryNameFromFilePath(fu.oldLocation).Equals(ZlpPathHelper.GetDirectoryNameFromFilePath(fu.externalLocation)))
                        {

                            mgt.addFolderToIgnore(fu.oldLocation);
                            newChanges.Add(new ChangeInstruction(new FolderUnit(fu.externalLocation, FOLDER), ChangeType.Rename));
                            renameFileTye = RENAMEDIRECT;
                        }
                        else
                        {
                            newChanges.Add(new ChangeInstruction(new FolderUnit(fu.oldLocation, FOLDER), ChangeType.Delete));
                            mgt.addFolderToIgnore(fu.oldLocation);
                            newChanges.Add(new ChangeInstruction(new FolderUnit(fu.externalLocation, FOLDER), ChangeType.Add));
                            renameFileTye = RENAMELATE;

                        }
                        Util.debug("Writer", "Move Directory " + fu.oldLocation + " to " + fu.externalLocation);

                        // Children in curVers are moved under the new path before the folder
                        // itself is moved on disk.
                        folderNameChange(fu, curVers, mgt);
                        //I need to make sure that all of its children are getting this updated knowledge
                        curUnit = curVers.FolderUnitFromID(fu.id);
                        if (curUnit != null)
                        {
                            curUnit.Set(fu);
                        }

                        taskID = group.AddTask("Rename To " + fu.externalLocation, "Started", -1, null);
                        cnt = 0;
                        done = false;
                        // Up to ten move attempts 10 ms apart; after a success the method waits
                        // 100 ms for a direct rename or 200 ms for a late one, and the tenth
                        // failure sets success to false.
                        do
                        {
                            done = true;

                            try
                            {
                                System.IO.Win32File.Move(fu.oldLocation, fu.externalLocation);
                                group.UpDateTask(taskID, Task.DETAIL, "Complete");


                                if (renameFileTye == RENAMEDIRECT)
                                {
                                    Thread.Sleep(100);
                                }
                                else if (renameFileTye == RENAMELATE)
                                {
                                    Thread.Sleep(100);
                                    Thread.Sleep(100); //not positive why this is needed like this but it is
                                }

                                done = true;
                            }


                            catch (Exception ex)
                            {
                                cnt++;
                                group.UpDateTask(taskID, Task.ERROR, "Attempt " + cnt + " " + ex.ToString());
                                group.UpDateTask(taskID, Task.STATUS, Task.FAILED);

                                if (cnt >= 10)
                                {
                                    success = false;
                                    break;
                                }

                                Thread.Sleep(10);
                                done = false;
                            }
                        } while (!done);
                        done = false;
                        cnt = 0;
                        // Then it waits up to ten checks 100 ms apart for the new folder to
                        // appear; running out of checks here does not change success.
                        do
                        {

                            if (ZlpIOHelper.DirectoryExists(fu.externalLocation))
                            {
                                done = true;
                            }
                            else
                            {
                                cnt++;
                                if (cnt >= 10)
                                {
                                    break;
                                }
                                Thread.Sleep(100);
                            }
                        } while (!done);
                        break;
                    case ChangeType.Delete:
                        // The Delete is recorded and the path ignored only when the folder is
                        // actually on disk.
                        if (ZlpIOHelper.DirectoryExists(fu.externalLocation))
                        {
                            newChanges.Add(new ChangeInstruction(new FolderUnit(fu.externalLocation, FOLDER), change));
                            mgt.addFolderToIgnore(fu.externalLocation);
                        }

                        // Descendants are removed from curVers and reported before the folder's
                        // own entry, while they are still on disk to be checked.
                        folderDelete(fu, curVers, mgt, newChanges);
                        done = false;
                        curVers.Remove(fu.id);

                        taskID = group.AddTask("Delete " + fu.externalLocation, "Started", -1, null);
                        cnt = 0;
                        try
                        {
                            Util.debug("Writer", "Delete Directory" + fu.externalLocation);
                            // Deletes recursively, then polls for the folder to vanish up to ten
                            // times 100 ms apart.
                            ZlpIOHelper.DeleteDirectory(fu.externalLocation, true);
                            Thread.Sleep(100);
                            do
                            {
                                if (!ZlpIOHelper.DirectoryExists(fu.externalLocation))
                                {
                                    group.UpDateTask(taskID, Task.DETAIL, "Complete");
                                    group.UpDateTask(taskID, Task.STATUS, Task.COMPLETE);
                                    done = true;
                                }
                                else
                                {
                                    cnt++;
                                    if (cnt == 10)
                                    {
                                        break;
                                    }
                                    Thread.Sleep(100);
                                }
                            } while (!done);

                        }
                        catch (DirectoryNotFoundException e)
                        {
                            // A DirectoryNotFoundException counts as complete when the folder is
                            // indeed gone.
                            if (!ZlpIOHelper.DirectoryExists(fu.externalLocation))
                            {
                                group.UpDateTask(taskID, Task.DETAIL, "Complete");
                                group.UpDateTask(taskID, Task.STATUS, Task.COMPLETE);
                                done = true;
                            }
                            else
                            {
                                group.UpDateTask(taskID, Task.ERROR, "Attempt " + cnt + " " + e.ToString());
                                group.UpDateTask(taskID, Task.STATUS, Task.FAILED);
                            }
                        }
                        catch (Exception e)
                        {
                            group.UpDateTask(taskID, Task.ERROR, "Attempt " + cnt + " " + e.ToString());
                            group.UpDateTask(taskID, Task.STATUS, Task.FAILED);
                        }
                        done = false;
                        cnt = 0;
                        // A final wait for the folder to disappear runs even after an error.
                        do
                        {
                            if (!ZlpIOHelper.DirectoryExists(fu.externalLocation))
                            {
                                done = true;
                            }
                            else
                            {
                                cnt++;
                                if (cnt == 10)
                                {
                                    break;
                                }
                                Thread.Sleep(100);
                            }
                        } while (!done);
                        break;

                }
            }
            else if (fu.type == FILE)
            {


                switch (change)
                {
                    case ChangeType.First:

                    case ChangeType.Change:

                    case ChangeType.Add:
                        // For a file, an existing target is removed first: up to ten delete
                        // attempts with no pause between them, then up to ten checks 10 ms apart
                        // for it to vanish. Exhausting either sets success to false.
                        if (ZlpIOHelper.FileExists(fu.externalLocation))
                        {

                            //if the file exist lets call a delete
                            newChanges.Add(new ChangeInstruction(new FolderUnit(fu.externalLocation, FILE), ChangeType.Delete));
                            // The id leaves curVers here and is added back below once the new copy
                            // is set up.
                            curVers.Remove(fu.id);

                            taskID = group.AddTask("Delete " + fu.externalLocation, "Started", -1, null);
                            cnt = 0;

                            done = false;
                            do
                            {

                                try
                                {
                                    ZlpIOHelper.DeleteFile(fu.externalLocation);
                                    done = true;
                                }


                                catch (Exception e)
                                {
                                    cnt++;
                                    group.UpDateTask(taskID, Task.ERROR, "Attempt " + cnt + " " + e.ToString());
                                    group.UpDateTask(taskID, Task.STATUS, Task.FAILED);

                                    if (cnt >= 10)
                                    {
                                        success = false;
                                        break;
                                    }
                                }

                            }
                            while (!done);
                            cnt = 0;
                            while (ZlpIOHelper.FileExists(fu.externalLocation))
                            {
                                cnt++;
                                Thread.Sleep(10);

                                if (cnt >= 10)
                                {
                                    success = false;
                                    break;
                                }
                            }

                        }

                        newChanges.Add(new ChangeInstruction(new FolderUnit(fu.externalLocation, FILE), ChangeType.Add));

                        //I need to be catching any failed moves here
                        taskID = group.AddTask("Copy " + fu.externalLocation, "Started", -1, null);
                        try
                        {
                            if (!ZlpIOHelper.DirectoryExists(LocationOfTmp))
                            {
                                ZlpIOHelper.CreateDirectory(LocationOfTmp);
                            }
                            // The stored copy is staged in the temp folder under its own file
                            // name, e.g. LocationOfTmp\abc.dat, and is then moved to the external
                            // path.
                            if (!Util.Copy(fu.internalLocation, LocationOfTmp + Path.DirectorySeparatorChar + ZlpPathHelper.GetFileNameFromFilePath(fu.internalLocation), group, taskID))
                            {
                                success = false;
                            }
                        }
                        catch (DirectoryNotFoundException)
                        {//If the copy has failed give it another shot
                         // I need to create the file or else my move wont work
                            ZlpIOHelper.CopyFile(fu.internalLocation, LocationOfTmp + Path.DirectorySeparatorChar + ZlpPathHelper.GetFileNameFromFilePath(fu.internalLocation), true);
                            try
                            {
                                FileSecurity fs = System.IO.File.GetAccessControl(fu.internalLocation);
                                System.IO.File.SetAccessControl(LocationOfTmp + Path.DirectorySeparatorChar + ZlpPathHelper.GetFileNameFromFilePath(fu.internalLocation), fs);
                            }
                            catch
                            {

                            }

                        }


                        Util.debug("Writer", "add File in " + fu.externalLocation);

                        // curVers is updated or given the unit before the move, so the snapshot
                        // lists the file even when the move fails.
                        curUnit = curVers.FolderUnitFromID(fu.id);

                        if (curUnit != null)
                        {
                            curUnit.Set(fu);
                        }
                        else
                        {
                            curUnit = new FolderUnit(fu);
                            curVers.Add(curUnit);
                        }



                        taskID = group.AddTask("Add " + fu.externalLocation, "Started", -1, null);

                        try
                        {

                            // A failed move sets success to false and the task's detail is set to
                            // "Complete".
                            System.IO.Win32File.Move(LocationOfTmp + Path.DirectorySeparatorChar + ZlpPathHelper.GetFileNameFromFilePath(fu.internalLocation), fu.externalLocation);
                        }
                        catch (Exception)
                        {
                            group.UpDateTask(taskID, Task.DETAIL, "Complete");
                            success = false;
                        }

                        Thread.Sleep(100);
                        cnt = 0;
                        // Two polls follow: up to eleven checks 10 ms apart, then up to eleven
                        // checks 100 ms apart, because cnt must exceed 10 to stop; either running
                        // out sets success to false.
                        while (!ZlpIOHelper.FileExists(fu.externalLocation))
                        {//we need to make sure the file exist before moving on
                            cnt++;
                            if (cnt > 10)
                            {
                                success = false;
                                break;
                            }
                            Thread.Sleep(10);
                        }

                        done = false;
                        cnt = 0;
                        do
                        {
                            if (ZlpIOHelper.FileExists(fu.externalLocation))
                            {
                                done = true;
                            }
                            else
                            {
                                cnt++;
                                if (cnt > 10) //just a boundry to make sure it doesn't continue forever if the backup goes bad
                                {
                                    success = false;
                                    break;
                                }
                                Thread.Sleep(100);
                            }
                        } while (!done);
                        break;
                    case ChangeType.Rename:
                        // A file rename records the new path and updates curVers before moving
                        // from oldLocation.
                        newChanges.Add(new ChangeInstruction(new FolderUnit(fu.externalLocation, FILE), change));


                        Util.debug("Writer", "Rename File" + fu.oldLocation + " to " + fu.externalLocation);

                        curUnit = curVers.FolderUnitFromID(fu.id);

                        if (curUnit != null)
                        {
                            curUnit.Set(fu);
                        }

                        taskID = group.AddTask("Rename " + fu.oldLocation + " to " + fu.externalLocation, "Started", -1, null);

                        // A missing source is reported, but the move is still attempted and the
                        // final check decides success.
                        if (!ZlpIOHelper.FileExists(fu.oldLocation))
                        {
                            group.UpDateTask(taskID, Task.ERROR, fu.oldLocation + " does not exist");
                            group.UpDateTask(taskID, Task.STATUS, Task.FAILED);
                        }


                        try
                        {
                            System.IO.Win32File.Move(fu.oldLocation, fu.externalLocation);
                        }
                        catch (Exception e)
                        {
                            group.UpDateTask(taskID, Task.ERROR, e.ToString());
                            group.UpDateTask(taskID, Task.STATUS, Task.FAILED);
                        }


                        Thread.Sleep(100);
                        done = false;
                        cnt = 0; ;
                        // Waits up to ten checks 100 ms apart for the renamed file to appear; if
                        // it never does, success is false.
                        do
                        {
                            if (ZlpIOHelper.FileExists(fu.externalLocation))
                            {
                                done = true;
                            }
                            else
                            {
                                cnt++;
                                if (cnt >= 10)
                                {
                                    success = false;
                                    break;
                                }
                                Thread.Sleep(100);
                            }

                        } while (!done);

                        break;
                    case ChangeType.Delete:

                        // Only a file that exists is recorded, dropped from curVers and deleted;
                        // otherwise curVers is left as it is.
                        if (ZlpIOHelper.FileExists(fu.externalLocation))
                        {
                            newChanges.Add(new ChangeInstruction(new FolderUnit(fu.externalLocation, FILE), ChangeType.Delete));



                            Util.debug("Writer", "Delete File " + fu.externalLocation);
                            curVers.Remove(fu.id);
                            cnt = 0;
                            // Up to ten delete attempts one second apart, each with its own task
                            // entry; the tenth failure sets success to false.
                            do
                            {
                                taskID = group.AddTask("Delete " + fu.externalLocation, "Started", -1, null);
                                try
                                {//there are times when the file is in use and we get an error however it goes on to delete the file after
                                    ZlpIOHelper.DeleteFile(fu.externalLocation);
                                    done = true;
                                }
                                catch (Exception e)
                                {
                                    group.UpDateTask(taskID, Task.ERROR, e.ToString());
                                    group.UpDateTask(taskID, Task.STATUS, Task.FAILED);
                                    cnt++;
                                    if (cnt >= 10)
                                    {
                                        success = false;
                                        break;
                                    }
                                    Thread.Sleep(1000);
                                    done = false;
                                }
                            } while (!done);
                            Thread.Sleep(100);
                        }

                        //I need to watch out for erros when deleting if all is well, we should move on
                        done = false;
                        cnt = 0;
                        // Whether or not a delete was attempted, the method waits up to ten checks
                        // for the file to be gone, and a file still present sets success to false.
                        do
                        {
                            if (!ZlpIOHelper.FileExists(fu.externalLocation))
                            {
                                done = true;
                            }
                            else
                            {
                                cnt++;
                                if (cnt >= 10)
                                {
                                    success = false;
                                    break;
                                }
                                Thread.Sleep(100);
                            }

                        } while (!done);

                        break;
                }
            }
            return success;
        }

        /// <summary>
        /// Removes every descendant of a folder from curVers. The prefix is the folder's path after
        /// Util.removeVersion plus a separator, so C:\m\docs matches C:\m\docs\a.txt but not
        /// C:\m\docs2\b.txt, and not the folder's own entry. Ids are collected first and removed
        /// afterward, so curVers is not changed while it is being enumerated. Each descendant still
        /// on disk gets a Delete recorded as a file or a folder according to what exists now, and
        /// descendant folders are reported to the IChangeProcessed as paths to ignore.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void folderDelete(FolderUnit fu, FolderUnitList currentVersionInfo, IChangeProcessed mgt, List<ChangeInstruction> newChanges)
        {
            String toDelete = Util.removeVersion(fu.externalLocation) + Path.DirectorySeparatorChar;
            List<UInt64> toDeleteIDs = new List<UInt64>();

            foreach (FolderUnit unit in currentVersionInfo)
            {
                if (unit.externalLocation.StartsWith(toDelete))
                {
                    toDeleteIDs.Add(unit.id);
                    if (unit.type == FOLDER)
                    {
                        mgt.addFolderToIgnore(unit.externalLocation);
                    }
                }
            }



            foreach (UInt64 id in toDeleteIDs)
            {//I need to go down one level and if this file was an actual file and not a directory we need to add it in.
             //Although by this point we might have altered the unit obj
                if (ZlpIOHelper.FileExists(currentVersionInfo.FolderUnitFromID(id).externalLocation) || ZlpIOHelper.DirectoryExists(currentVersionInfo.FolderUnitFromID(id).externalLocation))
                {
                    if (ZlpIOHelper.FileExists(currentVersionInfo.FolderUnitFromID(id).externalLocation))
                    {
                        newChanges.Add(new ChangeInstruction(new FolderUnit(currentVersionInfo.FolderUnitFromID(id).externalLocation, FILE), ChangeType.Delete));
                    }
                    else
                    {
                        newChanges.Add(new ChangeInstruction(new FolderUnit(currentVersionInfo.FolderUnitFromID(id).externalLocation, FOLDER), ChangeType.Delete));
                    }

                }
                currentVersionInfo.Remove(id);
            }
        }

        /// <summary>
        /// Rewrites the path of every unit under the old folder to the same relative path under the
        /// new one. For example, with old C:\a\x and new C:\a\y, C:\a\x\f.txt becomes C:\a\y\f.txt
        /// and each old path is reported as one to ignore. The trailing separator keeps C:\a\x2
        /// from matching and leaves the folder's own entry to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void folderNameChange(FolderUnit fu, FolderUnitList currentVersionInfo, IChangeProcessed mgt)
        {
            String changeTo = fu.externalLocation + Path.DirectorySeparatorChar;
            String ToRemove = fu.oldLocation + Path.DirectorySeparatorChar;
            String toKeep;
            foreach (FolderUnit unit in currentVersionInfo)
            {
                //any childern in the directory changes
                if (unit.externalLocation.StartsWith(ToRemove))
                {
                    toKeep = unit.externalLocation.Substring(ToRemove.Length);
                    toKeep = changeTo + toKeep;
                    mgt.addFolderToIgnore(unit.externalLocation);
                    unit.externalLocation = toKeep;

                }
            }
        }
    }
}
