/*
 * Keeps a static registry of numbered task groups and of callers waiting on them, and runs a
 * self-restarting background loop that pushes group snapshots to a callback. NewTaskGroup
 * registers a group and starts the loop if none is running. AddTaskCaller attaches callers to a
 * group. Call later marks the caller's group complete, runs that caller's MakeCall and drops every
 * caller of the group. The loop drops completed groups and reports the rest every two seconds, and
 * it stops once no groups are left or no callback is set.
 */
using System;
using System.Collections.Generic;
using CalvaRa.Types;
using CalvaRa.WCFContracts;
using System.Threading;
using System.Runtime.CompilerServices;

namespace CalvaRa
{
    class TaskManager
    {
        /// <summary>
        /// Read only through Interlocked.Increment, so concurrent creators each get a distinct
        /// group number.
        /// </summary>
        private static int TaskGroupNumber = 0;
        private static int LastCallerNumber = 0;
        /// <summary>
        /// 1 while a SendUpdate loop is alive and 0 otherwise; it keeps a second loop from being
        /// started.
        /// </summary>
        private static int UpdateLoopRunning = 0;

        /// <summary>
        /// The three caller maps (this one, GroupFromCallerNum and CallerFromNum) are used only in
        /// AddTaskCaller and CallThread. Both methods are Synchronized, so they are serialized on
        /// the TaskManager type. GroupFromNumber is guarded by locking on itself instead.
        /// </summary>
        private static Dictionary<TaskGroup, List<int>> CallerNumsFromGroup = new Dictionary<TaskGroup, List<int>>();
        private static Dictionary<int, TaskGroup> GroupFromCallerNum = new Dictionary<int, TaskGroup>();
        private static Dictionary<int, TaskGroup> GroupFromNumber = new Dictionary<int, TaskGroup>();
        private static Dictionary<int, TaskCaller> CallerFromNum = new Dictionary<int, TaskCaller>();

        public static CalvaRaCallBack callback = null;

        public static TaskGroup NewTaskGroup(string name)
        {
            // Increment returns the new value, so the first group gets number 0, the second 1, and
            // so on.
            int number = Interlocked.Increment(ref TaskGroupNumber) - 1;
            TaskGroup tg = new TaskGroup(number, name);
            lock (GroupFromNumber)
            {
                GroupFromNumber.Add(number, tg);
            }
            tg.Status = TaskGroup.NOT_STARTED;
            // Only the caller that flips the flag from 0 to 1 starts a loop; while one is running,
            // later groups are picked up by its next pass.
            if (Interlocked.Exchange(ref UpdateLoopRunning, 1) == 0)
            {
                new Thread(TaskManager.SendUpdate).Start();
            }
            return tg;
        }

        public static TaskGroup GetTaskGroup(int number)
        {
            TaskGroup tg;
            lock (GroupFromNumber)
            {
                if (GroupFromNumber.TryGetValue(number, out tg))
                {
                    return tg;
                }
            }
            return null;
        }

        public static void Call(int CallerNum)
        {
            // The work runs on a fresh thread, so the caller is not held up by the type lock or by
            // MakeCall.
            new Thread(TaskManager.CallThread).Start(CallerNum);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void CallThread(object CallerNumO)
        {
            int CallerNum = (int)CallerNumO;
            TaskCaller tc;
            TaskGroup tg;
            if (GroupFromCallerNum.TryGetValue(CallerNum, out tg))
            {
                // The group is marked complete before the caller fires, so the next update pass
                // drops it from GroupFromNumber.
                tg.Status = TaskGroup.COMPLETE;
                if (CallerFromNum.TryGetValue(CallerNum, out tc))
                {
                    tc.MakeCall();
                }
                // All callers of the group are removed, not just this one, so a later Call for a
                // sibling caller finds no group and does nothing.
                List<int> toRemove;
                if (CallerNumsFromGroup.TryGetValue(tg, out toRemove))
                {
                    foreach (int i in toRemove)
                    {
                        CallerFromNum.Remove(i);
                        GroupFromCallerNum.Remove(i);
                    }
                    CallerNumsFromGroup.Remove(tg);
                }
            }
         }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void AddTaskCaller(TaskGroup group, TaskCaller caller)
        {
            // Caller numbers start at 1 and rise by one per caller; the plain increment relies on
            // the method being Synchronized.
            LastCallerNumber++;
            caller.CallerNumber = LastCallerNumber;
            GroupFromCallerNum[caller.CallerNumber] = group;
            CallerFromNum[caller.CallerNumber] = caller;
            List<int> nums;
            if (CallerNumsFromGroup.TryGetValue(group, out nums))
            {
                nums.Add(caller.CallerNumber);
            }
            else
            {
                CallerNumsFromGroup[group] = new List<int>();
                CallerNumsFromGroup[group].Add(caller.CallerNumber);
            }
        }

        public static void SendUpdate()
        {
            // With no callback the loop ends and clears the flag, so the next NewTaskGroup can
            // start it again.
            if (callback == null)
            {
                UpdateLoopRunning = 0;
                return;
            }
            // Each pass first waits two seconds, which sets the update rate.
            Thread.Sleep(1000 * 2);
            List<int> toRemove = new List<int>();
            
            lock (GroupFromNumber){
                foreach (TaskGroup g in GroupFromNumber.Values)
	            {
                    if (g.Status == TaskGroup.COMPLETE)
                    {
                        toRemove.Add(g.Number);
                    }
	            }
                foreach(int r in toRemove)
                {
                    GroupFromNumber.Remove(r);
                }
                toRemove.Clear();
                // Completed groups were removed just above, so the snapshot holds only groups not
                // marked COMPLETE.
                if (GroupFromNumber.Count > 0)
                {
                    TaskGroup[] tgs = new TaskGroup[GroupFromNumber.Values.Count];
                    GroupFromNumber.Values.CopyTo(tgs, 0);

                    try
                    {
                        foreach (TaskGroup g in tgs)
                        {
                            foreach (Task t in g.TaskList.Values)
                            {
                            }
                        }
                        // Failed groups are included in this pass and removed only after
                        // TaskUpdate, so they appear in exactly one snapshot.
                        foreach (TaskGroup g in tgs)
                        {
                            if (g.Status == TaskGroup.FAILED)
                            {
                                toRemove.Add(g.Number);
                            }
                        }
                        try
                        {
                            callback.TaskUpdate(tgs);
                        }
                        catch (Exception)
                        {
                        }
                        foreach (int r in toRemove)
                        {
                            GroupFromNumber.Remove(r);
                        }
                    }
                    catch { }
                }
                else
                {
                    try
                    {
                        // An update of null is sent when no groups remain, after which the loop
                        // ends and clears the flag.
                        callback.TaskUpdate(null);
                    }
                    catch (Exception)
                    {
                    }
                    UpdateLoopRunning = 0;
                    return;
                }

                // Rather than looping, each pass starts a new thread for the next pass, still
                // holding the lock on GroupFromNumber.
                new Thread(TaskManager.SendUpdate).Start();
            }
        }
    }
}
