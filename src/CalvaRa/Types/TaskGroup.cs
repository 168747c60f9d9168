/*
 * Holds a numbered group of Task records keyed by task number and hands out task numbers in
 * increasing order. Updates are applied through overloaded UpDateTask methods, each of which
 * increments the task's UpdateNum. Callers passed to AddCaller are kept in the group and also
 * registered with TaskManager. Equality and hashing both use the group's number. Several status
 * constants share values: OK equals COMPLETE, ERROR and TASK_IGNORE equal FAILED, and ATTENTION
 * equals PERSISTANT_FAIL.
 */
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

        /// <summary>
        /// TaskNumber is the next number to hand out and starts at 0. It is not a data member, so a
        /// deserialised group counts from 0 again, and TaskList.Add throws on a number already
        /// used.
        /// </summary>
        int TaskNumber;
        int ThisTaskNumber;
        [DataMember(Name = "TaskList")]
        public Dictionary<int, Task> TaskList;
        

        /// <summary>
        /// TaskStatus is private but serialised, and it is exposed through Status; it starts at 0,
        /// which is NOT_STARTED.
        /// </summary>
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

        /// <summary>
        /// Numbers are handed out in sequence: the first call returns 0, the next returns 1. The
        /// returned number is the key that the UpDateTask overloads need.
        /// </summary>
        public int AddTask(string action, string detail = "", int percent = -1, string error = null)
        {
            Task task = new Task();
            task.Action = action;
            task.Detail = detail;
            task.percent = percent;

            task.ErrorDiscrip = error;

            task.groupNum = ThisNumber;
            task.taskNum = TaskNumber++;
            TaskList.Add(task.taskNum, task); 
            return task.taskNum;
        }

        /// <summary>
        /// The list is created on first use, and every call, duplicates included, also registers
        /// the caller with TaskManager.
        /// </summary>
        public void AddCaller(TaskCaller call) {
            if (caller == null)
            {
                caller = new List<TaskCaller>();
            }
            caller.Add(call);
            TaskManager.AddTaskCaller(this, call);
        }

        /// <summary>
        /// An unknown task number does nothing. A Component other than ACTION, DETAIL or ERROR
        /// leaves every field unchanged but still increments UpdateNum; for example, (3,
        /// Task.PERCENT, "50") only increments it.
        /// </summary>
        public void UpDateTask(int TaskNumber, int Component, String val)
        {

            Task task;
            if (TaskList.TryGetValue(TaskNumber, out task))
            {

                switch (Component)
                {

                    case Task.ACTION: task.Action = val;
                        break;

                    case Task.DETAIL: task.Detail = val;
                        break;
                    case Task.ERROR: task.ErrorDiscrip= val;
                        break;


                }
                task.UpdateNum++;
            }
        }

        /// <summary>
        /// Only FILTER_FOLDERUNIT sets a field here.
        /// </summary>
        public void UpDateTask(int TaskNumber, int Component, FolderUnit val)
        {

            Task task;
            if (TaskList.TryGetValue(TaskNumber, out task))
            {

                switch (Component)
                {
                    case Task.FILTER_FOLDERUNIT: 
                        task.FilterFolderUnit = val;
                        break;

                }
                task.UpdateNum++;
            }
        }
        /// <summary>
        /// Only PERCENT and STATUS set a field here.
        /// </summary>
        public void UpDateTask(int TaskNumber, int Component, int val)
        {

            Task task;
            if (TaskList.TryGetValue(TaskNumber, out task))
            {

                switch (Component)
                {

                    case Task.PERCENT: task.percent= val;
                        break;

                    case Task.STATUS: task.Status = val;
                        break;

                }
                task.UpdateNum++;
            }
        }


        /// <summary>
        /// A non-TaskGroup argument fails the cast, and a null argument throws when Number is read.
        /// Both exceptions are caught and the method returns false.
        /// </summary>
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

        /// <summary>
        /// This agrees with Equals, because both use ThisNumber.
        /// </summary>
        public override int GetHashCode()
        {
            return ThisNumber;
        }
          
         

        public int Number { get { return ThisNumber; } }
        public int Status { get { return this.TaskStatus; } set { this.TaskStatus = value; } }
    }



}
