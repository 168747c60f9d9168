/*
 * Declares the operations a client request needs from one monitor group: reading and setting
 * versions and their texts and program info, user versions, filters, options, search, applying
 * change lists, and stopping, restarting or deleting the group. Only signatures are given here, so
 * no order of calls or shared state is fixed by this interface.
 */
using System;
using System.Collections.Generic;
using CalvaRa.Types;

namespace CalvaRa
{
    // What ExteroirRequest asks of the monitor group a client request is for.
    public interface ExteroirRequestInformation
    {
        void AddUserVersion(String StartVersion, List<String> UserVersionNames, bool lastUserVersMo);
        FolderUnitList CurrentFolderUnit();
        void DeleteMonitoringGroup();
        bool DontMonitor();
        /// <summary>
        /// Because errors is an out parameter, every implementation must assign it on every return
        /// path, including when no list can be built.
        /// </summary>
        FolderUnitList FolderUnitsInVersion(VersionInfo VInfo, out Errors errors , bool bypass );
        List<String> GetFilters();
        IList<ChangeInstruction> GetFolderUnitInfo(FolderUnit Fui);
        List<VersionInfo> GetFullMonitorGroupVer();
        List<string> GetMonitorGroupVersions();
        Options GetOptions();
        Dictionary<string, string> GetProgramInfoForVersion(string version);
        List<String> GetUserVersionForVersion(String VersionName);
        String GetVersionFreeText(String version);
        void HandleFilter(FilterChangeOb filter);
        bool IsReadyToChangeVersion();
        Object LockMonitorGroupChanges();
        /// <summary>
        /// Only a getter is required; an implementation may add a setter, but callers typed by this
        /// interface cannot use it.
        /// </summary>
        IList<string> MonitorLocations { get; }
        void OptionChanges(Options o);
        void RemoveStopUserVersion(String UserVerName, String version);
        void RestartMonitoringGroup();
        List<SearchIndexer.SearchResultData> Search (string search);
        void SendInformation();
        void SetProgramInfoForVersion(Dictionary<string, string> ProD, String ProDversion);
        void StopMonitoringGroup();
        void StopUserVersion(String UserVerName, String version, bool ExcludeNow, bool lastUserVersMo);
        void UseFolderUnit(FolderUnit usfu, FolderUnitList fuList);
        List<String> UserVersionList();
        void VersionChangeEnding();
        void VersionChangeStarting();
        void WriteVersionFreeText(VersionInfo version);
        string getCurrentVersion();
        VersionInfo getVersion();
        /// <summary>
        /// As above, errors is out and must be assigned by every implementation before it returns.
        /// </summary>
        VersionInfo getVersionInfo(string version, out Errors errors);
        Boolean isReady();
        List<ChangeInstruction> performChanges(FolderUnitOperations.ChangeListDRAC clDRACC, FolderUnitList From, TaskGroup group);
        void setNeededChanges(List<ChangeInstruction> NeededChanges);
        void setVersion( VersionInfo version, bool WriteVersion);
    }
}
