/*
 * Defines Task, the progress record for one step in a TaskGroup, together with two helpers.
 * TaskCaller pairs an object with a TaskCall and invokes it. TaskPlusObject holds task numbers,
 * objects and Options together. Task's first constant set selects which field an UpDateTask call
 * changes, and the second set gives status values matching TaskGroup's.
 */
using System;
using System.Runtime.Serialization;

namespace CalvaRa.Types
{
    [Serializable]

    [DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    public class Task
    {
        /// <summary>
        /// These selectors are matched in TaskGroup.UpDateTask. A selector that the chosen overload
        /// does not handle changes no field but still increments UpdateNum.
        /// </summary>
        public const int ACTION = 0;
        public const int DETAIL = 1;
        public const int PERCENT = 2;
        public const int ERROR = 4;
        public const int STATUS = 5;
        public const int FILTER_FOLDERUNIT = 7;

        public const int NOT_STARTED = 0;
        public const int WORKING = 1;
        public const int COMPLETE = 2;
        public const int FAILED = -1;
        public const int PERSISTANT_FAIL = -2;

        /// <summary>
        /// Counts changes to this task and is part of equality, so a copy taken before an update no
        /// longer equals the updated task.
        /// </summary>
        [DataMember(Name="UpdateNum")]
        public int UpdateNum;
        [DataMember(Name = "FilterString")]
        public FolderUnit FilterFolderUnit;

        [DataMember(Name = "groupNum")]
        public int groupNum;
        [DataMember(Name = "taskNum")]
        public int taskNum;

        
        [DataMember(Name = "Status")]
        public int Status;
        [DataMember(Name = "Action")]
        public string Action;
        [DataMember(Name = "Detail")]
        public string Detail;
        [DataMember(Name = "percent")]
        public int percent;

        [DataMember(Name = "ErrorDiscrip")]
        public string ErrorDiscrip;

        /// <summary>
        /// A percent of -1 marks no percentage yet, and Status starts as WORKING rather than
        /// NOT_STARTED.
        /// </summary>
        public Task() {
            Action = "";
            Detail = "";
            percent = -1;
            ErrorDiscrip = null;
            Status = WORKING;
            UpdateNum = 0;
            FilterFolderUnit = null;
        }

        /// <summary>
        /// Two tasks are equal only when group number, task number and update count all match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Task) {
                Task o = (Task)obj;
                if (o.groupNum == groupNum && o.taskNum == taskNum && o.UpdateNum == UpdateNum) {
                    return true;
                }

            }

            return false;
        }
    }

    [DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    public class TaskCaller {
        [DataMember(Name = "obj")]
        public Object obj;
        /// <summary>
        /// call is not a data member, so a deserialised TaskCaller has no call and it must be
        /// assigned before MakeCall.
        /// </summary>
        public TaskCall call;
        [DataMember(Name = "text")]
        public String text;

        //this is a number representing types.  
        [DataMember(Name = "TyesNumber")]
        public int CallerNumber;

        public void MakeCall() {
            call.CallTask(obj);
        }
}

    public class TaskPlusObject {
        public int[] taskNumbers;
        public Object[] Objects;
        public Options fil;
        
    }

}
