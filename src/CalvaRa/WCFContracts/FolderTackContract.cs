/*
 * Defines the duplex WCF contract between a CalvaRa client and the service. The client calls
 * FolderTackContract to create, watch, stop, restart and delete monitor groups and to read or tag
 * their versions, and the service pushes new versions, state changes and task updates back through
 * CalvaRaCallBack. SessionMode.Required ties each client to one session, which is what gives the
 * service a callback channel to that client. Operation names come from the method names, so
 * renaming a method changes the contract both sides must share.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using CalvaRa.Info;
using CalvaRa.Types;

namespace CalvaRa.WCFContracts
{
    // The operations a CalvaRa client calls on the service.
    [ServiceContract(Namespace = "http://localhost:8080/CalvaRa", SessionMode = SessionMode.Required, CallbackContract = typeof(CalvaRaCallBack))]
    public interface FolderTackContract
    {
        [OperationContract]
        bool MonitorGroupExist(String nameOfMonitorGroup);
        [OperationContract]
        bool setVersion(String nameOfMonitorGroup, String version);
        /// <summary>
        /// Returns the group's name when the group is made, and null when the call is refused: a
        /// name in use, a null name, or one that cannot be a folder name. The tests see the reason
        /// reported through the callback. Repeated locations and locations inside another one are
        /// dropped.
        /// </summary>
        [OperationContract]
        String NewMonitorGroup(String nameOfMonitorGroup, IList<string> MonitorLocations, Options filter);
        [OperationContract]
        void DeleteNewMonitorGroup(String nameOfMonitorGroup);
        /// <summary>
        /// READY once a new or reopened group has read its locations; FAILED for a group dropped by
        /// DeleteNewMonitorGroup.
        /// </summary>
        [OperationContract]
        ReadyStates ready(String nameOfMonitorGroup);
        /// <summary>
        /// One-way, so the client does not wait for it and gets no reply or fault.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void erpdfi1();
        /// <summary>
        /// Version names in order, starting at "0" for the group's first record.
        /// </summary>
        [OperationContract]
        List<string> GetMonitorGroupVersions(string nameOfMonitorGroup);
        /// <summary>
        /// True while the group is stopped, and false again after RestartMonitoringGroup.
        /// </summary>
        [OperationContract]
        bool DontMonitor(String nameOfMonitorGroup);
        [OperationContract]
        void StopMonitoringGroup(String nameOfMonitorGroup);
        [OperationContract]
        void RestartMonitoringGroup(String nameOfMonitorGroup);
        [OperationContract]
        void DeleteMonitoringGroup(String nameOfMonitorGroup);
        [OperationContract]
        void SetFreeTextForVersion(String nameOfMonitorGroup, String VersionName, String FreeText);
        [OperationContract]
        String GetFreeTextForVersion(String nameOfMonitorGroup, String VersionName);
        [OperationContract]
        void AddUserVersionForVersion(String nameOfMonitorGroup, String VersionName, List<string> UserVersions, bool lastUserVersMo);
        [OperationContract]
        void SetUserVersion(String nameOfMonitorGroup, String VersionName, UserVersionSet set);
        [OperationContract]
        List<string> GetUserVersionForVersion(String nameOfMonitorGroup, String VersionName);
        [OperationContract]
        IList<string> GetLocationsInMonitorGroup(string nameOfMonitorGroup);
        [OperationContract]
        String GetCurrentVersion(String nameOfMonitorGroup);
        [OperationContract]
        void SetProgramInfoForVersion(String nameOfMonitorGroup, String version, String key, String value);
        [OperationContract]
        String GetProgramInfoForVersion(String nameOfMonitorGroup, String version, String key);
        [OperationContract]
        String[] GetListOfMonitorGroup();
        [OperationContract]
        List<MonitorGroupInfo> GetAllMonitorGroupInfo();
        [OperationContract]
        List<VersionInfo> GetFullMonitorGroupVer(String nameOfMonitorGroup);
        [OperationContract]
        void SetFilter(String nameOfMonitorGroup, FilterChangeOb filt);
        [OperationContract]
        List<string> GetFilters(String nameOfMonitorGroup);
        [OperationContract]
        List<String> UserVersionList(String nameOfMonitorGroup);
        [OperationContract]
        void StopUserVersion(String nameOfMonitorGroup, List<String> UserVerNames, String version, bool ExcludeNow, bool lastUserVersMo);
        /// <summary>
        /// The VersionInfo is one of those that GetFullMonitorGroupVer returns; the result is that
        /// version's files and folders.
        /// </summary>
        [OperationContract]
        FolderUnit[] GetFolderUnit(String nameOfMonitorGroup, VersionInfo version);
        [OperationContract]
        void UseFolderUnit(String nameOfMonitorGroup, VersionInfo version, String VersionLocation);
        [OperationContract]
        Errors CopyFolderUnit(String nameOfMonitorGroup, VersionInfo version, String VersionLocation, String CopyLocation);
        [OperationContract]
        Errors CopyVersion(String nameOfMonitorGroup, String version, Dictionary<String, String> ToLocations);
        [OperationContract]
        List<SearchResults> DoSearch(String nameOfMonitorGroup, String search);
        [OperationContract]
        void RemoveStopUserVersion(String nameOfMonitorGroup, String UserVerName, String version);
        /// <summary>
        /// Takes the CallerNumber of a TaskCaller sent in TaskUpdate and runs that choice.
        /// </summary>
        [OperationContract]
        void TaskAnswer(int TyeNumber);
        [OperationContract]
        void OptionChanges(String nameOfMonitorGroup, Options o);
        [OperationContract]
        void Test();
        [OperationContract]
        bool SetLicense(string code);
        [OperationContract]
        string GetProgramNumber();
        [OperationContract]
        bool CheckLicense();
        [OperationContract]
        Information GetInfo();
        [OperationContract]
        Options GetOptions(String nameOfMonitorGroup);
        [OperationContract]
        IList<ChangeInstruction> GetFolderUnitInfo(String nameOfMonitorGroup, VersionInfo version, String VersionLocation);
    }

    // What the service tells its client.
    public interface CalvaRaCallBack
    {
        /// <summary>
        /// Every callback is one-way, so the service sends it without waiting on the client.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void PleaseRegister();
        [OperationContract(IsOneWay = true)]
        void NewCurrentVersion(String nameOfMonitorGroup, VersionInfo version);
        // named apart from the service's own DontMonitor, whose action it would share
        [OperationContract(IsOneWay = true, Name = "DontMonitorCallback")]
        void DontMonitor(String nameOfMonitorGroup);
        [OperationContract(IsOneWay = true)]
        void RestartMonitor(String nameOfMonitorGroup);
        /// <summary>
        /// Sent for each version recorded while the group is watched; the tests wait on it to know
        /// a change was taken in.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NewVersion(String nameOfMonitorGroup, VersionInfo version);
        [OperationContract(IsOneWay = true)]
        void NewDiscription(String nameOfMonitorGroup, VersionInfo version);
        [OperationContract(IsOneWay = true)]
        void SendNewUserVersion(String nameOfMonitorGroup, List<string> UserVersions);
        [OperationContract(IsOneWay = true)]
        void NewVersionInformation(String nameOfMonitorGroup, List<VersionInfo> versions);
        /// <summary>
        /// Sends the open task groups. While a question, such as whether to stop tracking a group
        /// whose folder is gone, stays unanswered, it is sent again every two seconds, as a test
        /// checks.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void TaskUpdate(TaskGroup[] taskGroups);
    }
}
