/*
 * Defines the data types carried over the WCF contract: a FolderUnit records one file or folder
 * with its locations, version text, type and error state, and a ChangeInstruction pairs a
 * FolderUnit with a ChangeType and an optional filter list. Delimiter names separator characters
 * and tests whether a read value is one of them. ErrorInfo ties an error message to its
 * instruction, FilterChangeOb carries filter additions and removals, and CurrentStatusInfo holds
 * counters, a version and new changes. A FolderUnit whose holdingList is set reports each change
 * of its external location back to that list.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Runtime.Serialization;
using CalvaRa.Utilities;

namespace CalvaRa.Types
{
    /// <summary>
    /// One change: the kind of change, the unit it concerns and an optional list of filter strings
    /// (null when unused). The parameterless constructor leaves folderUnit null; passing true to
    /// the bool constructor starts with an empty FolderUnit.
    /// </summary>
    [Serializable, DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    public class ChangeInstruction
    {
        [DataMember(Name = "change")]
        public ChangeType change;
        [DataMember(Name = "folderUnit")]
        public FolderUnit folderUnit;
        [DataMember(Name = "FilteredList")]
        public List<string> FilteredList = null;
        public ChangeInstruction() { }
        public ChangeInstruction(bool createFolderUnit)
        {
            if (createFolderUnit)
            {
                folderUnit = new FolderUnit();
            }
        }

        /// <summary>
        /// The unit is copied through FolderUnit(FolderUnit) and the filter list into a new list,
        /// so edits to the copy do not reach the source; a null list stays null.
        /// </summary>
        public ChangeInstruction(ChangeInstruction ci)
        {
            change = ci.change;
            folderUnit = ci.folderUnit == null ? null : new FolderUnit(ci.folderUnit);
            if (ci.FilteredList != null)
            {
                FilteredList = new List<string>();
                FilteredList.AddRange(ci.FilteredList);
            }
        }

        /// <summary>
        /// Resets the change kind to ChangeType.First and drops the unit; FilteredList is left as
        /// it is.
        /// </summary>
        public void clear()
        {
            change = ChangeType.First;
            folderUnit = null;
        }
        public ChangeInstruction(FolderUnit folderUnit, ChangeType change)
        {
            this.change = change;
            this.folderUnit = folderUnit;
        }
        /// <summary>
        /// Two instructions are equal when their change kinds agree and their units name the same
        /// item; ChangeType.Everything on either side matches any kind. Units are compared by id,
        /// unless either id is UNKNOWN (0), in which case only non-null, equal external locations
        /// match. For example, an Everything instruction and a First instruction whose units both
        /// have id 7 are equal; with ids 0 and 7, only the locations decide. A missing unit on
        /// either side makes them unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            else
            {
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }
            }
            ChangeInstruction fu = (ChangeInstruction)obj;
            if (change != ChangeType.Everything && fu.change != ChangeType.Everything && fu.change != change)
            {
                return false;
            }
            if (folderUnit == null || fu.folderUnit == null)
            {
                return false;
            }
            if (folderUnit.id == FolderUnit.UNKNOWN || fu.folderUnit.id == FolderUnit.UNKNOWN)
            {
                return (folderUnit.externalLocation != null && fu.folderUnit.externalLocation != null && folderUnit.externalLocation.Equals(fu.folderUnit.externalLocation));
            }
            else
            {
                return folderUnit.id == fu.folderUnit.id;
            }
        }
        override public int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Shortcut to the unit's id; UNKNOWN when there is no unit.
        /// </summary>
        public ulong id
        {
            get
            {
                if (folderUnit != null)
                {
                    return folderUnit.id;
                }
                return FolderUnit.UNKNOWN;
            }
        }
        /// <summary>
        /// Shortcut to the unit's external location; null when there is no unit.
        /// </summary>
        public string externalLocation
        {
            get
            {
                if (folderUnit != null)
                {
                    return folderUnit.externalLocation;
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Many names share a character (VERSION, CUR_STAT_FIL, FILER_LIST and DEL_LOC are all '*'), so
    /// the character alone does not say which of them is meant.
    /// </summary>
    public static class Delimiter
    {
        public const int NOTHING = -1;
        public const char VERSION = '*';
        public const char CUR_STAT_FIL = '*';
        public const char ID = '?';
        public const char VER_PROG_IN_LOC = '?';
        public const char VER_PROG_IN_EXT = '>';
        public const char INDX_LOC = '"';
        public const char FOLDER = '"';
        public const char USR_VERSION_LOC = '"';
        public const char FILTER_LOC = '|';
        public const char USR_VERSION_EXT = '?';
        public const char FILE_VER_LOC = '"';
        public const char FILE = '<';
        public const char END_OF_SKIP = '<';
        public const char VER_FILE_LOC = '<';
        public const char SKP_FUL = '<';
        public const char SKP_END_FUL = '>';
        public const char FILE_I_LOC = '>';
        public const char VERS_FIL_CHR_CNT = '?';
        public const char FILER_LIST = '*';
        public const char VER_LI_LOC = '>';
        public const char FREE_TEXT_LOC = '>';
        public const char FREE_TEXT_EXT = '<';
        public const char DATE = '?';
        public const char STORE_LOC = '?';
        public const char SKP_VER = '"';
        public const char OLD_LOCATION = '<';
        public const char NEW_LOC = '?';
        public const char DEL_LOC = '*';
        public const char DONT_MONIT = '?';
        public const char ERROR = '?';
        public const char MGPROR = '*';
        public const char MONIT_LOC = '|';
        public const char ORI_LOC = '?';
        public const char CHG_BEGN = '|';
        public const char NXT_VER_SKP = '|';
        public const char MAX_AMT_FIL = '?';
        public const char PROG_INF = '|';
        public const char EXT_LOC = '|';
        public const char USER_VER_DELIM = '$';
        public const char PROG_IN_DELIM = '$';
        public const char USER_VER_END = ',';

        /// <summary>
        /// True for the six characters " &gt; ? &lt; | * and for -1 (NOTHING); the '$' and ',' of
        /// USER_VER_DELIM, PROG_IN_DELIM and USER_VER_END are not counted. Taking an int lets -1 be
        /// tested alongside characters.
        /// </summary>
        public static bool IS_DELIMITER(int read)
        {
            switch (read)
            {
                case '"':
                case '>':
                case '?':
                case '<':
                case '|':
                case '*':
                case -1:
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// An error message paired with the instruction it concerns.
    /// </summary>
    [DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    public class ErrorInfo
    {
        [DataMember(Name = "Error")]
        public string Error;
        [DataMember(Name = "ChangeInstruction")]
        public ChangeInstruction ChangeInstruction;
        public ErrorInfo(string error, ChangeInstruction changeInstruction)
        {
            Error = error;
            this.ChangeInstruction = changeInstruction;
        }
        /// <summary>
        /// Reads the id through ChangeInstruction.folderUnit, so both must be non-null when this is
        /// read.
        /// </summary>
        public ulong FolderUnitID
        {
            get
            {
                return this.ChangeInstruction.folderUnit.id;
            }
        }
    }

    /// <summary>
    /// Filter strings to add and to remove; both lists start empty, not null.
    /// </summary>
    [Serializable, DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    public class FilterChangeOb
    {
        [DataMember(Name = "removeFilter")]
        public List<string> removeFilter;
        /// <summary>
        /// Serialized under the name addFilter, although code must use the field name addFilfer.
        /// </summary>
        [DataMember(Name = "addFilter")]
        public List<string> addFilfer;
        public FilterChangeOb()
        {
            addFilfer = new List<string>();
            removeFilter = new List<string>();
        }
    }

    [Serializable, DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    public class FolderUnit
    {
        /// <summary>
        /// Id 0 counts as unknown: ChangeInstruction.Equals then falls back to comparing external
        /// locations.
        /// </summary>
        [DataMember(Name = "UNKNOWN")]
        public const ulong UNKNOWN = 0;
        /// <summary>
        /// Error codes for errorCode (NONE/IS_OK = 0 up to NO_PERMISSIONS = 4) and type codes for
        /// type (IS_A_FILE = 60, IS_A_FOLDER = 34 and their aliases) live side by side. clear sets
        /// type to NONE, 0, which is neither a file nor a folder.
        /// </summary>
        public const int NONE = 0;
        public const int COULD_NOT_COPY_ON_CREATE = 1;
        public const int FILE_NOT_PRESENT_FOR_PROCESSING = 2;
        public const int IS_OK = NONE;
        public const int BAD_PATH = 3;
        public const int NO_PERMISSIONS = 4;
        public const int IS_A_FILE = 60;
        public const int IS_A_FOLDER = 34;
        public const int FOLDER_FILE = IS_A_FILE;
        public const int FOLDER_FOLDER = IS_A_FOLDER;
        public const int FOLDER = IS_A_FOLDER;
        public const int IS_THE_SAME = Util.MATCH;


        [DataMember(Name = "type")]
        public int type;

        //An internal location identifies where system has stored this unit in 
        //its own database
        public string internalLocation;

        public string ChangedFromInternalLocation;

        private string lnk_externalLocation;

        //External location is where the users of the system know the file
        //to be located
        [DataMember(Name = "ExternLocation")]
        public string externalLocation
        {
            get
            {
                return lnk_externalLocation;
            }
            // The new value is stored before the holding list is notified and the old value is
            // passed along, so the list gets both the old path and the unit already carrying the
            // new one.
            set
            {
                if (holdingList != null)
                {
                    string old = lnk_externalLocation;
                    lnk_externalLocation = value;
                    holdingList.updateExternalLocation(old, this);
                }
                else
                {
                    lnk_externalLocation = value;
                }
            }
        }

        //Old location gives information of where a file has been moved in a date that
        //is not the most up to date version of the file.
        [DataMember(Name = "oldLocation")]
        public string oldLocation;

        //A version identifies a certain date that user wish to be able to access
        //data from old versions.
        [DataMember(Name = "version")]
        public string version;

        //Identifies the first time the program was opended after most recent version was made
        [DataMember(Name = "firstMGVersion")]
        public string firstMGVersion = null;

        //A free text is a simple way for user to identify something in a lasting
        //way.
        [DataMember(Name = "freeText")]
        public string freeText = null;

        [DataMember(Name = "programInfo")]
        public string programInfo;

        [DataMember(Name = "time")]
        public DateTime time;

        //Holds the original monitor loaction for this folderUnit
        public string OriginalMonitorLocation = null;

        public string markVers;

        public ulong id;

        public int errorCode;

        public string errorString;

        /// <summary>
        /// The list this unit belongs to, if any; while it is set, every assignment to
        /// externalLocation is reported to it.
        /// </summary>
        public FolderUnitList holdingList;

        public FolderUnit()
        {
            id = UNKNOWN;
            errorCode = NONE;
        }

        public FolderUnit(string externalLocation, int typ)
        {
            id = UNKNOWN;
            errorCode = NONE;
            this.externalLocation = externalLocation;
            type = typ;
        }
        /// <summary>
        /// This constructor and the next leave id and errorCode at their default of 0, which equals
        /// UNKNOWN and NONE.
        /// </summary>
        public FolderUnit(string exLocation, string inLocation, int typ)
        {
            externalLocation = exLocation;
            internalLocation = inLocation;
            type = typ;
        }
        public FolderUnit(string exLocation, string inLocation, string errorString, int typ)
        {
            externalLocation = exLocation;
            internalLocation = inLocation;
            this.errorString = errorString;
            type = typ;
        }
        public FolderUnit(FolderUnit fu)
        {
            Set(fu);
        }

        /// <summary>
        /// Copies the descriptive fields of fu; markVers, errorString, ChangedFromInternalLocation
        /// and holdingList are not copied, so a unit built by the copy constructor belongs to no
        /// list. externalLocation is assigned through its property, so this unit's own holding
        /// list, if set, is notified.
        /// </summary>
        public void Set(FolderUnit fu)
        {
            externalLocation = fu.externalLocation;
            internalLocation = fu.internalLocation;
            OriginalMonitorLocation = fu.OriginalMonitorLocation;
            oldLocation = fu.oldLocation;
            id = fu.id;
            type = fu.type;
            version = fu.version;
            time = fu.time;
            programInfo = fu.programInfo;
            freeText = fu.freeText;
            firstMGVersion = fu.firstMGVersion;
            errorCode = fu.errorCode;
        }

        /// <summary>
        /// Resets to an empty unit with id UNKNOWN and type NONE. externalLocation is cleared
        /// through its property, so a holding list is told that the path became null; markVers,
        /// errorString and holdingList are kept.
        /// </summary>
        public void clear()
        {
            externalLocation = null;
            internalLocation = null;
            OriginalMonitorLocation = null;
            id = UNKNOWN;
            type = NONE;
            version = null;
            time = DateTime.MinValue;
            programInfo = null;
            freeText = null;
            firstMGVersion = null;
            errorCode = NONE;
            oldLocation = null;
            oldLocation = null;
        }

        /// <summary>
        /// Compares type, internal location and external location with null-aware equality. For
        /// folders, both external paths first pass through Util.removeVersion, so folder paths
        /// differing only in what that call removes still match; other types need identical paths.
        /// Ids, versions and times are not compared.
        /// </summary>
        public bool Matches(FolderUnit other)
        {
            if (this.type != other.type)
            {
                return false;
            }

            if (!compareString(internalLocation, other.internalLocation))
            {
                return false;
            }

            if (type == IS_A_FOLDER)
            {
                if (!compareString(Util.removeVersion(externalLocation), Util.removeVersion(other.externalLocation)))
                {
                    return false;
                }
            }
            else
            {
                if (!compareString(externalLocation, other.externalLocation))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// False whenever either location is null, so here, unlike in compareString, two null
        /// locations are not equal.
        /// </summary>
        public bool ExtEquals(String extLocation)
        {
            return (externalLocation != null && extLocation != null && externalLocation.Equals(extLocation));
        }
        /// <summary>
        /// Null matches only null; two non-null strings match by case-sensitive ordinal Equals.
        /// </summary>
        public bool compareString(String one, String two)
        {
            bool equals = false;
            if (one == null && two == null)
            {
                equals = true;
            }
            if (one != null && two != null && one.Equals(two))
            {
                equals = true;
            }
            return equals;
        }
    }

    /// <summary>
    /// Counters, a version and a list of new changes; a fresh instance has version name "0", next
    /// id 0, zero counts and an empty list.
    /// </summary>
    public class CurrentStatusInfo
    {
        public VersionInfo version;
        public ulong nextID;
        public long SkipBegToLastFull;
        public long SkipEndToLastFull;
        public long VersionFileStremCharCount;
        public List<ChangeInstruction> newChanges;
        public CurrentStatusInfo()
        {
            version = new VersionInfo();
            VersionName = "0";
            nextID = 0;
            SkipBegToLastFull = 0;
            SkipEndToLastFull = 0;
            VersionFileStremCharCount = 0;
            newChanges = new List<ChangeInstruction>();
        }

        /// <summary>
        /// VersionName and date read and write the fields of the version object, so replacing
        /// version also changes what they return.
        /// </summary>
        public string VersionName
        {
            get
            {
                return version.versionName;
            }
            set
            {
                version.versionName = value;
            }
        }
        public DateTime date
        {
            get
            {
                return version.date;
            }
            set
            {
                version.date = value;
            }
        }
    }
}
