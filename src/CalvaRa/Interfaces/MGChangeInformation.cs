/*
 * Declares what the change watcher needs from a monitor group: looking up folder units by path or
 * ID, filtering and ignoring locations, processing changes and renames, writing versions, renames
 * and stop or restart markers, and creating or undoing the next version. Only signatures are
 * given.
 */
using System;
using System.Collections.Generic;
using CalvaRa.Types;

namespace CalvaRa
{
    // What MonitorGroupChanges asks of the monitor group it watches for.
    public interface MGChangeInformation
    {
        List<String> ApplicalFilters(String test);
        bool Contains (String location);
        void CreateNextVersion();
        FolderUnitList CurrentFolderUnit();
        FolderUnit FolderUnitFromExLocation(string ExLocation);
        FolderUnit FolderUnitFromID(ulong ID);
        bool IgnoreChangeInLocation(String location);
        string LocationOfCtmp { get; }
        Object LockMonitorGroupChanges();
        IList<string> MonitorLocations { get; }
        string NameOfMonitorGroup { get; }
        /// <summary>
        /// The shorter overload takes no ChangesInVersion list or skipReversFol flag; an
        /// implementation of the interface must provide both.
        /// </summary>
        FolderUnit ProcessChange(string ExternalLocation, int FolderUnitType, ChangeType Change);
        FolderUnit ProcessChange(string ExternalLocation, int FolderUnitType, ChangeType Change, List<ChangeInstruction> ChangesInVersion, bool skipReversFol);
        FolderUnit ProcessRename(string OldLocation, string NewLocation, List<ChangeInstruction> ChangesInVersion, bool SkipFolderCh , string oldLocation);
        void RemoveLocationFromIgnoreChange(String location);
        Dictionary<string, string> StoredRenamed();
        void UnCreateVersion();
        void WriteMonitorGroupRename(string old, string newNa);
        void WriteRemoveRename(string rename);
        void WriteRename(ChangeInstruction ch);
        void WriteRestartMonitoring();
        void WriteStopMonitoring();
        void WriteVersion(List<ChangeInstruction> ChangesInVersion);
        List<ChangeInstruction> compareToPresent();
        bool isFiltered(string test);
        /// <summary>
        /// newChanges and version are read-only through this interface.
        /// </summary>
        List<ChangeInstruction> newChanges { get; }
        VersionInfo version { get; }
    }
}
