using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CalvaRa.Types
{
    [Serializable]

    [ DataContract(Namespace="http://localhost:8080/CalvaRa")]
    public class TaskGroup
    {
        public const int NOT_STARTED = 0;
        public const int WORKING = 1;
        public const int COMPLETE = 2;
        public const int FAILED = -1;
        public const int PERSISTANT_FAIL = -2;
        public const int OK = COMPLETE;
        public const int ERROR = FAILED;
        public const int ATTENTION = PERSISTANT_FAIL;
        public const int TASK_IGNORE = FAILED;

        int TaskNumber;
        int ThisTaskNumber;
        [DataMember(Name = "TaskList")]
        public Dictionary<int, Task> TaskList;
        

        [DataMember(Name = "TaskStatus")]
        int TaskStatus;

        //used to identify the group correctly. 
        [DataMember(Name = "TaskName")]
        public string TaskName;
        [DataMember(Name = "ThisNumber")]
        int ThisNumber;

        [DataMember(Name = "caller")]
        public List<TaskCaller> caller;

        public TaskGroup(int ThisNumber, string name)
        {
            TaskList = new Dictionary<int, Task>();
            this.ThisNumber = ThisNumber;
            TaskName = name;
        }

        public int AddTask(string action, string detail = "", int percent = -1, string error = null)
        {
            Task grp = new Task();
            grp.Action = action;
            grp.Detail = detail;
            grp.percent = percent;

            grp.ErrorDiscrip = error;

            grp.groupNum = ThisNumber;
            grp.taskNum = TaskNumber++;
            TaskList.Add(grp.taskNum, grp); 
            return grp.taskNum;
        }

        public void AddCaller(TaskCaller call) {
            if (caller == null)
            {
                caller = new List<TaskCaller>();
            }
            caller.Add(call);
            TaskManager.AddTaskCaller(this, call);
        }

        public void UpDateTask(int TaskNumber, int Component, String val)
        {

            Task grp;
            if (TaskList.TryGetValue(TaskNumber, out grp))
            {

                switch (Component)
                {

                    case Task.ACTION: grp.Action = val;
                        break;

                    case Task.DETAIL: grp.Detail = val;
                        break;
                    case Task.ERROR: grp.ErrorDiscrip= val;
                        break;


                }
                grp.UpdateNum++;
            }
        }

        public void UpDateTask(int TaskNumber, int Component, FolderUnit val)
        {

            Task grp;
            if (TaskList.TryGetValue(TaskNumber, out grp))
            {

                switch (Component)
                {
                    case Task.FILTER_FOLDERUNIT: 
                        grp.FilterFolderUnit = val;
                        break;

                }
                grp.UpdateNum++;
            }
        }
        public void UpDateTask(int TaskNumber, int Component, int val)
        {

            Task grp;
            if (TaskList.TryGetValue(TaskNumber, out grp))
            {

                switch (Component)
                {

                    case Task.PERCENT: grp.percent= val;
                        break;

                    case Task.STATUS: grp.Status = val;
                        break;

                }
                grp.UpdateNum++;
            }
        }


        public override bool Equals(object obj)
        {
            try
            {
                TaskGroup ob = (TaskGroup)obj;
                if (this.Number == ob.Number)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        public override int GetHashCode()
        {
            return ThisNumber;
        }
          
         

        public int Number { get { return ThisNumber; } }
        public int Status { get { return this.TaskStatus; } set { this.TaskStatus = value; } }
    }



}
