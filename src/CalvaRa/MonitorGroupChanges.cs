/*
 * Watches a monitor group's locations, which may be files or folders, with FileSystemWatchers and
 * turns what happens on disk into versions recorded through the MGChangeInformation passed to the
 * constructor. Watcher handlers append raw events to m_FileSystemWatcherEvents and start
 * RunThread, and only one RunThread drains the work at a time. ProcessFileSystemWatcherEvents
 * checks each raw event with NotAChange, makes temporary copies of file content and moves the
 * event to m_VersionChangingEvents, where ProcessVersionChanging passes it to OnCreated,
 * OnChanged, OnDeleted or OnRenamed. A null entry in the raw list, added on watcher errors or
 * RestartMonitor, makes the next pass compare the whole stored state against disk and apply the
 * result through ProcessListOfChanges. Missing monitor locations are polled about once a second on
 * chained threads, and renamed locations are tracked in MonitRenameDi and through task callers
 * answered in CallTask.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Runtime.InteropServices;
using System.ServiceModel.Dispatcher;

using CalvaRa.Utilities;
using CalvaRa.Properties;
using CalvaRa.Types;
using ZetaLongPaths;

namespace CalvaRa{
	/// <summary>
	/// Implements both the change-processing and the task-callback interfaces, so the same object
	/// receives watcher events and the user's choices from task groups. Most reads and writes of
	/// the group's stored state happen while holding the object returned by
	/// m_MGCInfo.LockMonitorGroupChanges().
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "http://localhost:8080/CalvaRa")]
	public class MonitorGroupChanges : IChangeProcessed, TaskCall{
		public const int NEW = 0, EXISTING = 1;
		/// <summary>
		/// Starting capacity of m_VersionChangingEvents; the queue still grows past it when more
		/// events wait.
		/// </summary>
		private const int _initial_queue_size = 200;

		/// <summary>
		/// Filled only by addFolderToIgnore, with locations the monitor group does not already
		/// contain.
		/// </summary>
		List<string> m_FolderChangeList = new List<string>();
		private MGChangeInformation m_MGCInfo;//for information about the Monitor Change Group
		/// <summary>
		/// m_VersionChangingEvents are what hold onto all the changes events that are needed to make a new version. 
		/// This holds unsorted changes that are process for new changes. In ProcessVersionChanging(), the unsortes changes are handled and sorted if they haven't been depreciated.
		/// BUT they are sorted in order in which they were heard.
		/// Therefore if process order is not important, then m_VersionChangingEvents will be the only list that you need to see
		/// if process order is important, then also need to see the m_NeededChanges. 
		/// </summary>
		public Queue<object> m_VersionChangingEvents = new Queue<object>(_initial_queue_size);//holds the events before they are processed.
		/// <summary>
		/// Events in m_VersionChangingEvents that removeChangeEvents has marked to be skipped;
		/// ProcessVersionChanging drops such an event and its bookkeeping when it reaches the head
		/// of the queue, then takes it out of this list.
		/// </summary>
		public List<object> m_ChangeEventsSk = new List<object>();
		/// <summary>
		/// Temporary copy made by TmpStore for a file event, keyed by that event object; entries
		/// are removed when the event leaves m_VersionChangingEvents.
		/// </summary>
		private Dictionary<FileSystemEventArgs, FolderUnit> m_FileCopies = new Dictionary<FileSystemEventArgs, FolderUnit>();
		/// <summary>
		/// Snapshot of a newly created folder (the folder, its files with temp copies and its
		/// subfolders), keyed by the Created event that TmpStore received.
		/// </summary>
		private Dictionary<FileSystemEventArgs, List<FolderUnit>> m_FolderCopies = new Dictionary<FileSystemEventArgs, List<FolderUnit>>();
		/// <summary>
		/// False while TmpStore is still copying for an event that is already queued;
		/// ProcessVersionChanging stops at the head of the queue until the entry turns true.
		/// </summary>
		private Dictionary<FileSystemEventArgs, bool> m_ChangeReady = new Dictionary<FileSystemEventArgs, bool>();
		/// <summary>
		/// Maps a TaskCaller number to the instruction that CallTask hands to ReMonitoring when the
		/// user picks that caller.
		/// </summary>
		private Dictionary<int, ChangeInstruction> ChangFromCallerNum = new Dictionary<int, ChangeInstruction>();
		/// <summary>
		/// Raw watcher events in arrival order; a null entry is a marker that asks for a full
		/// rescan instead of an event.
		/// </summary>
		private List<object> m_FileSystemWatcherEvents = new List<object>();

		///<summary>
		///Note m_NeededChanges Contains ChangeInstructions that are in chronological order. 
		/// If the first object in the list is an add then that folder is added prior in oder to all the 
		/// folders that come after in that list and are a subdirectory of it.
		///</summary>
		private List<ChangeInstruction> m_NeededChanges = new List<ChangeInstruction>();
		/// <summary>
		/// Holds only the most recently created watcher; every watcher is kept alive in
		/// FileWatchFromStrin.
		/// </summary>
		private FileSystemWatcher m_Watcher;
		private bool m_Ready = false;
		/// <summary>
		/// Counter used to name temporary copies under LocationOfCtmp; each copy takes the next
		/// number, so names do not repeat within one instance.
		/// </summary>
		private long m_FileN = 0;
		/// <summary>
		/// Set while a RunThread is draining the queues; read and written under the lock of
		/// m_FileSystemWatcherEvents.
		/// </summary>
		private bool m_RunningThr = false;
		/// <summary>
		/// Instructions gathered for the version currently open; OnChanged, OnCreated, OnDeleted
		/// and OnRenamed append to it, and the code that opened the version writes and clears it.
		/// </summary>
		private List<ChangeInstruction> ChangesInVersion = new List<ChangeInstruction>();
		/// <summary>
		/// Monitor locations not found on disk; CheckForMissingMonitorLocation polls them and
		/// starts watching each one that appears.
		/// </summary>
		private List<string> MissingMonitorLocations = new List<string>();
		/// <summary>
		/// Task group that is showing a missing or renamed location, keyed by that location, so it
		/// can be set back to OK once the location is watched again.
		/// </summary>
		private Dictionary<string, TaskGroup> GroupFromLoca = new Dictionary<string, TaskGroup>();
		/// <summary>
		/// True while a CheckForMissingMonitorLocation chain is running, so SetUpWa does not start
		/// a second one.
		/// </summary>
		private bool callCheckForMissAgain = false;
		/// <summary>
		/// Watchers per monitor location: one for a file (on its parent, filtered to its name) and
		/// two for a folder (the folder itself recursively, plus its parent filtered to its name).
		/// </summary>
		private Dictionary<string, List<FileSystemWatcher>> FileWatchFromStrin = new Dictionary<string, List<FileSystemWatcher>>();
		/// <summary>
		/// Maps an original monitor location to the path it was renamed to, while the group follows
		/// the renamed path.
		/// </summary>
		private Dictionary<string, string> MonitRenameDi = new Dictionary<string, string>();
		/// <summary>
		/// Receives the ChangeString output of NotAChange; ProcessVersionChanging reads it right
		/// after the call, so the call and the read must stay together.
		/// </summary>
		private string notChangeStr;
		/// <summary>
		/// Watchers are created before m_Ready is set, so isReady returns false until
		/// createWatchers has returned.
		/// </summary>
		public MonitorGroupChanges(MGChangeInformation mgInfo){
			this.m_MGCInfo = mgInfo;
			createWatchers ();
			m_Ready = true;
		}

		/// <summary>
		/// Applies a batch of instructions to the open version without writing it, because the OnX
		/// calls get record=false; the caller must call CreateNextVersion before and WriteVersion
		/// or UnCreateVersion after. Instructions left with id 0 are dropped at the end, and the
		/// remaining ones are appended to m_MGCInfo.newChanges.
		/// </summary>
		public void ProcessListOfChanges(List<ChangeInstruction> Changes, TaskGroup group){
			string TempStore = null;
			bool toProcess;
			FolderUnit CurrentFu;
			List<FolderUnit> CopiedFs;
			List<string> PrevPro = new List<string> ();
			bool cont;
			ulong fileid;
			Dictionary<string, ulong> locaIdDict;
			foreach (ChangeInstruction ci in Changes) {
				cont = false;
				// PrevPro holds locations already handled in this call, including every unit of a
				// folder snapshot, so an instruction for a path inside a folder that was just
				// added is not applied twice.
				foreach (string prevChecked in PrevPro) {
					if (ci.externalLocation.Equals (prevChecked)) {
						cont = true;
						break;
					}
				}
				if (cont)
					continue;
				
				CurrentFu = m_MGCInfo.FolderUnitFromID (ci.id);
				// Only these cases get through: an unknown unit that is not being deleted, a known
				// unit being deleted or removed, and any Change. An Add for a unit that is already
				// known, or a Delete or Remove for one that is not, is skipped.
				toProcess = false;
				if (CurrentFu == null && ci.change != ChangeType.Delete) {
					toProcess = true;
				}
				if (CurrentFu != null && ci.change == ChangeType.Delete) {
					toProcess = true;
				}
				if(ci.change == ChangeType.Change){
					toProcess = true;
				}

				if (CurrentFu != null && ci.change == ChangeType.Remove) {
					toProcess = true;
				}
				if(toProcess){	
					if(ci.change == ChangeType.Change || ci.change == ChangeType.Add){
						// A file is copied to a new temp name before it is checked and recorded; a
						// failed copy marks the whole group FAILED, but the instruction is still
						// processed with that temp path.
						if(ZlpIOHelper.FileExists(ci.externalLocation)){
							TempStore = m_MGCInfo.LocationOfCtmp + Path.DirectorySeparatorChar + (++m_FileN);
							
							int subTask = group.AddTask ("Storing " + ci.externalLocation, "Copying", 0, null);
							if(Util.Copy (ci.externalLocation, TempStore, group, subTask)){
								group.UpDateTask (subTask, Task.DETAIL, "Complete");
								group.UpDateTask (subTask, Task.STATUS, Task.COMPLETE);
							} else {
								group.Status = TaskGroup.FAILED;
							}
							if(ci.change == ChangeType.Change){
								ChangeType changeType = ChangeType.Change;
								// Compares the file with its stored copy again; if it is unchanged
								// the temp copy is deleted and the instruction does no more here.
								if (NotAChange (ci.externalLocation, ChangeType.Change, out changeType, "none", out notChangeStr)) {
									if (ZlpIOHelper.FileExists (TempStore))
										ZlpIOHelper.DeleteFile (TempStore);
									continue;
								}
								
								// record=false keeps OnChanged from opening or writing its own
								// version, so this change lands in the version the caller opened.
								fileid = OnChanged (new FolderUnit (ci.externalLocation, TempStore, FolderUnit.IS_A_FILE), false);
								ci.folderUnit = m_MGCInfo.FolderUnitFromID (fileid);
								PrevPro.Add (ci.folderUnit.externalLocation);
							} else {
								ChangeType changeType = ChangeType.Add;
								// Passing ChangeType.Add makes NotAChange drop the location from
								// the group's ignore list and skip files already stored with the
								// same content.
								if (NotAChange (ci.externalLocation, ChangeType.Add, out changeType, null, out notChangeStr)) {
									if (ZlpIOHelper.FileExists (TempStore))
										ZlpIOHelper.DeleteFile (TempStore);
									continue;
								}

								fileid = OnCreated (new FolderUnit (ci.externalLocation, TempStore, FolderUnit.IS_A_FILE), false);
								ci.folderUnit = m_MGCInfo.FolderUnitFromID (fileid);
								PrevPro.Add (ci.externalLocation);
							}
							continue;
						} else {
							// A path that is not an existing file is treated as a folder: it is
							// snapshotted recursively, and any unit already handled earlier in
							// this batch is removed from the snapshot.
							CopiedFs = CopyFolderUnitsFromFolder (ci.externalLocation);
							for(int i=0;i<CopiedFs.Count;i++){
								foreach(string PrevP in PrevPro){
									if(CopiedFs[i].externalLocation.Equals(PrevP)){
										CopiedFs.RemoveAt(i);
										i--;
										break;
									}
								}
							}	

							if(ci.change == ChangeType.Add){
								// The returned map links each created location to its id, which is
								// used to fill in folderUnit on every instruction of the batch
								// that names one of those locations, not only the current one.
								locaIdDict = OnCreated (CopiedFs, false);
								foreach (ChangeInstruction tci in Changes) {
									if (locaIdDict.TryGetValue (tci.externalLocation, out fileid)) {
										tci.folderUnit = m_MGCInfo.FolderUnitFromID (fileid);
									}
								}
								foreach(FolderUnit prevP in CopiedFs){
									PrevPro.Add (prevP.externalLocation);
								}
								continue;
							}
						}
					}

					// A Remove goes to OnDeleted with remove=true, which records it as
					// ChangeType.Remove and does not start tracking a missing monitor location.
					if (ci.change == ChangeType.Delete || ci.change == ChangeType.Remove) {
						WatcherChangeTypes eve = WatcherChangeTypes.Deleted;
						string dir = ZlpPathHelper.GetDirectoryNameFromFilePath (ci.externalLocation);
						string se = ZlpPathHelper.GetFileNameFromFilePath (ci.externalLocation);
						if (ci.change == ChangeType.Delete) {
							ci.folderUnit = OnDeleted (new FileSystemEventArgs (eve, dir, se), false);
						} else if (ci.change == ChangeType.Remove) {
							ci.folderUnit = OnDeleted (new FileSystemEventArgs (eve, dir, se), false, true);
						}

					}
				}
			}
			// Removes, one instruction per pass, every instruction whose id is still 0 after
			// processing; the scan restarts after each removal because the list cannot change
			// inside foreach.
			ChangeInstruction toRemove = null;
			string lastOne = null;
			bool err = false;
			do {
				if (toRemove != null) {
					Changes.Remove (toRemove);
				}
				toRemove = null;
				foreach (ChangeInstruction ci in Changes) {
					if (ci.id == 0) {
						if (ci.change == ChangeType.Add || ci.change == ChangeType.Change) {
							// An Add or Change with id 0 is kept only if its path still exists and
							// is not filtered; otherwise it is removed, and if the next one chosen
							// names the same location the method throws instead of looping.
							if ((ZlpIOHelper.FileExists (ci.folderUnit.externalLocation) || 
								ZlpIOHelper.DirectoryExists (ci.folderUnit.externalLocation)) && 
								!m_MGCInfo.isFiltered(ci.folderUnit.externalLocation))
								continue;
							
							toRemove = ci;
							if (lastOne != null && lastOne.Equals (ci.folderUnit.externalLocation))
								throw new Exception ("Potential problem in comparing change instructions");
							
							lastOne = ci.folderUnit.externalLocation;
							break;
						} 
						// An id-0 instruction of any other type is removed and sets err, which
						// asks for a full rescan below.
						toRemove = ci;
						err = true;
					}
				}
			} while(toRemove != null);
			// watcher_Error with null arguments queues the rescan marker and starts RunThread.
			if (err)
				watcher_Error (null, null);
			m_MGCInfo.newChanges.AddRange (Changes);
		}

		/// <summary>
		/// Builds watchers for each monitor location in one "Start Monitoring" task group.
		/// Locations that are missing are listed for polling and, unless the stored renames account
		/// for them, reported with a caller that lets the user track them.
		/// </summary>
		private void createWatchers(){
			int task;
			TaskGroup group = TaskManager.NewTaskGroup("Start Monitoring");
			Dictionary<string, string> renamed = m_MGCInfo.StoredRenamed ();
			foreach(string monitorString in m_MGCInfo.MonitorLocations){
				task = group.AddTask ("Monitor " + monitorString, "Working", -1, null);
				if (ZlpIOHelper.FileExists (monitorString) || ZlpIOHelper.DirectoryExists (monitorString)) {
					SetUpWa (monitorString, group, task);
				} else {
					lock (GroupFromLoca) {
						if(!GroupFromLoca.ContainsKey (monitorString))
							GroupFromLoca.Add (monitorString, group);
					}
					lock (MissingMonitorLocations) {
						MissingMonitorLocations.Add (monitorString);
					}
					// No error is shown when the stored renames list this location, or when there
					// is no rename store at all.
					if (renamed !=null && !renamed.ContainsKey (monitorString))
						group.UpDateTask (task, Task.ERROR, monitorString + " not found");
				}
			}
			// With a null rename store every missing location counts as not reported, so the group
			// is set OK and polling starts without any caller being shown.
			int notReported = 0;
			lock (MissingMonitorLocations) {
				if (MissingMonitorLocations.Count > 0) {
					foreach (string miss in MissingMonitorLocations) {
						if (renamed != null && !renamed.ContainsKey (miss)) {
							SendMissingMoniEr (group, miss);
						} else {
							notReported++;
						}
					}
					if (notReported == MissingMonitorLocations.Count) {
						group.Status = TaskGroup.OK;
						new Thread (CheckForMissingMonitorLocation).Start ();
					}

				} else {
					group.Status = TaskGroup.OK;
				}
				// Started once here so that events already recorded before the watchers were set
				// up are drained.
				new Thread (RunThread).Start ();
			}
		}

		/// <summary>
		/// Offers two callers on the group: the first is re-keyed to its caller number and linked
		/// to a Delete instruction for the location, and the second carries false, which CallTask
		/// turns into StopMonitoring. It also starts polling and marks the group ATTENTION.
		/// </summary>
		public void SendMissingMoniEr(TaskGroup group, string externalLocation){
			TaskCaller tc = new TaskCaller();
			tc.call = this;
			tc.obj = true;
			tc.text = "Track missing folders/files as they appear on system";
			group.AddCaller (tc);
			FolderUnit fu = new FolderUnit ();
			fu.externalLocation = externalLocation;
			lock (ChangFromCallerNum) {
				ChangFromCallerNum [tc.CallerNumber] = new ChangeInstruction (fu, ChangeType.Delete);
				// obj starts as true and is replaced by the caller number inside the lock, so
				// CallTask sees an int and finds the instruction under that number.
				tc.obj = tc.CallerNumber;
			}
			tc = new TaskCaller();
			tc.call = this;
			tc.obj = false;
			tc.text = "Stop tracking " + m_MGCInfo.NameOfMonitorGroup;
			group.AddCaller (tc);
			new Thread (CheckForMissingMonitorLocation).Start ();
			lock (GroupFromLoca) {
				if(!GroupFromLoca.ContainsKey (externalLocation))
					GroupFromLoca.Add (externalLocation, group);
			}
			group.Status = TaskGroup.ATTENTION;

		}

		/// <summary>
		/// Creates or re-enables the watchers for one location and marks the task complete; a
		/// location that no longer exists is added to the missing list. Any exception is written to
		/// the task and sets the group to ATTENTION.
		/// </summary>
		public void SetUpWa(string monitorString, TaskGroup group, int task){
			try {//setup watchers to watch this monitor location
				if (ZlpIOHelper.FileExists (monitorString)) {
					bool MakeFileWatch = true;
					List<FileSystemWatcher> olds;
					if (FileWatchFromStrin.TryGetValue (monitorString, out olds)) {
						// A stored single watcher whose filter is this file's name is the one
						// built below, so it is re-enabled rather than replaced.
						if (olds.Count == 1 && olds [0].Filter.Equals (ZlpPathHelper.GetFileNameFromFilePath (monitorString))) {
							foreach (FileSystemWatcher old in olds) {
								old.EnableRaisingEvents = true;
							}	
							MakeFileWatch = false;
						} 
							
					}
					if (MakeFileWatch) {
						// A single file is watched from its parent directory with the filter set
						// to its name.
						m_Watcher = new FileSystemWatcher (ZlpPathHelper.GetDirectoryNameFromFilePath (monitorString));
						m_Watcher.Filter = ZlpPathHelper.GetFileNameFromFilePath (monitorString);
						m_Watcher.InternalBufferSize = 0;
						m_Watcher.EnableRaisingEvents = true;
						m_Watcher.Changed += new FileSystemEventHandler (storeChangeOrArr);
						m_Watcher.Created += new FileSystemEventHandler (storeChangeOrArr);
						m_Watcher.Deleted += new FileSystemEventHandler (storeDelete);
						m_Watcher.Renamed += new RenamedEventHandler (storeRename);
						m_Watcher.Error += new ErrorEventHandler (watcher_Error);
						FileWatchFromStrin [monitorString] = new List<FileSystemWatcher> ();
						FileWatchFromStrin [monitorString].Add (m_Watcher);
						group.UpDateTask (task, Task.DETAIL, "Complete");
						group.UpDateTask (task, Task.STATUS, Task.COMPLETE);
					} 
				} else if(ZlpIOHelper.DirectoryExists(monitorString)) {
					bool makeNewDirWatch = true;
					List<FileSystemWatcher> olds;
					if (FileWatchFromStrin.TryGetValue (monitorString, out olds)) {
						// A folder already has two watchers when the parent-level one, whose
						// filter is the folder's name, is found in either slot; both are
						// re-enabled.
						if (olds.Count == 2) {
							if (olds[0].Filter.Equals (ZlpPathHelper.GetFileNameFromFilePath (monitorString)) ||
								olds[1].Filter.Equals (ZlpPathHelper.GetFileNameFromFilePath (monitorString))) {
								foreach (FileSystemWatcher old in olds) {
									old.EnableRaisingEvents = true;
								}
								makeNewDirWatch = false;
							} 
						}
					}

					if (makeNewDirWatch) {
						// This recursive watcher reports every change under the folder; its Error
						// event, like every watcher's here, leads to a full rescan.
						m_Watcher = new FileSystemWatcher (monitorString);
						m_Watcher.InternalBufferSize = 0;
						m_Watcher.EnableRaisingEvents = true;
						m_Watcher.IncludeSubdirectories = true;
						m_Watcher.Changed += new FileSystemEventHandler (storeChangeOrArr);
						m_Watcher.Created += new FileSystemEventHandler (storeChangeOrArr);
						m_Watcher.Deleted += new FileSystemEventHandler (storeDelete);
						m_Watcher.Renamed += new RenamedEventHandler (storeRename);
						m_Watcher.Error += new ErrorEventHandler (watcher_Error);
						FileWatchFromStrin [monitorString] = new List<FileSystemWatcher> ();
						FileWatchFromStrin [monitorString].Add (m_Watcher);

						//this is so when the location of the parent of the monitor location is deleted, it triggers evet
						m_Watcher = new FileSystemWatcher (ZlpPathHelper.GetDirectoryNameFromFilePath (monitorString));
						// This parent-level watcher has no Changed handler, so it reports only
						// creation, deletion and renaming of the folder itself; it is stored under
						// the same key, which is why the reuse check looks for two watchers.
						m_Watcher.Filter = ZlpPathHelper.GetFileNameFromFilePath (monitorString);
						m_Watcher.InternalBufferSize = 0;
						m_Watcher.EnableRaisingEvents = true;
						m_Watcher.Created += new FileSystemEventHandler (storeChangeOrArr);
						m_Watcher.Deleted += new FileSystemEventHandler (storeDelete);
						m_Watcher.Renamed += new RenamedEventHandler (storeRename);
						m_Watcher.Error += new ErrorEventHandler (watcher_Error);
						FileWatchFromStrin [monitorString].Add (m_Watcher);
						group.UpDateTask (task, Task.DETAIL, "Complete");
						group.UpDateTask (task, Task.STATUS, Task.COMPLETE);
					}

				} else {
					// The location vanished before it could be watched; a poll chain is started
					// unless one is already running.
					lock (MissingMonitorLocations) {
						MissingMonitorLocations.Add (monitorString);
						if (!callCheckForMissAgain) {
							new Thread (CheckForMissingMonitorLocation).Start ();
						}
					}
				}
			} catch( Exception ex){
				group.UpDateTask (task, Task.ERROR, ex.ToString());
				group.Status = TaskGroup.ATTENTION;
			}

		}

		/// <summary>
		/// Clearing the missing list ends any polling chain on its next pass; the watchers are only
		/// disabled, so SetUpWa can later re-enable them.
		/// </summary>
		public void StopMonitoring(){
			lock (MissingMonitorLocations) {
				MissingMonitorLocations.Clear ();
			}
			foreach(KeyValuePair<string,List<FileSystemWatcher>> keyVal in FileWatchFromStrin){
				foreach (FileSystemWatcher localW in keyVal.Value) {
					localW.EnableRaisingEvents = false;
				}
			}
			m_MGCInfo.WriteStopMonitoring ();
		}

		/// <summary>
		/// Runs on its own thread from CallTask with the instruction linked to the caller the user
		/// picked.
		/// </summary>
		public void ReMonitoring(object ChO){
			m_MGCInfo.WriteRename ((ChangeInstruction)ChO);
		}

		/// <summary>
		/// Timer Threads run this function. This function checks for missing monitor locations that are no 
		/// longer missing (they are now on the system). Once one appears, it creates a task and starts 
		/// monitoring it. 
		/// </summary>
		private void CheckForMissingMonitorLocation(){
			List<string> watched = new List<string> ();
			// Each run handles one pass and, while locations are still missing, sleeps a second
			// and starts a fresh thread for the next pass instead of looping.
			callCheckForMissAgain = true;
			TaskGroup group;
			lock (MissingMonitorLocations) {

				foreach (string check in MissingMonitorLocations) {
					// Each location found on disk gets its own thread for AddMissingLocation, so
					// setting up watchers and copying files does not hold the missing-list lock.
					if (ZlpIOHelper.FileExists (check) || ZlpIOHelper.DirectoryExists (check)) {
						watched.Add (check);
						Thread doNotFreezeMonitor = new Thread (AddMissingLocation);
						doNotFreezeMonitor.Start (check);
					}
				}
			}
			// Found locations are taken out of the list only after the loop, because the list
			// cannot change while it is enumerated.
			foreach (string nowWatched in watched) {
				lock (MissingMonitorLocations) {
					MissingMonitorLocations.Remove (nowWatched);
				}
				lock (GroupFromLoca) {
					if (GroupFromLoca.TryGetValue (nowWatched, out group)) {
						group.Status = TaskGroup.OK;
					}
					GroupFromLoca.Remove (nowWatched);
				}
			}
			lock (MissingMonitorLocations) {
				if (MissingMonitorLocations.Count == 0)
					callCheckForMissAgain = false;
			}
			// The flag was cleared above when nothing is left, which ends the chain.
			if(callCheckForMissAgain){
				Thread.Sleep (1000);
				new Thread (CheckForMissingMonitorLocation).Start();
			}
		}

		/// <summary>
		/// Starts watching a location that now exists, resets any task group that was showing it as
		/// missing, and feeds a synthetic Created event through the watcher handler so its current
		/// content gets recorded.
		/// </summary>
		private void AddMissingLocation(object locationO){
			string location = (string)locationO;
			TaskGroup group = TaskManager.NewTaskGroup ("Start Monitoring ");
			int task = group.AddTask ("Monitor " + location, "Working", -1, null);
			SetUpWa (location, group, task);
			group.Status = TaskGroup.OK;
			TaskGroup tg;
			lock (GroupFromLoca) {
				if (GroupFromLoca.TryGetValue (location, out tg)) {
					tg.Status = TaskGroup.OK;
					GroupFromLoca.Remove (location);
				}
			}
			FileSystemEventArgs fse = new FileSystemEventArgs (WatcherChangeTypes.Created,
				                           ZlpPathHelper.GetDirectoryNameFromFilePath (location),
				                           ZlpPathHelper.GetFileNameFromFilePath (location));
			storeChangeOrArr (null, fse);
		}

		/// <summary>
		/// Queues a full rescan and then records the restart in the group's store.
		/// </summary>
		public void RestartMonitor(){
			watcher_Error (null, null);
			m_MGCInfo.WriteRestartMonitoring ();
		}
		/// <summary>
		/// Adds the null rescan marker rather than an event, because after a watcher error the
		/// individual events can no longer be relied on.
		/// </summary>
		private void watcher_Error(object sender, ErrorEventArgs e){
			Util.debug ("MonGrTh", "Overflow");
			lock (m_FileSystemWatcherEvents) {
				m_FileSystemWatcherEvents.Add (null);
				Util.debug ("MonGrTh", "watcher_Error: Exception");
			}

			new Thread (RunThread).Start ();
		}

		/// <summary>
		/// Handler for Created and Changed. If the path is a value in MonitRenameDi, the matching
		/// original location goes to HandleMonitGroupRenDelOrOrigReap and the event is not queued;
		/// otherwise the event is appended to the raw list and a RunThread is started.
		/// </summary>
		private void storeChangeOrArr(object source, FileSystemEventArgs e){
			Util.debug ("MonGrTh", "Just Received: " + e.ChangeType + " " + e.FullPath);
			Util.UserDebug (e.FullPath + " " + e.ChangeType);
			string renameString = null;
			lock(MonitRenameDi){
				if (MonitRenameDi.ContainsValue (e.FullPath)) {
					foreach(KeyValuePair<string, string> keyVal in MonitRenameDi){
						if (keyVal.Value.Equals (e.FullPath)) {
							renameString = keyVal.Key;
							break;
						}
					}
				}
			}
			if (renameString != null) {
				HandleMonitGroupRenDelOrOrigReap (renameString, true, false);
				return;
			}
			lock (m_FileSystemWatcherEvents) {
				m_FileSystemWatcherEvents.Add (e);
				Util.debug ("MonGrTh", "Change Or Add " + e.FullPath + "After lock");
			}

			new Thread (RunThread).Start ();
		}
		/// <summary>
		/// Handler for Deleted. A path that is a key in MonitRenameDi is an original monitor
		/// location that had been renamed away, so it is handled as a rename case instead of being
		/// queued.
		/// </summary>
		private void storeDelete(object source, FileSystemEventArgs e){
			Util.debug ("MonGrTh", "Delete " + e.FullPath);
			Util.UserDebug (e.FullPath + " " + e.ChangeType);
			bool isRename = false;
			lock (MonitRenameDi) {
				if (MonitRenameDi.ContainsKey (e.FullPath)) {
					isRename = true;
				}
			}
			if (isRename) {
				HandleMonitGroupRenDelOrOrigReap (e.FullPath, false, false);
				return;
			}
			lock (m_FileSystemWatcherEvents) {
				m_FileSystemWatcherEvents.Add (e);
				Util.debug ("MonGrTh", "Delete " + e.FullPath + "After lock");
			}

			new Thread (RunThread).Start ();
		}
		/// <summary>
		/// Handler for Renamed. When the new path is an original monitor location, the rename is
		/// handed to HandleMonitGroupRenDelOrOrigReap; only a rename back from the tracked path
		/// (old path equal to the stored value) is also queued as a normal event.
		/// </summary>
		private void storeRename(object sender, RenamedEventArgs e){	
			Util.debug ("MonGrTh", "Rename " + e.FullPath);
			Util.UserDebug (e.FullPath + " " + e.ChangeType);
			bool ismonitGroupORg = false, isRenamed = false;
			lock (MonitRenameDi) {
				if (MonitRenameDi.ContainsKey (e.FullPath)) {
					ismonitGroupORg = true;
					if (e.OldFullPath.Equals (MonitRenameDi [e.FullPath]))
						isRenamed = true;
				}
			}
			if (ismonitGroupORg) {
				if (isRenamed) {
					HandleMonitGroupRenDelOrOrigReap (MonitRenameDi [e.FullPath], true, true);
				} else {
					HandleMonitGroupRenDelOrOrigReap (MonitRenameDi [e.FullPath], true, false);
					return;
				}
			}
			lock (m_FileSystemWatcherEvents) {
				m_FileSystemWatcherEvents.Add (e);
				Util.debug ("MonGrTh", "Rename " + e.FullPath + "After lock");
			}

			new Thread (RunThread).Start ();
		}

		/// <summary>
		/// Re-applies the group's filters under the group lock: it diffs stored state against disk,
		/// drops changes at filtered paths, and adds a Delete for every stored location now
		/// filtered. It then records these in one version, tagging each written instruction with
		/// the filters that apply to its location.
		/// </summary>
		public void HandleFitlterChange(){
			lock (m_MGCInfo.LockMonitorGroupChanges ()) {
				TaskGroup group = TaskManager.NewTaskGroup ("Applying Filters");
				List<ChangeInstruction> filterChanges = m_MGCInfo.compareToPresent ();
				List<ChangeInstruction> filtered = new List<ChangeInstruction> ();
				foreach (ChangeInstruction fu in filterChanges) {
					if (m_MGCInfo.isFiltered (fu.externalLocation))
						filtered.Add (fu);
				}
				foreach (ChangeInstruction fu in filtered) {
					filterChanges.Remove (fu);	
				}
				// The stored location collection is locked while it is read, since other code may
				// change it.
				ICollection<string> keys = m_MGCInfo.CurrentFolderUnit ().ExternalLocations;
				Dictionary<string, List<string>> filtersFromLocation = new Dictionary<string, List<string>>();
				lock (keys) {
					foreach (string fu in keys) {
						if(m_MGCInfo.isFiltered(fu)){
							ChangeInstruction change = new ChangeInstruction ();
							change.change = ChangeType.Delete;
							change.folderUnit = m_MGCInfo.FolderUnitFromExLocation (fu);
							filtersFromLocation [fu] = m_MGCInfo.ApplicalFilters (fu);
							filterChanges.Add (change);
						}
					}
				}
				// With nothing to record no version is opened; the group is only set OK.
				if (filterChanges != null && filterChanges.Count > 0) {
					m_MGCInfo.CreateNextVersion ();
					ProcessListOfChanges (filterChanges, group);
					if (group.Status != TaskGroup.FAILED)
						group.Status = TaskGroup.OK;
					List<string> applicalFilters;
					// FilteredList is set only on instructions whose location was stored and is
					// now filtered, looked up from the map built above.
					foreach (ChangeInstruction ci in ChangesInVersion) {
						if (filtersFromLocation.TryGetValue (ci.externalLocation, out applicalFilters)) {
							ci.FilteredList = applicalFilters;
						}
					}
					if (ChangesInVersion.Count > 0) {
						m_MGCInfo.WriteVersion (ChangesInVersion);
						ChangesInVersion.Clear ();
					} else {
						m_MGCInfo.UnCreateVersion ();
					}
				} else {
					if(group.Status != TaskGroup.FAILED)
						group.Status = TaskGroup.OK;
				}
			}

		}

		/// <summary>
		/// Drains the raw event list one head entry at a time under the group lock; each entry is
		/// removed only after it has been handled. Changed and Created events become entries in
		/// m_VersionChangingEvents with temp copies, Deleted and Renamed events are checked by
		/// NotAChange first, and the null marker runs a full rescan.
		/// </summary>
		private void ProcessFileSystemWatcherEvents(){
			lock (m_MGCInfo.LockMonitorGroupChanges ()) {
				ChangeType type;string eventString;
				while(m_FileSystemWatcherEvents.Count > 0){

					// Rescan marker. Events still waiting behind it will be handled on later
					// passes of this loop, so the needed-change list and the disk diff are first
					// pruned of anything those events already cover.
					if (m_FileSystemWatcherEvents [0] == null) {
						Util.debug ("MonGrTh", "Changes Listed ");
						Util.debug ("MonGrTh", "Changes to possible move from list ");
						foreach (ChangeInstruction ci in m_NeededChanges) {
							Util.debug ("MonGrTh", ci.folderUnit.externalLocation + " " + ci.change);
						}
						Util.debug ("MonGrTh", "End");
						// Duplicates are taken out of m_NeededChanges, and every remaining needed
						// change has its type re-derived by NotAChange from the current disk
						// state.
						List<ChangeInstruction> unWanted = identifyDuplicates (m_FileSystemWatcherEvents, m_NeededChanges);
						Util.debug ("MonGrTh", "Changes mot to remove from block list ");
						foreach (ChangeInstruction ci in unWanted) {
							Util.debug ("MonGrTh", ci.externalLocation + " " + ci.change);
							foreach (ChangeInstruction sci in m_NeededChanges) {
								if (sci.Equals (ci)) {
									sci.change = ci.change;
								}
							}
							m_NeededChanges.Remove (ci);
						}
						Util.debug ("MonGrTh", "End");
						for (int i = 0; i < m_NeededChanges.Count; i++) {
							NotAChange (m_NeededChanges [i].folderUnit.externalLocation, m_NeededChanges [i].change, out m_NeededChanges [i].change, null, out notChangeStr);
						}

						Util.debug ("MonGrTh", " null calling Reader.setVersion");
						// compareToPresent returns the differences between stored state and disk,
						// which become the rescan's changes.
						List<ChangeInstruction> changes = m_MGCInfo.compareToPresent ();

						unWanted = identifyDuplicates (m_FileSystemWatcherEvents, changes);
						List<ChangeInstruction> toRemove = new List<ChangeInstruction> ();
						foreach(ChangeInstruction unWant in unWanted){
							foreach(ChangeInstruction nci in changes){
								if(nci.Equals(unWant)){
									nci.change = unWant.change;
								}
							}
							changes.Remove (unWant);
							// When a folder change is covered by a queued event, every change
							// under that folder path is dropped too. toRemove is not emptied
							// between duplicates, so entries gathered earlier are removed again.
							if (unWant.folderUnit.type == FolderUnit.IS_A_FOLDER) {
								string FolderComp = Util.removeVersion (unWant.externalLocation) + Path.DirectorySeparatorChar;
								List<int> indicsOfFu = new List<int> ();
								foreach(ChangeInstruction ci in changes){
									if(ci.externalLocation.StartsWith (FolderComp)){
										toRemove.Add (ci);
									}
								}
								foreach(ChangeInstruction remove in toRemove){
									changes.Remove (remove);
								}
							}
						}

						// The rescan result is recorded as one version; UnCreateVersion undoes the
						// opened version when processing left nothing to write.
						if (changes != null && changes.Count > 0) {
							m_MGCInfo.CreateNextVersion ();
							Util.debug ("MonGrTh", "Calling handleNewChanges");
							foreach (ChangeInstruction fu in changes) {
								Util.debug ("MonGrTh", fu.change + " " + fu.folderUnit.externalLocation);
							}
							TaskGroup group = TaskManager.NewTaskGroup ("Archiving new changes");
							ProcessListOfChanges (changes, group);
							if (group.Status != TaskGroup.FAILED)
								group.Status =  TaskGroup.OK;
							if (ChangesInVersion.Count > 0) {
								m_MGCInfo.WriteVersion (ChangesInVersion);
								ChangesInVersion.Clear ();
							} else {
								m_MGCInfo.UnCreateVersion ();
							}
						}
				
					} else if(m_FileSystemWatcherEvents[0] is RenamedEventArgs){
						type = ChangeType.Rename;
						eventString = ((RenamedEventArgs)m_FileSystemWatcherEvents [0]).FullPath;
						// NotAChange can turn a rename into a content change at the new path,
						// which is then re-queued as a Changed event.
						if (!NotAChange (((RenamedEventArgs)m_FileSystemWatcherEvents [0]).OldFullPath, type, out type, eventString, out notChangeStr)) {
							if (type == ChangeType.Change) {
								FileSystemEventArgs changeEvent = m_FileSystemWatcherEvents [0] as RenamedEventArgs;
								changeEvent = new FileSystemEventArgs (WatcherChangeTypes.Changed, 
									ZlpPathHelper.GetDirectoryNameFromFilePath (changeEvent.FullPath), 
									ZlpPathHelper.GetFileNameFromFilePath (changeEvent.FullPath));
								storeChangeOrArr (changeEvent);
							} else if (m_MGCInfo.MonitorLocations.Contains (eventString)) {
								bool contains;
								string orig;
								lock (MonitRenameDi) {
									orig = ((RenamedEventArgs)m_FileSystemWatcherEvents [0]).OldFullPath;
									contains = MonitRenameDi.ContainsValue (orig);
									MonitRenameDi.Remove (eventString);
								}
								if (contains) {
									m_VersionChangingEvents.Enqueue (m_FileSystemWatcherEvents [0]);
								} else {
									AddMissingLocation (eventString);
								}
							} else {
								m_VersionChangingEvents.Enqueue (m_FileSystemWatcherEvents [0]);
							}
						} 
					}
					else if(m_FileSystemWatcherEvents[0] is FileSystemEventArgs){
						// Created and Changed go straight to the overload that checks, queues and
						// copies.
						if (((FileSystemEventArgs)m_FileSystemWatcherEvents[0]).ChangeType == WatcherChangeTypes.Created || ((FileSystemEventArgs)m_FileSystemWatcherEvents[0]).ChangeType == WatcherChangeTypes.Changed) {//if change or create
							storeChangeOrArr (m_FileSystemWatcherEvents [0] as FileSystemEventArgs);

						} else if (((FileSystemEventArgs)m_FileSystemWatcherEvents [0]).ChangeType == WatcherChangeTypes.Deleted) {
							type = ChangeType.Delete;
							// A Deleted event for a file that still exists with different content
							// is recorded as a change; a real deletion is queued.
							if (!NotAChange (((FileSystemEventArgs)m_FileSystemWatcherEvents [0]).FullPath, type, out type, null, out notChangeStr)) {
								if (type == ChangeType.Change) {
									FileSystemEventArgs changeEvent = m_FileSystemWatcherEvents [0] as FileSystemEventArgs;
									changeEvent = new FileSystemEventArgs (WatcherChangeTypes.Changed,
										ZlpPathHelper.GetDirectoryNameFromFilePath (changeEvent.FullPath),
										ZlpPathHelper.GetFileNameFromFilePath (changeEvent.FullPath));
									storeChangeOrArr (changeEvent);
								} else {
									m_VersionChangingEvents.Enqueue (m_FileSystemWatcherEvents [0]);
								}
							} 
							 
						}
					}
					// Removal happens under the list lock because handlers append to the same list
					// from other threads; index 0 is still the entry just handled, since new
					// events are only appended.
					lock (m_FileSystemWatcherEvents) {
						try{m_FileSystemWatcherEvents.RemoveAt (0);} catch(Exception){}
					}
				}
			}
		}

		/// <summary>
		/// Returns the needed changes that are already covered by an event in changesList, so the
		/// caller can drop them. A Changed, Created or Deleted event covers the first needed
		/// Change, Add or Delete at the same path. A rename covers a Rename at the new path, or an
		/// Add at the new path together with a Delete at the old one.
		/// </summary>
		private List<ChangeInstruction> identifyDuplicates(List<object> changesList, List<ChangeInstruction> neededChanges){
			List<ChangeInstruction> duplicates = new List<ChangeInstruction>();//when will cause a forced change
			lock (changesList) {
				foreach (object event_ in changesList) {
					if(event_ !=null){
					try{

						Util.debug ("MonGrTh", ((FileSystemEventArgs)event_).FullPath + " " + ((FileSystemEventArgs)event_).ChangeType);
					}catch(Exception){}
					}
					// For example, a rename of /m/x to /m/y against needed changes [Delete /m/x,
					// Add /m/y] sets deleteCh on the first and addCh on the second, and both are
					// returned.
					if (event_ is RenamedEventArgs) {
						RenamedEventArgs rE = event_ as RenamedEventArgs;
						ChangeInstruction addCh = null;
						ChangeInstruction deleteCh = null;
						foreach (ChangeInstruction ch in neededChanges) {
							if (ch.externalLocation.Equals (rE.FullPath)) {
								if (ch.change == ChangeType.Rename) {
									duplicates.Add (ch);
									break;
								} else if(ch.change == ChangeType.Add){
									addCh = ch;
									if(deleteCh != null){
										duplicates.Add (addCh);
										duplicates.Add (deleteCh);
										break;
									}
									continue;
								}
							} else if (ch.folderUnit.externalLocation.Equals (rE.OldFullPath)) {
								if (ch.change == ChangeType.Delete) {
									deleteCh = ch;
									if(addCh != null){
										duplicates.Add (addCh);
										duplicates.Add (deleteCh);
										break;
									}
								}
							}
						}
					} else if (event_ is FileSystemEventArgs) {
						FileSystemEventArgs fse = event_ as FileSystemEventArgs;
						switch (fse.ChangeType) {
						case WatcherChangeTypes.Changed:
							foreach (ChangeInstruction ch in neededChanges) {
								if(ch.folderUnit.externalLocation.Equals (fse.FullPath) && ch.change == ChangeType.Change){
									duplicates.Add (ch);
									break;
								}
							}
							break;
						case WatcherChangeTypes.Created:
							foreach (ChangeInstruction ch in neededChanges) {
								if(ch.folderUnit.externalLocation.Equals (fse.FullPath)&& ch.change == ChangeType.Add){
									duplicates.Add (ch);
									break;
								}
							}
							break;
						case WatcherChangeTypes.Deleted:
							foreach (ChangeInstruction ch in neededChanges) {
								if(ch.folderUnit.externalLocation.Equals (fse.FullPath)&& ch.change == ChangeType.Delete){
									duplicates.Add (ch);
									break;
								}
							}
							break;
						}
					}
				}
			}
			return duplicates;
		}

		/// <summary>
		/// Checks a Created or Changed event, queues it for versioning and copies the file right
		/// away, so the content recorded is the content seen near the event. Changed events for
		/// directories are dropped.
		/// </summary>
		private void storeChangeOrArr(FileSystemEventArgs e){
			ChangeType changeType;
			try{
				Util.debug ("MonGrTh", "c " + e.ChangeType + " " + e.FullPath);
			} catch (Exception) {

			}
			if (e.ChangeType == WatcherChangeTypes.Created) {
				changeType = ChangeType.Add;
				if (NotAChange (e.FullPath, changeType, out changeType, null, out notChangeStr)) {
					Util.debug ("MonGrTh", "Rejected" + e.ChangeType + " " + e.FullPath);
					return;
				}
			} else {
				changeType = ChangeType.Change;
				if (NotAChange (e.FullPath, changeType, out changeType, null, out notChangeStr)) {
					Util.debug ("MonGrTh", "Rejected" + e.ChangeType + " " + e.FullPath);
					return;
				}
				if (ZlpIOHelper.DirectoryExists (e.FullPath))
					return;
			}
			// NotAChange may reclassify the event, for example a Changed on a file not yet stored
			// becomes an Add; the event is rebuilt with the matching kind so
			// ProcessVersionChanging takes the right branch.
			if (e.ChangeType == WatcherChangeTypes.Changed && changeType == ChangeType.Add) {
				e = new FileSystemEventArgs (WatcherChangeTypes.Created, ZlpPathHelper.GetDirectoryNameFromFilePath(e.FullPath), ZlpPathHelper.GetFileNameFromFilePath(e.FullPath));
			} else if (e.ChangeType == WatcherChangeTypes.Created && changeType == ChangeType.Change) {
				e = new FileSystemEventArgs (WatcherChangeTypes.Changed, ZlpPathHelper.GetDirectoryNameFromFilePath(e.FullPath), ZlpPathHelper.GetFileNameFromFilePath(e.FullPath));
			}
			Util.debug ("MonGrTh", e.FullPath + " Enqu as " + e.ChangeType);
			// The event is queued before its copy exists, and m_ChangeReady holds
			// ProcessVersionChanging at this entry until TmpStore has returned.
			m_VersionChangingEvents.Enqueue (e);
			m_ChangeReady.Add (e, false);
			TmpStore (e);
			m_ChangeReady [e] = true;
		}

		/// <summary>
		/// Makes what ProcessVersionChanging later records: a temp copy for an existing file, a
		/// snapshot for a created folder, and nothing for other cases, such as a file that is
		/// already gone.
		/// </summary>
		private void TmpStore(FileSystemEventArgs e){
			String TempStore;
			if (ZlpIOHelper.FileExists (e.FullPath)) {
				// For example, with m_FileN at 41 the copy is named 42 inside LocationOfCtmp.
				TempStore = m_MGCInfo.LocationOfCtmp + Path.DirectorySeparatorChar + (++m_FileN);
				TaskGroup group = TaskManager.NewTaskGroup ("New version of " + e.FullPath);
				group.Status = TaskGroup.WORKING;
				int task = group.AddTask ("Create temp copy", "Copy " + e.FullPath, 0, null);
				if (Util.Copy (e.FullPath, TempStore, group, task)) {
					group.UpDateTask (task, Task.DETAIL, "Complete");
					group.UpDateTask (task, Task.STATUS, Task.COMPLETE);
					group.Status = TaskGroup.OK;
					m_FileCopies.Add (e, new FolderUnit (e.FullPath, TempStore, FolderUnit.IS_A_FILE));
				} else {
					// A failed copy still gets an entry, with no temp path and the task's error
					// text, which OnCreated later stores in the version's error list.
					m_FileCopies.Add (e, new FolderUnit (e.FullPath, null, group.TaskList[task].ErrorDiscrip, FolderUnit.IS_A_FILE));
					group.Status = TaskGroup.FAILED;
				}
			} else if (e.ChangeType == WatcherChangeTypes.Created) {
				m_FolderCopies.Add (e, CopyFolderUnitsFromFolder (e.FullPath));
			}
		}

		/// <summary>
		/// Returns the folder itself first, then every file Util.GetFiles lists with its temp copy,
		/// then every directory Util.GetDirectories lists except the folder itself. An IOException
		/// makes the whole pass retry after 10 ms; units from an interrupted pass stay in the list.
		/// </summary>
		private List<FolderUnit> CopyFolderUnitsFromFolder(string ExternalLocation){
			List<FolderUnit> NewFolderUnits = new List<FolderUnit> ();
			NewFolderUnits.Add (new FolderUnit (ExternalLocation, null, FolderUnit.IS_A_FOLDER));
			bool trying = true;
			string TempStore;
			do {
				if(!trying){

					Thread.Sleep (10);
				}
				trying = true;
				try {
					if (ZlpIOHelper.DirectoryExists (ExternalLocation)) {
						TaskGroup group = TaskManager.NewTaskGroup ("Copy " + ExternalLocation);
						foreach (string file in Util.GetFiles (ExternalLocation)) {
							TempStore = m_MGCInfo.LocationOfCtmp + Path.DirectorySeparatorChar + (++m_FileN);
							try{
								int task = group.AddTask ("Copy " + file, "Copying", 0, null);
								// A failed file copy marks the group FAILED but still adds the
								// unit with its temp path; an exception adds the unit with no temp
								// path and the exception text.
								if (!Util.Copy (file, TempStore, group, task)){
									group.Status = TaskGroup.FAILED;
								} else {
									group.UpDateTask (task, Task.DETAIL, "Complete");
								}
								NewFolderUnits.Add (new FolderUnit (file, TempStore, FolderUnit.IS_A_FILE));
							} catch (Exception ex) {
								NewFolderUnits.Add (new FolderUnit (file, null, ex.ToString (), FolderUnit.IS_A_FILE));
							}
						}
						if (group.Status != TaskGroup.FAILED)
							group.Status = TaskGroup.OK;
						List<string> dirs = Util.GetDirectories (ExternalLocation);
						dirs.Remove (ExternalLocation);
						foreach (string directory in dirs) {
							NewFolderUnits.Add (new FolderUnit (directory, null, FolderUnit.IS_A_FOLDER));
						}
					} else {
							// A folder that is gone is returned as just the first unit, marked
							// BAD_PATH with the configured error text.
							NewFolderUnits [0].errorCode = FolderUnit.BAD_PATH;
							NewFolderUnits [0].errorString = Settings.Default.CreateErrorString;
					}
					trying = true;
				} catch (IOException) {
					trying = false;
				}
			} while(!trying);
			return NewFolderUnits;

		}

		/// <summary>
		/// Records queued events in order, each in its own version because every OnX call here gets
		/// record=true. It returns early when the head entry's copy is not ready, leaving it for
		/// RunThread's next pass.
		/// </summary>
		private void ProcessVersionChanging(){
			lock (m_VersionChangingEvents) {
				object event_;
				while(m_VersionChangingEvents.Count != 0){
					event_ = m_VersionChangingEvents.Peek ();
					// Events marked by removeChangeEvents are dropped along with their copies and
					// ready flags.
					if (m_ChangeEventsSk.Contains (event_)) {
						Util.debug ("MonGrTh", ((FileSystemEventArgs)event_).FullPath + " RecordChangesInQ rejected");
						m_VersionChangingEvents.Dequeue ();
						m_FileCopies.Remove ((FileSystemEventArgs)event_);
						m_ChangeReady.Remove((FileSystemEventArgs)event_);
						m_ChangeEventsSk.Remove(event_);
						continue;
					}
					FolderUnit fu;
					// Compares the exact type, so RenamedEventArgs, a subclass, falls to the else
					// branch.
					if (event_.GetType () == typeof(FileSystemEventArgs)) {
						FileSystemEventArgs fe = (FileSystemEventArgs)event_;
						List<FolderUnit> fol;
						switch (fe.ChangeType) {
						case (WatcherChangeTypes.Changed):
							if (!m_ChangeReady [fe])
								return;
							if (m_FileCopies.TryGetValue (fe, out fu)) {
								ChangeType typee = ChangeType.Change;
								// State is checked again because the disk may have changed since
								// the event was queued; an unchanged file has its temp copy
								// deleted and nothing is recorded.
								if (NotAChange (fu.externalLocation, ChangeType.Change, out typee, null, out notChangeStr)) {
									if (ZlpIOHelper.FileExists (fu.internalLocation))
										ZlpIOHelper.DeleteFile (fu.internalLocation);
									break;
								}
								if (typee == ChangeType.Add) {
									OnCreated (fu, true);
								} else if (typee == ChangeType.Change) {
									OnChanged (fu, true);
								}
							}
							break;
						case (WatcherChangeTypes.Created):
							if (!m_ChangeReady [fe])
								return;
							if (m_FileCopies.TryGetValue (fe, out fu)) {
								ChangeType typee = ChangeType.Add;
								if (NotAChange (fu.externalLocation, ChangeType.Add, out typee, null, out notChangeStr)) {
									if (ZlpIOHelper.FileExists (fu.internalLocation))
										ZlpIOHelper.DeleteFile (fu.internalLocation);
									break;
								}
								if (typee == ChangeType.Add) {
									OnCreated (fu, true);
								} else if (typee == ChangeType.Change) {
									OnChanged (fu, true);
								}
							} else if (m_FolderCopies.TryGetValue (fe, out fol)) {
								OnCreated (fol, true);
							}
							break;
						case (WatcherChangeTypes.Deleted):
							// After a delete, queued Deleted events for paths under the deleted
							// location are marked to be skipped, since this delete already covers
							// them.
							OnDeleted (fe, true);
							removeChangeEvents (fe.ChangeType, fe.FullPath);
							break;
						}
					} else {
						ChangeType type;
						// The rename is re-checked and may come back as a change or an add at
						// ChangeString, which gets a fresh copy, or as a true rename; any other
						// outcome (None, Delete, Everything) records nothing.
						if (!NotAChange (((RenamedEventArgs)event_).OldFullPath, ChangeType.Rename, out type, ((RenamedEventArgs)event_).FullPath, out notChangeStr)) {
							WatcherChangeTypes eve = WatcherChangeTypes.All;
							if (type == ChangeType.Change) {
								eve = WatcherChangeTypes.Changed;
							} else if (type == ChangeType.Add) {
								eve = WatcherChangeTypes.Created;
							} else if (type == ChangeType.Rename) {
								OnRenamed ((RenamedEventArgs)event_, true);
								removeChangeEvents (((RenamedEventArgs)event_).ChangeType, ((RenamedEventArgs)event_).OldFullPath);
							}
							if(eve != WatcherChangeTypes.All){
								FileSystemEventArgs changeEvent = new FileSystemEventArgs (eve, 
									ZlpPathHelper.GetDirectoryNameFromFilePath (notChangeStr), 
									ZlpPathHelper.GetFileNameFromFilePath (notChangeStr));
								TmpStore (changeEvent);
								List<FolderUnit> fol;
								if (m_FileCopies.TryGetValue (changeEvent, out fu)) {
									if (type == ChangeType.Add) {
										OnCreated (fu, true);
									} else {
										OnChanged (fu, true);
									}
								} else if(m_FolderCopies.TryGetValue(changeEvent, out fol)){
									OnCreated (fol, true);
								}
							}
						} 
					}
					// Shared tail for every handled event: its copy and ready entries are removed
					// and it leaves the queue.
					m_FileCopies.Remove ((FileSystemEventArgs)event_);
					m_VersionChangingEvents.Dequeue ();
					m_ChangeReady.Remove ((FileSystemEventArgs)event_);
				}
			}
		}
		/// <summary>
		/// Marks queued events of the given kind strictly under location. For example, location
		/// /m/d gives the prefix /m/d/, so /m/d/a.txt is marked but /m/dx/a.txt and /m/d itself are
		/// not.
		/// </summary>
		private void removeChangeEvents(WatcherChangeTypes eventt, string location){
			string dirSep = location + Path.DirectorySeparatorChar;
			FileSystemEventArgs fse;
			foreach(object ob in m_VersionChangingEvents){
				fse = ( FileSystemEventArgs)ob;
				Util.debug ("MonGrTh", "ChangeEvent Co " + fse.FullPath);
				if (fse.ChangeType == eventt) {
					if (fse.FullPath.StartsWith (dirSep)) {
						Util.debug ("MonGrTh", "removeChangeEvents: " + fse.FullPath);
						m_ChangeEventsSk.Add (ob);
					}
				}

			}
		}
		/// <summary>
		/// Records units already stored elsewhere (existing=true, so nothing is copied or moved).
		/// Files get their own version each; for other units record is false, and OnCreated throws
		/// for any unit that is not a file.
		/// </summary>
		public void RecordUseOfFolderUnit(List<ChangeInstruction> inFuList){
			foreach (ChangeInstruction ci in inFuList) {
				switch (ci.change) {
				case(ChangeType.Change): 
					OnChanged(ci.folderUnit,(ci.folderUnit.type == FolderUnit.IS_A_FILE), true);
					break;
				case(ChangeType.Add):
					OnCreated(ci.folderUnit, (ci.folderUnit.type == FolderUnit.IS_A_FILE), true);
					break;
				}
			}

		}

		private ulong OnChanged(FolderUnit inFu, bool record){
			return OnChanged (inFu, record, false);
		}

		/// <summary>
		/// Records a content change for a file and returns its id, or 0 when the path is missing or
		/// is a directory. A location the group does not know yet is recorded as a creation
		/// instead.
		/// </summary>
		private ulong OnChanged(FolderUnit inFu, bool record, bool existing){
			lock (m_MGCInfo.LockMonitorGroupChanges ()) {
				if (m_MGCInfo.FolderUnitFromExLocation (inFu.externalLocation) == null)
					return OnCreated (inFu, record);
				ZetaLongPaths.Native.FileAttributes attributes = ZlpIOHelper.GetFileAttributes (inFu.externalLocation);
				if (!ZlpIOHelper.FileExists (inFu.externalLocation) ||
				   attributes == ZetaLongPaths.Native.FileAttributes.Directory) {
					return 0;
				}
				if (record) {
					m_MGCInfo.CreateNextVersion ();
				}

				Console.WriteLine ("Change " + inFu.externalLocation);
				Util.debug ("MonGrTh", "Change " + inFu.externalLocation);
				Util.debug ("MonGrTh", "");
				FolderUnit fn;
				// ProcessChange supplies the stored unit with its new internal location, to which
				// the temp copy is moved; with existing=true the passed unit is used as is and
				// nothing is moved.
				if (!existing) {
					fn = m_MGCInfo.ProcessChange (inFu.externalLocation, inFu.type, ChangeType.Change);
				} else {
					fn = inFu;
				}
				bool exist = false;
				//for when a lib is open and cannot be accessed
				try {
					ZetaLongPaths.Native.FileAttributes at = ZlpIOHelper.GetFileAttributes (inFu.externalLocation);
					exist = at != ZetaLongPaths.Native.FileAttributes.Directory;
				} catch (FileNotFoundException) {
					fn.errorCode = FolderUnit.NO_PERMISSIONS;
					exist = false;
				}
				if (inFu.internalLocation != null && !existing) {
					System.IO.Win32File.Move (inFu.internalLocation, fn.internalLocation);
				}
				// A file that had been recorded with a path or permission error and can now be
				// read has that error cleared.
				if(exist && m_MGCInfo.version.ErrorList.ContainsKey(fn.id)){
					if (fn.errorCode == FolderUnit.BAD_PATH || fn.errorCode == FolderUnit.NO_PERMISSIONS) {
						m_MGCInfo.version.ErrorList.Remove (fn.id);
						fn.errorCode = FolderUnit.IS_OK;
					}
				}
				ChangesInVersion.Add (new ChangeInstruction (fn, ChangeType.Change));
				m_MGCInfo.newChanges.Add(new ChangeInstruction(fn, ChangeType.Change));
				// The version was just given an instruction above, so with record=true it is
				// always written here.
				if (record) {
					if (ChangesInVersion.Count > 0) {
						m_MGCInfo.WriteVersion (ChangesInVersion);
						ChangesInVersion.Clear ();
					} else {
						m_MGCInfo.UnCreateVersion ();
					}
				}
				return fn.id;
			}
		}

		private ulong OnCreated(FolderUnit inFu, bool record){
			return OnCreated (inFu, record, false);
		}

		/// <summary>
		/// Records a new file and returns its id; non-file units throw. With existing=false the
		/// temp copy becomes the stored content, or, when there is no copy, an empty placeholder
		/// file is created and the error text is stored in the version's error list under the
		/// unit's id.
		/// </summary>
		private ulong OnCreated(FolderUnit inFu, bool record, bool existing){
			lock (m_MGCInfo.LockMonitorGroupChanges ()) {
				if (record) {
					m_MGCInfo.CreateNextVersion ();
				}

				Console.WriteLine ("Created " + inFu.externalLocation);
				Util.debug ("MonGrTh", "Created " + inFu.externalLocation);
				Util.debug ("MonGrTh", "");
				FolderUnit fu = null;
				if (inFu.type == FolderUnit.IS_A_FILE) {
					if (!existing) {
						// The last argument tells ProcessChange whether the file is itself one of
						// the group's monitor locations.
						fu = m_MGCInfo.ProcessChange (inFu.externalLocation, inFu.type, ChangeType.Add, ChangesInVersion, m_MGCInfo.MonitorLocations.Contains(inFu.externalLocation));
					} else {
						fu = inFu;
					}
					if (!existing) {
						if (inFu.internalLocation != null) {
							System.IO.Win32File.Move (inFu.internalLocation, fu.internalLocation);
						} else {
							m_MGCInfo.version.ErrorList [fu.id] = new ErrorInfo (inFu.errorString,
								new ChangeInstruction (fu, ChangeType.Add));
							FileStream fss = System.IO.Win32File.Open (fu.internalLocation, FileMode.Create, FileAccess.Write, FileShare.None);

							fss.Close ();
							fu.errorCode = FolderUnit.BAD_PATH;
						}
					}

					m_MGCInfo.newChanges.Add (new ChangeInstruction (fu, ChangeType.Add));
				} else {
					throw new Exception ("Folders should not be called");
				}
				ChangesInVersion.Add (new ChangeInstruction (fu, ChangeType.Add));
				if (record) {
					if (ChangesInVersion.Count > 0) {
						m_MGCInfo.WriteVersion (ChangesInVersion);
						ChangesInVersion.Clear ();
					} else {
						m_MGCInfo.UnCreateVersion ();
					}
				}
				if (fu != null)
					return fu.id;
				return 0;
			}
		}

		/// <summary>
		/// Writes whatever ChangesInVersion holds as the current version, for work that was
		/// recorded with record=false.
		/// </summary>
		public void Record(){
			lock (m_MGCInfo.LockMonitorGroupChanges ()) {
			m_MGCInfo.WriteVersion (ChangesInVersion);
			ChangesInVersion.Clear ();
			}
		}

		/// <summary>
		/// Records a folder snapshot from CopyFolderUnitsFromFolder and returns each recorded
		/// location's id. The list must not be empty because its first unit is logged; units that
		/// NotAChange rejects are skipped and get no id.
		/// </summary>
		private Dictionary<string, ulong> OnCreated(List<FolderUnit> inFus, bool record){//called onCreated
			string parent = FindParent (inFus);
			Dictionary<string, ulong> idFromLocation = new Dictionary<string, ulong>();
			lock (m_MGCInfo.LockMonitorGroupChanges ()) {
				if (record) {
					m_MGCInfo.CreateNextVersion ();
				}

				Console.WriteLine ("Created " + inFus [0].externalLocation);
				Util.debug ("MonGrTh", "Created " + inFus [0].externalLocation);
				Util.debug ("MonGrTh", "");
				FolderUnit fu;
				bool filtered;
				ChangeType changeType;
				string notAChStr;
				foreach (FolderUnit i in inFus) {
					filtered = false;
					// Monitor locations and rename targets are passed to ProcessChange as flagged,
					// with the same flag argument used for filtered paths.
					if(m_MGCInfo.MonitorLocations.Contains(i.externalLocation)){
						filtered = true;
					} else if(MonitRenameDi.ContainsValue(i.externalLocation)){
						filtered = true;
					}
					if (i.type == FolderUnit.IS_A_FILE) {
						
					if (NotAChange (i.externalLocation, ChangeType.Add, out changeType, null, out notAChStr))
							continue;
						ChangeType changeTypes;
						// Each new file is recorded as First; among folders only the snapshot
						// root, the shortest path, is recorded as First.
						if(changeType == ChangeType.Add){
							changeTypes = ChangeType.First;
						} else{
							changeTypes = changeType;
						}
						fu = m_MGCInfo.ProcessChange (i.externalLocation, i.type, changeTypes, ChangesInVersion, filtered);
						idFromLocation [i.externalLocation] = fu.id;
						if (i.internalLocation != null) {
							System.IO.Win32File.Move (i.internalLocation, fu.internalLocation);
						} else {
							m_MGCInfo.version.ErrorList [fu.id] = new ErrorInfo (i.errorString, 
								new ChangeInstruction (fu, ChangeType.Add));
							FileStream fss = System.IO.Win32File.Open (fu.internalLocation, FileMode.Create, FileAccess.Write, FileShare.None);
							fss.Close ();
							fu.errorCode = FolderUnit.BAD_PATH;
						}
						lock (m_MGCInfo.newChanges) {
							ChangesInVersion.Add (new ChangeInstruction (fu, ChangeType.Add));
							m_MGCInfo.newChanges.Add (new ChangeInstruction (fu, ChangeType.Add));
						}
					} else {
						if (NotAChange (i.externalLocation, ChangeType.Add, out changeType, null, out notAChStr))
							continue;
						ChangeType changeTypes;
						if(changeType == ChangeType.Add && i.externalLocation.Equals(parent)){
							changeTypes = ChangeType.First;
						} else{
							changeTypes = changeType;
						}
						fu = m_MGCInfo.ProcessChange (i.externalLocation, i.type, changeTypes, ChangesInVersion, filtered);
						idFromLocation [i.externalLocation] = fu.id;
						if (i.errorCode == FolderUnit.BAD_PATH) {
							m_MGCInfo.version.ErrorList [fu.id] = new ErrorInfo (i.errorString,
								new ChangeInstruction (fu, ChangeType.Add));
							fu.errorCode = FolderUnit.BAD_PATH;
						}
						ChangesInVersion.Add (new ChangeInstruction (fu, ChangeType.Add));
						m_MGCInfo.newChanges.Add (new ChangeInstruction (fu, ChangeType.Add));
					}
				}
				// Unlike the single-file overload, ChangesInVersion is cleared even when nothing
				// was written.
				if (record) {
					if (ChangesInVersion.Count > 0) {
						m_MGCInfo.WriteVersion (ChangesInVersion);
					} else {
						m_MGCInfo.UnCreateVersion ();
					}
					ChangesInVersion.Clear ();
				}
				return idFromLocation;
			}
		}

		/// <summary>
		/// Returns the shortest path, which for a snapshot is its root; the first of equal-length
		/// paths wins and an empty list gives "". For example, /m/a, /m/a/b.txt and /m/a/c give
		/// /m/a.
		/// </summary>
		private string FindParent(List<FolderUnit> folL){
			int i = int.MaxValue;
			string par = "";
			foreach (FolderUnit f in folL) {
				if (i > f.externalLocation.Length) {
					i = f.externalLocation.Length;
					par = f.externalLocation;
				}
			}
			return par;
		}

		private FolderUnit OnDeleted(FileSystemEventArgs e, bool record){
			return OnDeleted (e, record, false);
		}

		/// <summary>
		/// Records a deletion, or with remove=true a removal, of a stored unit and returns it; an
		/// unknown path returns null before any version is opened.
		/// </summary>
		private FolderUnit OnDeleted(FileSystemEventArgs e, bool record, bool remove){
			Console.WriteLine ("In Delete" + e.FullPath);
			Util.debug ("MonGrTh", "In Delete" + e.FullPath);
			lock (m_MGCInfo.LockMonitorGroupChanges ()) {
				FolderUnit fi = m_MGCInfo.FolderUnitFromExLocation (e.FullPath);
				if (fi == null)
					return null;
				if (record) {
					m_MGCInfo.CreateNextVersion ();
				}

				Util.debug ("MonGrTh", "Deleted " + e.FullPath);
				Util.debug ("MonGrTh", "");
				bool isRenamed = false;
				if(MonitRenameDi.ContainsValue(e.FullPath)){
					isRenamed = true;
				}
				// Deleting a monitor location while recording starts tracking it as missing, with
				// callers offered to the user.
				if (m_MGCInfo.MonitorLocations.Contains (e.FullPath) && !remove) {
					if (record) {
						TaskGroup group = TaskManager.NewTaskGroup ("MonitorGroup " + e.FullPath + " Deleted");
						SendMissingMoniEr (group, e.FullPath);
					}
				}
				FolderUnit deletedFu;
				if (!remove) {
					deletedFu = m_MGCInfo.ProcessChange (e.FullPath, 0, ChangeType.Delete, ChangesInVersion, isRenamed);
				} else {
					deletedFu = m_MGCInfo.ProcessChange (e.FullPath, 0, ChangeType.Remove, ChangesInVersion, isRenamed);
				}
				// A deleted unit's pending error entry is dropped so the version does not keep it.
				m_MGCInfo.version.ErrorList.Remove (deletedFu.id);
				if (record) {
					m_MGCInfo.WriteVersion (ChangesInVersion);
					ChangesInVersion.Clear ();
				}
				return deletedFu;
			}
		}

		/// <summary>
		/// Switches a monitor location to its new path: watchers of the old path that watch its
		/// contents are disabled, and so are those of any earlier rename target. Unless the stored
		/// renames already hold this pair, a task group offers to track the new path until the
		/// original returns. The new path is then watched and the rename stored.
		/// </summary>
		public void HandleMonitorGroupNameCha(string old, string newp){
			List<FileSystemWatcher> olds;
			if(FileWatchFromStrin.TryGetValue(old, out olds)){
				foreach(FileSystemWatcher FileSysWatcher in olds) {
					// Only the watcher whose filter is the old location's name is kept, so its
					// parent-level watcher can still report the original coming back.
					if (!FileSysWatcher.Filter.Equals (ZlpPathHelper.GetFileNameFromFilePath (old))) {
						FileSysWatcher.EnableRaisingEvents = false;
					}
				}
			}
			lock (GroupFromLoca) {
				TaskGroup tg;
				if (GroupFromLoca.TryGetValue (old, out tg)) {
					tg.Status = TaskGroup.OK;
					GroupFromLoca.Remove (old);
				}
			}
			if(MonitRenameDi.ContainsKey(old)){
				string renamedPath = MonitRenameDi [old];
				foreach (FileSystemWatcher FileS in FileWatchFromStrin[renamedPath]) {
					FileS.EnableRaisingEvents = false;
				}
			}
			if(!m_MGCInfo.MonitorLocations.Contains(newp)){
				Dictionary<string, string> renamed = m_MGCInfo.StoredRenamed ();
				bool alreadyThere = false;
				if (renamed != null) {
					lock (renamed) {
						foreach (KeyValuePair<string, string> keyVal in renamed) {
							if (keyVal.Key.Equals (old) && keyVal.Value != null && keyVal.Value.Equals (newp)) {
								alreadyThere = true;
								break;
							}
						}
					}
				}
				if (!alreadyThere) {
					TaskGroup monitorNewPath = TaskManager.NewTaskGroup (old + " renamed to " + newp + " so now monitoring ");
					monitorNewPath.AddTask ("Monitoring  " + newp, "Working", -1, null);
					TaskCaller tc = new TaskCaller ();
					tc.call = this;
					string monitorLocation = null;
					// After a chain of renames the original monitor location is found as the key
					// whose value is the old path.
					if (m_MGCInfo.MonitorLocations.Contains (old)) {
						monitorLocation = old;
					} else {
						foreach(KeyValuePair<string,string> keyVal in MonitRenameDi){
							if (keyVal.Value.Equals (old)) {
								monitorLocation = keyVal.Key;
							}
						}
					}
					tc.text = "Track " + newp + " untill " + monitorLocation + " appears on system ";
					monitorNewPath.AddCaller (tc);
					// The caller is re-keyed to its number, so CallTask finds the Rename
					// instruction built below.
					tc.obj = tc.CallerNumber;
					FolderUnit fu = new FolderUnit ();
					fu.externalLocation = newp;
					fu.oldLocation = old;
					lock (ChangFromCallerNum) {
						ChangFromCallerNum [tc.CallerNumber] = new ChangeInstruction (fu, ChangeType.Rename);
					}
					tc = new TaskCaller ();
					tc.call = this;
					tc.obj = false;
					tc.text = "Stop tracking " + m_MGCInfo.NameOfMonitorGroup;
					monitorNewPath.AddCaller (tc);
					monitorNewPath.Status = TaskGroup.ATTENTION;
					lock (GroupFromLoca) {
						if(!GroupFromLoca.ContainsKey (old))
							GroupFromLoca.Add (old, monitorNewPath);
					}
				}
			}
			AddMissingLocation (newp);
			m_MGCInfo.WriteMonitorGroupRename (old, newp);
			// Only an original monitor location gets a MonitRenameDi entry, so later events on the
			// new path can be traced back to it.
			if (m_MGCInfo.MonitorLocations.Contains (old)) {
				lock (MonitRenameDi) {
					MonitRenameDi [old] = newp;
				}
			}
		}

		/// <summary>
		/// Disables the watchers whose Path is the location itself, which is a folder's recursive
		/// watcher; a file's watcher and a folder's parent-level watcher are created on the parent
		/// directory and stay on.
		/// </summary>
		public void UseCausesMonitorLocDele(string MonitLoDel){
			List<FileSystemWatcher> olds;
			if (FileWatchFromStrin.TryGetValue (MonitLoDel, out olds)) {
				foreach (FileSystemWatcher FileSysWatcher in olds) {
					if (FileSysWatcher.Path.Equals (MonitLoDel)) {
						FileSysWatcher.EnableRaisingEvents = false;
					}
				}
			}
		}

		/// <summary>
		/// Handles the event of monitor locations being deleted or renamed. SO what can happen is
		/// 1. A Renames a monitor location to B. B is not a monitor location (no matter what). A monitor location 
		/// A is no longer existing. is it deleted?(is it a delete or deletes)
		/// Where A is something. A could be a file or a folder. B could be file or a folder.
		/// 2. Monitor Location A is removed
		/// then this function HandleMonitGroupRenDelOrOrigReap will handle the first event by identifying the location A
		/// from the monitored location with a different name B. this Function will also stop the watcher of Monitor Location B
		/// It will then display Monitor group A renamed to B. Then monitor B until A is back on the system. 
		/// 
		/// If Monitor Group B is renamed to A and A is being renamed constantly, it will identify the change in A and treat it like
		/// 1. 
		/// If monitor group B is Renamed to A and B was Deleted(because A is being constantly deleted). Then A is displayed as above in part
		/// 2. Here it will identify Revision A.2 and C (because of the deletion and recreation in its initial state)
		/// </summary>
		/// <param name="rename">Rename or delete.</param>
		/// <param name="OrigAppear">If set to <c>true</c> the original monitor path is has appeared on the system. Was not before</param>
		/// <param name="renameBack">If set to <c>true</c> rename back to moniter path.</param>
		public void HandleMonitGroupRenDelOrOrigReap(string rename, bool OrigAppear, bool renameBack){
			// Watchers of the tracked path are disabled unless that path is itself a monitor
			// location, and the stored rename is removed before anything else happens.
			if (!m_MGCInfo.MonitorLocations.Contains (rename)) {
				foreach (FileSystemWatcher FileSysWatcher in FileWatchFromStrin[rename]) {
					FileSysWatcher.EnableRaisingEvents = false;
				}
			}
			m_MGCInfo.WriteRemoveRename (rename);
			TaskGroup noLongerMo = null;
			{
				string old = null;
				lock (MonitRenameDi) {
					foreach (KeyValuePair<string,string> DelMoni in MonitRenameDi) {
						if (DelMoni.Value.Equals (rename)) {
							old = DelMoni.Key;
							break;
						}
					}
				}
				// A path with no original location in MonitRenameDi is reported as a failed task
				// group and nothing else is done.
				if (old == null) {
					TaskGroup monitGrEr = TaskManager.NewTaskGroup ("Error in rename " + rename);
					monitGrEr.Status = TaskGroup.FAILED;
					return;
				}
				noLongerMo = TaskManager.NewTaskGroup ("No longer monitoring " + rename);
				if (OrigAppear) {
					noLongerMo.AddTask ("Monitoring  " + old, "Working", -1, null);
					noLongerMo.Status = TaskGroup.FAILED;
					//renameBack is because watcher can catch it. 
					//	Wathcer detects extra deletions when Monit group A applies.
					//When Monit group A and B both appear(could be Monit Group A that is being renamed constantly.
					//or cruise control), it might detect a deletion of B. We want to track because we only need to go to the nearest previious full 
					//version where there is a full monitor group A.
					if (renameBack) {
						TaskGroup remove;
						FileSystemEventArgs fse = new FileSystemEventArgs (WatcherChangeTypes.Deleted,
							                          ZlpPathHelper.GetDirectoryNameFromFilePath (rename),
							                          ZlpPathHelper.GetFileNameFromFilePath (rename));
						// On a rename back, only the task group still showing the original
						// location is reset; the rename itself is queued by storeRename.
						lock (GroupFromLoca) {
							if (GroupFromLoca.TryGetValue (old, out remove)) {
								remove.Status = TaskGroup.OK;
								GroupFromLoca.Remove (old);
							}
						}
					} else{ 
								
						FileSystemEventArgs fse = new FileSystemEventArgs (WatcherChangeTypes.Deleted,
							                          ZlpPathHelper.GetDirectoryNameFromFilePath (rename),
							                          ZlpPathHelper.GetFileNameFromFilePath (rename));
						// With record=false the deletion of the tracked path goes into
						// ChangesInVersion without opening or writing a version.
						OnDeleted (fse, false);
						lock (MonitRenameDi) {
							MonitRenameDi.Remove (old);
						}
						//this should cause it to start monitoring the original location
						AddMissingLocation (old);
						noLongerMo.AddTask ("Because the original Monitor location " + old + " is present on system now", "Monitoring " + old, -1, null);
				}
				} else {
					// When the tracked path itself was deleted, the group is left waiting for the
					// original location to appear.
					noLongerMo.AddTask ("because " + rename + " was deleted", "Waiting for " + old + " to appear ", -1, null);
				}
			}
		}

		/// <summary>
		/// Records a rename and returns the renamed unit's id. When a monitor location or a tracked
		/// rename target is involved, it also switches watching to the new path via
		/// HandleMonitorGroupNameCha.
		/// </summary>
		private ulong OnRenamed(RenamedEventArgs e, bool record){
			lock (m_MGCInfo.LockMonitorGroupChanges ()) {
				if (record) {
					m_MGCInfo.CreateNextVersion ();
				}
				bool isMonitRen = false;
				Console.WriteLine ("Rename " + e.OldFullPath + " to " + e.FullPath);
				Util.debug ("MonGrTh", "Rename " + e.OldFullPath + " to " + e.FullPath);
				Util.debug ("MonGrTh", "");
				string oldM = e.OldFullPath;
				// A rename counts as a monitor-location rename when the old path is a monitor
				// location or tracked rename target, or the new path is a monitor location; a
				// tracked target is traced back to its original for oldM.
				if (m_MGCInfo.MonitorLocations.Contains (e.OldFullPath) || MonitRenameDi.ContainsValue (e.OldFullPath) || m_MGCInfo.MonitorLocations.Contains (e.FullPath)) {
					isMonitRen = true;
					if (MonitRenameDi.ContainsValue (e.OldFullPath) && !m_MGCInfo.MonitorLocations.Contains (e.FullPath)) {
						foreach (KeyValuePair<string, string> keyVal in MonitRenameDi) {
							if (keyVal.Value.Equals (e.OldFullPath)) {
								oldM = keyVal.Key;
								break;
							}
						}
					}
				}
				FolderUnit fn = m_MGCInfo.ProcessRename (e.OldFullPath, e.FullPath, ChangesInVersion, isMonitRen, oldM);
				if (isMonitRen) {
					HandleMonitorGroupNameCha (oldM, e.FullPath);
					// Watchers on the old path are disabled only when it was not an original
					// monitor location.
					if (!m_MGCInfo.MonitorLocations.Contains (oldM)) {
						foreach (FileSystemWatcher Fil in FileWatchFromStrin[e.OldFullPath]) {
							Fil.EnableRaisingEvents = false;
						}
					}
				}
				if (record) {
					if (ChangesInVersion.Count > 0) {
						m_MGCInfo.WriteVersion (ChangesInVersion);
						ChangesInVersion.Clear ();
					} else {
						m_MGCInfo.UnCreateVersion ();
					}
				}
				return fn.id;
			}
		}

		/// <summary>
		/// Returns true when an event should be ignored, and through changeType says what the event
		/// really is given the current disk and stored state; for renames ChangeString holds the
		/// path to record a change or add at. The Rename case always returns false unless both
		/// paths are filtered.
		/// </summary>
		public bool NotAChange(string location, ChangeType chan, out ChangeType changeType, string newLocation, out string ChangeString){
			changeType = chan;
			ChangeString = null;
			FolderUnit stored;
			//first check if file is filtered
			if (m_MGCInfo.isFiltered (location)) {
				// A rename out of a filtered path into an unfiltered one is still processed.
				if (chan == ChangeType.Rename) {
					if (m_MGCInfo.isFiltered (newLocation)) {
						changeType = ChangeType.None;
						return true;
					}
				} else {
					changeType = ChangeType.None;
					return true;
				}
			}
			bool filteredPresent;
			FolderUnit newFu;
			switch (chan) {
			// A delete is ignored when nothing was stored, when a directory now stands there, or
			// when the same file is back unchanged; a file back with different content becomes a
			// change.
			case(ChangeType.Delete): 
				stored = m_MGCInfo.FolderUnitFromExLocation (location);
				filteredPresent = m_MGCInfo.Contains(location);
				if (stored == null) {
					return true;
				}
				if (ZlpIOHelper.DirectoryExists (location)) {
					return true;
				}
				if (ZlpIOHelper.FileExists (location)) {
					if (Util.fileCompare (stored.internalLocation, location) != FolderUnit.IS_THE_SAME) {
						changeType = ChangeType.Change;
						return false;
					}	
					return true;
				}
				return false;
			case(ChangeType.Add): 
				// The path is taken off the group's ignore list when it exists again.
				if (ZlpIOHelper.DirectoryExists (location) || ZlpIOHelper.FileExists(location)) {
					Util.debug ("MonGrTh", "Removed from FolderChangeList " + location);
					m_MGCInfo.RemoveLocationFromIgnoreChange (location);//addeds for adding back to the monitor folder while inside the monitor folder
				} 
				stored = m_MGCInfo.FolderUnitFromExLocation (location);
				// A stored unit is ignored unless it is a file whose content now differs, which
				// becomes a change.
				if (stored != null) {
					if (stored.type == FolderUnit.IS_A_FILE) {
						if (ZlpIOHelper.FileExists (location)) {
							if (Util.fileCompare (stored.internalLocation, location) != FolderUnit.IS_THE_SAME) {
								changeType = ChangeType.Change;
								return false;
							}
						}
					}
					return true;
				}
				// An unknown path that no longer exists is ignored; an unknown existing path is a
				// real add.
				if (!ZlpIOHelper.DirectoryExists (location) && !ZlpIOHelper.FileExists(location))
					return true;
				return false;
			case(ChangeType.Rename): 
				if (ZlpIOHelper.DirectoryExists (location) || ZlpIOHelper.FileExists(location)) {
					Util.debug ("MonGrTh", "Removed from FolderChangeList " + location);
					m_MGCInfo.RemoveLocationFromIgnoreChange (location);//addeds for adding back to the monitor folder while inside the monitor folder
				} 
				stored = m_MGCInfo.FolderUnitFromExLocation(location);
				// Old path is stored: a file still there is a change (ChangeString set) or None; a
				// folder still there is None; old gone with new present is a rename, or a change
				// when the stored new copy differs, and a Deleted event for the old path is also
				// queued; both gone is a delete.
				if (stored != null) {
					if (stored.type == FolderUnit.IS_A_FILE && ZlpIOHelper.FileExists (location)) {
						if (Util.fileCompare (stored.internalLocation, location) != FolderUnit.IS_THE_SAME) {
							ChangeString = location;
							changeType = ChangeType.Change;
							return false;
						} 
						changeType = ChangeType.None; 
						return false;
					}
					if (stored.type == FolderUnit.IS_A_FOLDER && ZlpIOHelper.DirectoryExists (location)) {
						changeType = ChangeType.None;
						return false;
					}
					if (!ZlpIOHelper.DirectoryExists (location) && !ZlpIOHelper.FileExists (location)) {
						if (ZlpIOHelper.DirectoryExists (newLocation) || ZlpIOHelper.FileExists (newLocation)) {
							newFu = m_MGCInfo.FolderUnitFromExLocation (newLocation);
							if (newFu == null) {
								changeType = ChangeType.Rename;
								return false;
							}
							if (Util.fileCompare (newFu.internalLocation, newLocation) != FolderUnit.IS_THE_SAME) {
								ChangeString = newLocation;
								changeType = ChangeType.Change;
							}
							storeDelete (null, new FileSystemEventArgs (WatcherChangeTypes.Deleted,
								ZlpPathHelper.GetDirectoryNameFromFilePath (location),
								ZlpPathHelper.GetFileNameFromFilePath (location)));
							return false;
						}
						changeType = ChangeType.Delete;
						return false;
					}
					// The stored unit's kind does not match what now exists at the old path.
					changeType = ChangeType.Everything;
					return false;
				}
				// Old path unknown: a known new path is a change or None; an unknown existing new
				// path is an add there; if neither exists, None; an old path that still exists is
				// an add at the old path.
				if(!ZlpIOHelper.DirectoryExists(location) && !ZlpIOHelper.FileExists(location)){
					if(ZlpIOHelper.DirectoryExists(newLocation) || ZlpIOHelper.FileExists(newLocation)){
						stored = m_MGCInfo.FolderUnitFromExLocation (newLocation);
						if (stored != null) {
							if (stored.type == FolderUnit.IS_A_FILE) {
								if (Util.fileCompare (stored.internalLocation, newLocation) != FolderUnit.IS_THE_SAME) {
									ChangeString = newLocation;
									changeType = ChangeType.Change;
									return false;
								}
								changeType = ChangeType.None;
								return false;
							} else {
								changeType = ChangeType.None;
								return false;
							}
						}
						ChangeString = newLocation;
						changeType = ChangeType.Add;
						return false;
						
					} else {
						changeType = ChangeType.None;
						return false;
					}
				}
				ChangeString = location;
				changeType = ChangeType.Add;
				return false;
			case(ChangeType.Change): 
				// Folders are never content-changed; a stored file is ignored only when identical
				// to its stored copy.
				stored = m_MGCInfo.FolderUnitFromExLocation (location);
				if (stored != null) {
					if(stored.type == FolderUnit.IS_A_FOLDER)
						return true;
					bool result = Util.fileCompare (stored.internalLocation, location) == FolderUnit.IS_THE_SAME;
					if (!result)
						return false;
					return result;
				}
				// A Changed event for a file that was never stored is turned into an add.
				if (ZlpIOHelper.FileExists (location)) {
					changeType = ChangeType.Add;
					return false;
				}
				// For a path that is neither stored nor an existing file, the group's ignore list
				// decides.
				bool ignored = m_MGCInfo.IgnoreChangeInLocation (location);
				if (!ignored)
					return false;
				return ignored;
			default: return true;
			}

		}



		/// <summary>
		/// True when some non-Change needed change is a direct child of the folder. For example,
		/// /m/a becomes /m/a/ with its last separator at index 4; /m/a/x has its last separator
		/// there too and matches, while /m/a/x/y does not.
		/// </summary>
		public bool neededChangesContaintsFolder(string foler){
			if (foler.LastIndexOf (Path.DirectorySeparatorChar) != foler.Length - 1) {
				foler += Path.DirectorySeparatorChar;//makes the string comparision better
			}
			foreach (ChangeInstruction fu in m_NeededChanges) {
				if (fu.change != ChangeType.Change) {
					if (fu.folderUnit.externalLocation.StartsWith (foler)) {
							if (fu.folderUnit.externalLocation.Length > foler.Length) {//makes sure it is not self
							int lo = fu.folderUnit.externalLocation.LastIndexOf (Path.DirectorySeparatorChar),
							    last = foler.LastIndexOf (Path.DirectorySeparatorChar);
							if (lo == last) {
								return true;
							}
						}
					}
				}
			}
			return false;
		}
		public void addFolderToIgnore(string location){
			Util.debug ("MonGrTh", "addFolderToIgnore " + location);
			if(!m_MGCInfo.Contains(location))
				m_FolderChangeList.Add (location);
		}

		/// <summary>
		/// Drains both queues until they are empty, one runner at a time; handlers start it freely
		/// and later starts return at once. After clearing the flag it checks again and runs once
		/// more if an event came in between the loop ending and the flag being cleared.
		/// </summary>
		private void RunThread(){
			lock (m_FileSystemWatcherEvents) {
				if (m_RunningThr) {
					return;
				}
				m_RunningThr = true;
			}
			while (m_FileSystemWatcherEvents.Count != 0 || m_VersionChangingEvents.Count != 0) {
				ProcessFileSystemWatcherEvents ();
				ProcessVersionChanging ();
			}
			lock (m_FileSystemWatcherEvents) {
				m_RunningThr = false;
				if (m_FileSystemWatcherEvents.Count == 0 && m_VersionChangingEvents.Count == 0)
					return;
			}
			RunThread ();
		}

		//this is an important condition to having a proper change record so is very important. 
		//Used when calling setNeededChanges  and processChanges because isitChange looks at the preceeding changes.
		public void setNeededChanges(List<ChangeInstruction> neededChanges){
				// Stores the caller's list itself, not a copy, and the rescan removes entries from
				// it and rewrites their change types.
				m_NeededChanges = neededChanges;
		}

		public bool IsReadyToChangeVersion(){
			
			Util.debug ("MonGrCh", "Waiting on File System lo");
			// Each empty lock waits for any thread holding it to leave that section; the counts
			// are then read without a lock, so the answer is a snapshot.
			lock (m_FileSystemWatcherEvents) {

			}
			Util.debug ("MonGrCh", "Waiting on version change loc");
			lock (m_VersionChangingEvents) {

			}
			Util.debug ("MonGrCh", "Not determining if it is ok to change version");
			if (m_FileSystemWatcherEvents.Count == 0 && m_VersionChangingEvents.Count == 0) {
				return true;
			}
			return false;
		}

		public bool isReady(){
			return m_Ready;
		}

		/// <summary>
		/// Answers a TaskCaller choice: false stops monitoring on a new thread, and a caller number
		/// starts ReMonitoring with the instruction stored for it, then forgets that number so it
		/// is used only once.
		/// </summary>
		public void CallTask(object ob){
			if (ob is bool) {
				if ((bool)ob == false)
					new Thread (StopMonitoring).Start ();
			} else  if(ob is int){
				int num = (int)ob;
				ChangeInstruction ci;
				lock (ChangFromCallerNum) {
					if (ChangFromCallerNum.TryGetValue (num, out ci)) {
						new Thread (ReMonitoring).Start (ci);
						ChangFromCallerNum.Remove(num);
					}
				}
			}
		}
	}
}
