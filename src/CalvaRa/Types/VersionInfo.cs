/*
 * Holds the data types passed between the CalvaRa service and its clients and kept with a monitor
 * group: the record of one version, the enums for errors, change kinds, ready states and progress
 * parts, and the user-version records. The DataContract classes are serialized under their
 * DataMember names, so those names, not the C# field names, are what the wire and any stored copy
 * depend on. ProgressType and FolderError take their numbers from Task and FolderUnit constants,
 * so casts between them keep matching.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace CalvaRa.Types
{
    [Serializable, DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    public class VersionInfo
    {
        [DataMember(Name = "versionName")]
        public string versionName;
        [DataMember(Name = "date")]
        public DateTime date;
        [DataMember(Name = "freeText")]
        public string freeText;
        [DataMember(Name = "programInfo")]
        public string programInfo;
        [DataMember(Name = "changesInVersion")]
        public List<ChangeInstruction> changesInVersion;
        [DataMember(Name = "skipToFullAmnt")]
        public long skipToFullAmnt;
        [DataMember(Name = "skipToVersAmnt")]
        public long skipToVersAmnt;
        [DataMember(Name = "ErrorList")]
        public Dictionary<ulong, ErrorInfo> ErrorList;
        [DataMember(Name = "userVersName")]
        public List<string> userVersName;
        [DataMember(Name = "userVersionsThatContain")]
        public List<UserVersionStatus> userVersionsThatContain;

        /// <summary>
        /// Starts with an empty change list and error map, and every other field null or zero. A
        /// DataContract deserializer does not run this constructor, so a received VersionInfo has
        /// only the members that were sent.
        /// </summary>
        public VersionInfo()
        {
            changesInVersion = new List<ChangeInstruction>();
            ErrorList = new Dictionary<ulong, ErrorInfo>();
        }

        /// <summary>
        /// The change list and error map are new collections over the same items, so adding to or
        /// removing from them leaves vi as it was. userVersName and userVersionsThatContain stay
        /// the very lists of vi. vi.ErrorList must not be null, since the Dictionary copy
        /// constructor throws on null.
        /// </summary>
        public VersionInfo(VersionInfo vi)
        {
            versionName = vi.versionName;
            date = vi.date;
            freeText = vi.freeText;
            programInfo = vi.programInfo;
            changesInVersion = vi.changesInVersion == null ? null : new List<ChangeInstruction>(vi.changesInVersion);
            skipToFullAmnt = vi.skipToFullAmnt;
            skipToVersAmnt = vi.skipToVersAmnt;
            ErrorList = new Dictionary<ulong, ErrorInfo>(vi.ErrorList);
            userVersName = vi.userVersName;
            userVersionsThatContain = vi.userVersionsThatContain;
        }

        public string VersionName
        {
            get { return versionName; }
            set { versionName = value; }
        }

        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        public List<ChangeInstruction> ChangesInVersion
        {
            get { return changesInVersion; }
            set { changesInVersion = value; }
        }

        //The file that keeps the free text of this version
        public string FreeTextFile(StoreParameters SP)
        {
            return FreeTextFile(SP, versionName);
        }

        /// <summary>
        /// Joins the free-text folder, the separator, the version name and the extention. With
        /// FreeTextFldrLocation "texts", version "3.4" and FreeTextExtention ".txt" on Windows it
        /// gives "texts\3.4.txt"; the instance overload passes versionName.
        /// </summary>
        public static string FreeTextFile(StoreParameters SP, string version)
        {
            return SP.FreeTextFldrLocation + Path.DirectorySeparatorChar + version + SP.FreeTextExtention;
        }
    }

    public enum Errors
    {
        /// <summary>
        /// None is the first member, so it is the default value of an Errors field.
        /// </summary>
        None, NULL, Exception, InvalidFileFormat, ReadBackUpFile, ReaderVersionNotCompatible, NotAbleToOpenFile,
        FileNotFound, LocationNotFound, VersionNotFound, CopyError, LicenseError, NotMonitoring, NotReady,
        NotReadyToChange, CantPerformUserAction
    }

    //Written and read back by name
    public enum ChangeType
    {
        /// <summary>
        /// Stored records hold these names, so renaming a member keeps older records from reading
        /// back, while reordering does not matter.
        /// </summary>
        None, First, Initialize, Add, Change, Delete, Rename, Remove, Everything
    }

    public enum ReadyStates
    {
        /// <summary>
        /// The tests wait for READY after a group is created or the service restarts; ready reports
        /// FAILED for a group dropped by DeleteNewMonitorGroup.
        /// </summary>
        READY, WORKING, FAILED
    }

    //A user version that a version belongs to
    [Serializable, DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    public class UserVersionStatus
    {
        [DataMember(Name = "name")]
        public string name;
        [DataMember(Name = "startVersion")]
        public string startVersion;
        [DataMember(Name = "stopVersion")]
        public string stopVersion;
    }

    //User versions to add, stop, take the stop back from and remove at one version
    [Serializable, DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    public class UserVersionSet
    {
        [DataMember(Name = "AddUserVersion")]
        public List<string> AddUserVersion = new List<string>();
        [DataMember(Name = "LastUserVersions")]
        public List<string> LastUserVersions = new List<string>();
        [DataMember(Name = "RemoveStop")]
        public List<string> RemoveStop = new List<string>();
        [DataMember(Name = "RemoveUserVersions")]
        public List<string> RemoveUserVersions = new List<string>();
    }

    public interface TaskCall
    {
        void CallTask(Object ob);
    }

    //The task parts a progress report updates, by Task's numbers
    public enum ProgressType
    {
        /// <summary>
        /// Null has no Task counterpart; each other member equals a Task number, so casting a
        /// ProgressType to int gives that number.
        /// </summary>
        Null = -1,
        Status = Task.DETAIL,
        Percent = Task.PERCENT,
        Error = Task.ERROR,
        StatusType = Task.STATUS,
        ObjectInvolved = Task.FILTER_FOLDERUNIT
    }

    public static class FolderUnitListRelated
    {
        public static class FolderError
        {
            public const int Normal = FolderUnit.NONE;
        }
    }
}
