/*
 * A singleton WCF service that keeps each monitor group as a subfolder of a root folder under the
 * common application data folder and forwards client requests to the matching group. The
 * constructor builds the root path, loads every existing subfolder into monitorGroupDictionary
 * keyed by folder name, and starts a background thread for each group whose header reads cleanly.
 * Many operations first point every group's callBa and the static TaskManager.callback at the
 * calling client's callback channel, then look up the group by name and call its monitorGroup.
 * Slow work is handed to new threads so the call returns at once. NewGroupWorking, used as a lock,
 * tracks creations in progress so ready() can report them.
 */
using CalvaRa.WCFContracts;
using CalvaRa.Info;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Security.AccessControl;
using System.Collections;
using System.Reflection;
using CalvaRa.Security;
using CalvaRa.Types;

namespace CalvaRa
{
    /// <summary>
    /// CalvaRa WCF service.
    /// 
    /// Keeps all monitorgroups under the common application data folder and
    /// conducts control for the monitors inside this location.
    /// </summary>
    /// 
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public class CalvaRa : FolderTackContract, TaskCall
    {
        /// <summary>
        /// monitorGroupDictionary
        /// 
        /// 
        /// string, the name of monitorgroup 
        /// StoreParameters, It's sturcture is USEFULL. it contains all parameters to locate status and version files for one specific monitorgroup
        /// </summary>
        Dictionary<string, StoreParameters> monitorGroupDictionary;
        /// <summary>
        /// Company and product attributes of this assembly; the constructor reads them once and
        /// uses them as the two folder levels between the common application data folder and
        /// calvaraR.
        /// </summary>
        AssemblyCompanyAttribute aca;
        AssemblyProductAttribute apa;
        /// <summary>
        /// calvaraR
        /// 
        /// Root folder For calvara
        /// </summary>
        string calvaraR;
        /// <summary>
        /// NewGroupWorking
        /// 
        /// A list of monitorgroups that are right now in progress of being created.
        /// </summary>
        List<string> NewGroupWorking;
        /// <summary>
        /// constructor
        /// </summary>
        public CalvaRa()
        {
             // These attribute lookups run before calvaraR is built, because the root path depends
             // on their Company and Product values.
             aca = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetAssembly(typeof(CalvaRa)), typeof(AssemblyCompanyAttribute));
            apa = (AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetAssembly(typeof(CalvaRa)), typeof(AssemblyProductAttribute));
            // For company C and product P the root becomes CommonApplicationData + sep + C + sep +
            // P + sep. The trailing separator lets group paths be formed by appending the name
            // directly, as in calvaraR + "G1".
            calvaraR = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + aca.Company +
                Path.DirectorySeparatorChar + apa.Product + Path.DirectorySeparatorChar;
            
            // Secu receives the finished root path here, before the licence checks further down in
            // this constructor.
            Secu.SetP(calvaraR);
            // Both collections must exist before ReadExistingGroup, which adds an entry to the
            // dictionary for every subfolder it finds.
            NewGroupWorking = new List<string>();
            monitorGroupDictionary = new Dictionary<string, StoreParameters>();
            // Runs synchronously inside the constructor, so every existing group has a dictionary
            // entry before the service handles its first call. Threads for healthy groups are
            // started here.
            ReadExistingGroup();
            // When the licence check fails, ProgramNumber is called and its return value is
            // discarded.
            if (!Secu.CheckLicense())
            {
                Secu.ProgramNumber();
            }
        }

        /// <summary>
        /// MonitorGroupExist
        /// 
        /// Wheter there is a monitorgroup with the name nameOfMonitorGroup.
        /// </summary>
        /// <param name="nameOfMonitorGroup"></param>
        /// <returns></returns>
        public bool MonitorGroupExist(String nameOfMonitorGroup)
        {
            // Looks at the disk, not at monitorGroupDictionary. A missing root folder means no
            // group exists and the method returns false.
            if (ZetaLongPaths.ZlpIOHelper.DirectoryExists(calvaraR))
            {
                // Only direct subfolders of the root are compared; each one is a group folder.
                ZetaLongPaths.ZlpDirectoryInfo[] dirs = ZetaLongPaths.ZlpIOHelper.GetDirectories(calvaraR);
                foreach (ZetaLongPaths.ZlpDirectoryInfo e in dirs)
                {
                    String name = ZetaLongPaths.ZlpPathHelper.GetFileNameFromFilePath(e.FullName);
                    // The comparison is String.Equals, so it is ordinal and case-sensitive. A null
                    // argument never matches, so the method returns false.
                    if (name.Equals(nameOfMonitorGroup))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// AddMonitorGroup
        /// 
        /// Inserts a new entery in the StoreParameters dictionary. It takes the name of Group + status to finish up with the path to the file
        /// like: ../G1/G1VersionList.txt for version list and CalvaRa
        /// 
        /// </summary>
        /// <param name="nameOfMonitorGroup"></param>
        /// <param name="MonitorLocations"></param>
        /// <returns></returns>
        StoreParameters AddMonitorGroup(String nameOfMonitorGroup, IList<string> MonitorLocations)
        {
            // creates the file path to the monitor group
            String locationOfMonitorName = calvaraR + nameOfMonitorGroup + Path.DirectorySeparatorChar;

            // locations of Version list file and current status file
            String locationOfMonitorNameFile = locationOfMonitorName + nameOfMonitorGroup;
            
            // Only builds the path set in memory. It creates no folder or file and does not touch
            // monitorGroupDictionary; NewMonitorGroup stores the result and the worker thread uses
            // it.
            StoreParameters storeParameters = new StoreParameters();

            // For group G1, files such as status, header, version, version list, user version,
            // filter and properties use the prefix root + "G1" + sep + "G1" plus a settings
            // extension. Folders such as store, tmp, Ctmp, free text, program info and index use
            // root + "G1" + sep plus a settings folder name.
            storeParameters.LocationOfCurrentStatusFile = locationOfMonitorNameFile + global::CalvaRa.Properties.Settings.Default.CurrentStatusExtention;
            storeParameters.LocationOfFileVersionFiles = locationOfMonitorName + global::CalvaRa.Properties.Settings.Default.FileVersionFileFldrName;
            storeParameters.LocationOfHeaderFile = locationOfMonitorNameFile + global::CalvaRa.Properties.Settings.Default.HeaderExtention;
            storeParameters.LocationOfVersionFile = locationOfMonitorNameFile + global::CalvaRa.Properties.Settings.Default.VersionFileExtention;
            storeParameters.LocationOfVersionList = locationOfMonitorNameFile + global::CalvaRa.Properties.Settings.Default.VersionListExtention;
            storeParameters.LocationToStoreFiles = locationOfMonitorName + global::CalvaRa.Properties.Settings.Default.StoreFileFldrName;
            // Copied from application settings rather than derived from the group name.
            storeParameters.MaxAmountOfFilesPerFolder = global::CalvaRa.Properties.Settings.Default.MaxAmountOfFilesPerFolder;
            storeParameters.LocationOfTmp = locationOfMonitorName + global::CalvaRa.Properties.Settings.Default.tempDir;
            storeParameters.LocationOfCtmp = locationOfMonitorName + global::CalvaRa.Properties.Settings.Default.LocationOfCtmp;
            // Receives the already cleaned list from IdentifyDoubleMon when called from
            // NewMonitorGroup.
            storeParameters.MonitorLocations = MonitorLocations;
            storeParameters.nameOfMonitorGroup = nameOfMonitorGroup;
            storeParameters.FreeTextFldrLocation = locationOfMonitorName + global::CalvaRa.Properties.Settings.Default.FreeTextFldrName;
            storeParameters.FreeTextExtention = global::CalvaRa.Properties.Settings.Default.FreeTextExtention;
            storeParameters.ProgramInfoExtention = global::CalvaRa.Properties.Settings.Default.ProgramInFoExtention;
            storeParameters.LocationOfProgramInfo = locationOfMonitorName + global::CalvaRa.Properties.Settings.Default.ProgramInfoFldr;
            storeParameters.LocationOfUserVersionFile = locationOfMonitorNameFile + global::CalvaRa.Properties.Settings.Default.UserVerExtention;
            storeParameters.LocationOfFilterFile = locationOfMonitorNameFile + global::CalvaRa.Properties.Settings.Default.FilterExtention;
            storeParameters.LocationOfMGPropertiesFile = locationOfMonitorNameFile + global::CalvaRa.Properties.Settings.Default.MGPropertiesExtention;
            storeParameters.LocationOfIndex = locationOfMonitorName + global::CalvaRa.Properties.Settings.Default.LocationOfIndex;
            
            return storeParameters;
        }
        /// <summary>
        /// ReadExistingGroup
        /// 
        /// Reads all monitorgroups that are created in the root dir.
        /// </summary>
        void ReadExistingGroup()
        {
            // Every subfolder of the root is treated as a group. Its name becomes the dictionary
            // key, and its header file is expected at folder + sep + name + HeaderExtention.
            if (ZetaLongPaths.ZlpIOHelper.DirectoryExists(calvaraR))
            {
                ZetaLongPaths.ZlpDirectoryInfo[] dirs = ZetaLongPaths.ZlpIOHelper.GetDirectories(calvaraR);
                foreach (ZetaLongPaths.ZlpDirectoryInfo E in dirs)
                {
                    String locationOfMonitorName = E.FullName;
                    String name = ZetaLongPaths.ZlpPathHelper.GetFileNameFromFilePath(locationOfMonitorName);
                    string headerPath = locationOfMonitorName + Path.DirectorySeparatorChar + name + global::CalvaRa.Properties.Settings.Default.HeaderExtention;
                    StoreParameters storeParameters;
                    // A folder without a header still gets an entry, marked only with Error =
                    // true. It therefore shows up in GetListOfMonitorGroup and
                    // GetAllMonitorGroupInfo with error set, but no thread is started for it.
                    if (!ZetaLongPaths.ZlpIOHelper.FileExists(headerPath))
                    {
                        storeParameters = new StoreParameters();
                        storeParameters.Error = true;
                        // Keys are folder names from a single directory listing, so Add receives
                        // each name once during this pass.
                        monitorGroupDictionary.Add(name, storeParameters);
                        continue;
                    }
                    Errors errors = Errors.None;
                    // The header supplies the stored parameters. Paths that are set below are
                    // filled in here from the folder that was actually found.
                    storeParameters = Reader.readHeader(headerPath, out errors);
                    if (errors != Errors.None)
                    {
                        // A header that fails to read is reported as a failed task group that
                        // carries the error text. The group is then kept as an error-only entry,
                        // like a missing header.
                        TaskGroup tag = TaskManager.NewTaskGroup("Open " + locationOfMonitorName);
                        int tagN = tag.AddTask("Open configuration files", "Working");
                        tag.UpDateTask(tagN, Task.ERROR, errors.ToString());
                        tag.UpDateTask(tagN, Task.STATUS, Task.FAILED);
                        tag.Status = TaskGroup.FAILED;
                        storeParameters = new StoreParameters();
                        storeParameters.Error = true;
                        monitorGroupDictionary.Add(name, storeParameters);
                    }
                    else
                    {
                        // The header path, tmp and Ctmp locations and the name are set on what the
                        // reader returned. Each location is built from calvaraR and the folder
                        // name, in the same way as AddMonitorGroup.
                        storeParameters.LocationOfHeaderFile = headerPath;
                        String locationOfMonitorGroupFile = calvaraR + name + Path.DirectorySeparatorChar;
                        storeParameters.LocationOfTmp = locationOfMonitorGroupFile + global::CalvaRa.Properties.Settings.Default.tempDir;
                        storeParameters.LocationOfCtmp = locationOfMonitorGroupFile + global::CalvaRa.Properties.Settings.Default.LocationOfCtmp;
                        // The Ctmp folder is deleted recursively and recreated. Every start of the
                        // service therefore begins with an empty Ctmp for each healthy group.
                        ZetaLongPaths.ZlpIOHelper.DeleteDirectory(storeParameters.LocationOfCtmp, true);

                        ZetaLongPaths.ZlpIOHelper.CreateDirectory(storeParameters.LocationOfCtmp);
                        storeParameters.nameOfMonitorGroup = name;
                        // Error is reset explicitly so a healthy group reports error = false in
                        // GetAllMonitorGroupInfo.
                        storeParameters.Error = false;

                        monitorGroupDictionary.Add(name, storeParameters);

                        // Each healthy group gets its own thread running
                        // MonitorGroupThread.ExistingMonitorGroup on its StoreParameters. The
                        // thread is started after the entry is added, so the entry is already in
                        // the dictionary when the thread begins.
                        Thread thread = new Thread(new MonitorGroupThread().ExistingMonitorGroup);
                        thread.Start(storeParameters);
                    }
                }
            }
        }
        /// <summary>
        /// setVersion
        /// 
        /// Sets the monitorgroup in question to a specific version. The monitorgroup with monitor and copy to that version
        /// </summary>
        /// <param name="nameOfMonitorGroup"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public bool setVersion(String nameOfMonitorGroup, String version)
        {
            // call is assigned only inside the loop. The lookup below needs the named group to be
            // present, so whenever call is used the loop has run at least once.
            CalvaRaCallBack call = null;
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                // The channel of the current caller replaces the callback of every group, not just
                // the target group. Progress from any group then goes to the client that called
                // last.
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
                call = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            }
            TaskManager.callback = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            
            // An unknown name throws KeyNotFoundException. With IncludeExceptionDetailInFaults
            // set, WCF returns it to the client as a fault.
            StoreParameters storeParameters = monitorGroupDictionary[nameOfMonitorGroup];
            Errors errors = storeParameters.monitorGroup.changeToVersion(version);
            // A licence error always returns false. The client is asked to register only when Secu
            // also reports no valid licence.
            if (errors == Errors.LicenseError)
            {
                if (!Secu.CheckLicense())
                {
                    call.PleaseRegister();
                }
                return false;
            }
            if (errors == Errors.None)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// NewMonitorGroup
        /// 
        /// Adds a totaly new monitorgroup
        /// 
        /// 
        /// </summary>
        /// <param name="nameOfMonitorGroup"></param>
        /// <param name="MonitorLocations"></param>
        /// <returns></returns>
        public String NewMonitorGroup(String nameOfMonitorGroup, IList<string> MonitorLocations , Options filter)
        {
            // Registering the name first makes ready() answer WORKING while the checks and setup
            // below run.
            lock(NewGroupWorking)
            {
                NewGroupWorking.Add(nameOfMonitorGroup);
            }
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            }
            TaskManager.callback = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            
            TaskGroup tg = TaskManager.NewTaskGroup("New Monitor Group");
            int taskNoFold = tg.AddTask("Setting up monitoring of " + nameOfMonitorGroup);
            // The null check comes first because IsGroupFolderName reads name.Length. A new group
            // needs a valid single-folder name that matches no existing group folder on disk.
            if(nameOfMonitorGroup != null && IsGroupFolderName(nameOfMonitorGroup) && !MonitorGroupExist(nameOfMonitorGroup) && !ZetaLongPaths.ZlpIOHelper.DirectoryExists(calvaraR + nameOfMonitorGroup))
            {
                // Removes common error
                FixMoniGr fixl = IdentifyDoubleMon(MonitorLocations);
                // if something special was done. anounce it
                if (fixl.stringsRemoved.Count > 0 || fixl.DoubleMon.Count > 0)
                {
                    // Changes are reported to the client as their own task group. Every removed
                    // location becomes a task with status FAILED, and the group itself is marked
                    // FAILED.
                    TaskGroup changesGroup = TaskManager.NewTaskGroup("Made the following changes to the Monitor Groups");
                    if (fixl.DoubleMon.Count > 0)
                    {
                        foreach (KeyValuePair<string, List<string>> kv in fixl.DoubleMon)
                        {
                            // Builds a space-separated list of the containing locations. For
                            // "C:\a\b" inside "C:\a" the task reads "Removed C:\a\b" with detail
                            // "Allready included by: C:\a ".
                            string line = "";
                            foreach (string includedBy in kv.Value)
                            {
                                line += includedBy + " ";
                            }
                            int taskNo = changesGroup.AddTask("Removed " + kv.Key, "", -1, "Allready included by: " + line);
                            changesGroup.UpDateTask(taskNo, Task.STATUS, Task.FAILED);
                        }
                    }
                    if (fixl.stringsRemoved.Count > 0)
                    {
                        foreach (string one in fixl.stringsRemoved)
                        {
                            // One task per location that appeared more than once; only the extra
                            // copies were removed.
                            int taskNo = changesGroup.AddTask(one + " was added multiple tiles", "", -1, "Removed extras");
                            changesGroup.UpDateTask(taskNo, Task.STATUS, Task.FAILED);
                        }
                    }
                    changesGroup.Status = TaskGroup.FAILED;
                }
                // Uses fixl.FinStr, the cleaned list, not the MonitorLocations the client sent.
                StoreParameters storeParameters = AddMonitorGroup(nameOfMonitorGroup, fixl.FinStr); // add the monitorGroup with the new store parameters
                // The dictionary is written under the NewGroupWorking lock, the same lock
                // DeleteNewMonitorGroup holds when it swaps in a new dictionary. The indexer
                // overwrites any entry already held under this name.
                lock (NewGroupWorking)
                {
                    monitorGroupDictionary[nameOfMonitorGroup] = storeParameters;
                }

                // The worker receives the task group number and the task number in taskNumbers[0]
                // and [1], so it can update this client-visible task. It also receives the store
                // parameters in Objects[0] and the filter options in fil.
                Thread thread = new Thread(new MonitorGroupThread().NewMonitorGroup);
                TaskPlusObject taskPlusOb = new TaskPlusObject();
                taskPlusOb.taskNumbers = new int[2];
                taskPlusOb.taskNumbers[0] = tg.Number;
                taskPlusOb.taskNumbers[1] = taskNoFold;
                taskPlusOb.Objects = new object[1];
                // Gives the worker a reference back to this service through the FolderTackContract
                // interface.
                storeParameters.FolderTr = this;
                taskPlusOb.Objects[0] = storeParameters;
                taskPlusOb.fil = filter;
                thread.Start(taskPlusOb);
            }
            else if (MonitorGroupExist(nameOfMonitorGroup) || (nameOfMonitorGroup != null && IsGroupFolderName(nameOfMonitorGroup) && ZetaLongPaths.ZlpIOHelper.DirectoryExists(calvaraR + nameOfMonitorGroup)))
            {
                tg.UpDateTask(taskNoFold, Task.ERROR, "The name " + nameOfMonitorGroup + " is allready in use");
                tg.UpDateTask(taskNoFold, Task.STATUS, Task.FAILED);
                tg.Status = TaskGroup.FAILED;
            }
            else if (nameOfMonitorGroup != null)
            {
                // A non-null name that fails IsGroupFolderName, for example one containing a
                // directory separator, ends here.
                tg.UpDateTask(taskNoFold, Task.ERROR, "The name " + nameOfMonitorGroup + " cannot be used as a folder name");
                tg.UpDateTask(taskNoFold, Task.STATUS, Task.FAILED);
                tg.Status = TaskGroup.FAILED;
            }
            else
            {
                tg.UpDateTask(taskNoFold, Task.ERROR, "No name sent");
                tg.UpDateTask(taskNoFold, Task.STATUS, Task.FAILED);
                tg.Status = TaskGroup.FAILED;
            }
            // Only the three error branches set FAILED on tg in this method. Then the name is
            // released and null signals that no group was created.
            if (tg.Status == TaskGroup.FAILED)
            {
                lock (NewGroupWorking)
                {
                    NewGroupWorking.Remove(nameOfMonitorGroup);
                }
                return null;
            }
            // On success the name leaves NewGroupWorking as soon as the worker thread has started.
            // From then on ready() reports WORKING only until monitorGroup.isReady() can be called
            // and returns true.
            lock (NewGroupWorking)
            {
                NewGroupWorking.Remove(nameOfMonitorGroup);
            }
            return nameOfMonitorGroup;
        }
        /// <summary>
        /// IsGroupFolderName
        /// 
        /// Whether the name can be used as a single folder directly below the root folder.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool IsGroupFolderName(string name)
        {
            // Rejects "", "." and "..", and any name that contains a character listed by
            // Path.GetInvalidFileNameChars, such as '/'. An accepted name is therefore a single
            // folder directly below calvaraR.
            return name.Length > 0 && name != "." && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
        /// <summary>
        /// IdentifyDoubleMon
        /// 
        /// Identifies non optimal monitor locations.
        /// </summary>
        /// <param name="omoni"></param>
        /// <returns></returns>
        public FixMoniGr IdentifyDoubleMon(IList<string> omoni)
        {
            // Works on a copy, so the caller's list is never modified.
            List<string> fixeMoni = new List<string>(omoni);
            FixMoniGr fix = new FixMoniGr();


            // identify exact doubles
            Dictionary<string, int> extraCopies = new Dictionary<string, int>();
            List<string> removed = new List<string>();
            foreach (string location in fixeMoni)
            {
                if (!extraCopies.ContainsKey(location))
                {
                    // Counting starts at -1, so after the loop each value is the number of extra
                    // copies. A location seen once gets 0, and one seen three times gets 2.
                    extraCopies[location] = -1;
                }
                extraCopies[location]++;
            }
            foreach (KeyValuePair<string, int> repeated in extraCopies)
            {
                // List.Remove drops the first occurrence on each pass, so the copy that survives
                // is the last occurrence. For ["x","y","x"] the result is ["y","x"].
                for (int u = 0; u < repeated.Value; u++)
                {
                    fixeMoni.Remove(repeated.Key);
                    // Each duplicated location is recorded once in removed, however many copies it
                    // had.
                    if(!removed.Contains(repeated.Key))
                    {
                        removed.Add(repeated.Key);
                    }
                }
            }

            fix.stringsRemoved = removed;

            {
            // identfy Doubles

            Dictionary<string, List<string>> doubles = new Dictionary<string, List<string>>();

            // Every remaining location is compared with every other one, so the work grows with
            // the square of the count.
            foreach (string one in fixeMoni)
            {
                string oneAsFolder = one;
                // A separator is appended before the prefix test so that "C:\ab" is not seen as
                // inside "C:\a". Only "C:\a\..." matches the test prefix "C:\a\".
                if (!oneAsFolder.EndsWith(Path.DirectorySeparatorChar + ""))
                {
                    oneAsFolder = oneAsFolder + Path.DirectorySeparatorChar;
                }

                foreach (string two in fixeMoni)
                {
                    // Trace with '\' as separator: input ["C:\a","C:\a","C:\a\b","C:\c"] loses one
                    // "C:\a" above. Here "C:\a\b\" starts with "C:\a\", so doubles["C:\a\b"] =
                    // ["C:\a"].
                    if (oneAsFolder.StartsWith(two.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar) && !one.Equals(two))
                    {
                        if (!doubles.ContainsKey(one))
                            doubles[one] = new List<string>();
                        doubles[one].Add(two);
                    }
                }
            }
            // Nested locations are removed only after the full scan, so removals never change the
            // pairs being compared. In the trace, FinStr ends as ["C:\a","C:\c"].
            foreach (KeyValuePair<string, List<string>> d in doubles)
            {
                fixeMoni.Remove(d.Key);
            }
            fix.DoubleMon = doubles;
            fix.FinStr = fixeMoni;
            return fix;
            }
        }

        /// <summary>
        /// DeleteNewMonitorGroup
        /// 
        /// Deletes a monitorgroup in mid-creating. It will break the creating process in it's tracks.
        /// </summary>
        /// <param name="nameOfMonitorGroup"></param>
        public void DeleteNewMonitorGroup(String nameOfMonitorGroup)
        {
            // Builds a copy without the name and replaces the field, instead of removing in place.
            // Code that is enumerating the old dictionary keeps a dictionary that does not change.
            lock (NewGroupWorking)
            {
                Dictionary<string, StoreParameters> groups = new Dictionary<string, StoreParameters>(monitorGroupDictionary);
                // Removing a name that is not present does nothing, so calling this twice or with
                // an unknown name is harmless.
                groups.Remove(nameOfMonitorGroup);
                monitorGroupDictionary = groups;
            }
        }

        /// <summary>
        /// ready
        /// 
        /// wheter the callee can continue it's progress. if not it idles and some other call will wake it up
        /// and the client kan continiue.
        /// 
        /// returns READY when the call can continue
        /// returns WORKING if it is still working.
        /// </summary>
        /// <param name="nameOfMonitorGroup"></param>
        /// <returns></returns>
        public ReadyStates ready(String nameOfMonitorGroup)
        {
            // A group still in creation answers WORKING before the dictionary is consulted, even
            // if an entry already exists.
            lock (NewGroupWorking)
            {
                if (NewGroupWorking.Contains(nameOfMonitorGroup))
                {
                    return ReadyStates.WORKING;
                }
            }
            StoreParameters storeParameters;
            if (monitorGroupDictionary.TryGetValue(nameOfMonitorGroup, out storeParameters))
            {
                bool r = false;

                // A null entry is treated as still in progress.
                if (storeParameters == null)
                {
                    return ReadyStates.WORKING;
                }
                // Any exception from isReady, including one raised because monitorGroup is not set
                // yet, counts as still working instead of failing the call.
                try
                {
                    r = storeParameters.monitorGroup.isReady();
                }
                catch (Exception)
                {
                    return ReadyStates.WORKING;
                }
                if (r)
                {
                    return ReadyStates.READY;
                }
                return ReadyStates.WORKING;
            }
            // FAILED only when the name is neither being created nor in the dictionary, for
            // example after a deletion or a rejected NewMonitorGroup.
            return ReadyStates.FAILED;
        }

        /// <summary>
        /// erpdfi1
        /// 
        /// Closes down CalvaRa WCF
        /// </summary>
        public void erpdfi1()
        {
            // Environment.Exit ends the whole hosting process, including every monitor group
            // thread, not just this service instance.
            Environment.Exit(0);
        }

        /// <summary>
        /// Returns the version list from the group's monitorGroup. An unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        public List<string> GetMonitorGroupVersions(string nameOfMonitorGroup)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                // The static TaskManager.callback is set inside the loop. With no groups it keeps
                // the value stored by an earlier call.
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
                TaskManager.callback = monitorGroup.callBa;
            }
            return monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.GetMonitorGroupVersions();
        }
        /// <summary>
        /// Only reads the stored DontMonitor flag; it changes nothing.
        /// </summary>
        public bool DontMonitor(String nameOfMonitorGroup)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            }
            TaskManager.callback = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            
            return monitorGroupDictionary[nameOfMonitorGroup].DontMonitor;
        }

        /// <summary>
        /// Stops monitoring for the named group through its monitorGroup. An unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        public void StopMonitoringGroup(String nameOfMonitorGroup)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            }
            TaskManager.callback = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            
            monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.StopMonitoringGroup();
        }

        /// <summary>
        /// Restarts monitoring for the named group through its monitorGroup. An unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        public void RestartMonitoringGroup(String nameOfMonitorGroup)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            }
            TaskManager.callback = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            
            monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.RestartMonitorGroup();
        }

        /// <summary>
        /// Returns at once. HandleDelete does the work on its own thread and reports failures only
        /// through a task group.
        /// </summary>
        public void DeleteMonitoringGroup(String nameOfMonitorGroup)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
                TaskManager.callback = monitorGroup.callBa;
            }
            // starts a thread to handle delete process.

            Thread t = new Thread(HandleDelete);
            // Thread.Start passes the name as an object; HandleDelete checks its type before using
            // it.
            t.Start(nameOfMonitorGroup);
        }
        void HandleDelete(Object nameOfMonitor)
        {
            // Anything other than a string is ignored.
            if(nameOfMonitor is string)
            {
            // Existence is checked on disk. A name with a dictionary entry but no folder is not
            // deleted, and a folder with no dictionary entry makes the indexer below throw.
            if (MonitorGroupExist((string)nameOfMonitor))
            {

                String nameOfMonitorGroup = (String)nameOfMonitor;
                 
                
                // The group's own deletion runs first, while its entry is still in the dictionary.
                // Entries whose monitorGroup was never set are skipped.
                if (monitorGroupDictionary[nameOfMonitorGroup].monitorGroup != null)
                {
                    monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.DeleteMonitoringGroup();
                }
                // The entry is removed before the folder is deleted, so ready() reports FAILED for
                // this name from here on.
                DeleteNewMonitorGroup(nameOfMonitorGroup);
                // String concatenation with the object gives the same path as using
                // nameOfMonitorGroup.
                String locationOfName = calvaraR + nameOfMonitor;
                try
                {
                    // The whole group folder is deleted recursively. A failure is reported as a
                    // failed task group that carries the full exception text, but the dictionary
                    // entry stays removed.
                    ZetaLongPaths.ZlpIOHelper.DeleteDirectory(locationOfName,true);
                }
                catch (Exception e)
                {
                    TaskGroup tg = TaskManager.NewTaskGroup("Deleting " + nameOfMonitor);
                    int taskNo = tg.AddTask("Deleting history files", "", -1, e.ToString());
                    tg.UpDateTask(taskNo, Task.STATUS, Task.FAILED);
                    tg.Status = TaskGroup.FAILED;
                }
            }
            }
        }

        /// <summary>
        /// The three arguments are packed into one object because a thread start method accepts
        /// only a single parameter. SetUserVersion and UseFolderUnit pack theirs the same way.
        /// </summary>
        public void SetFreeTextForVersion(String nameOfMonitorGroup, String VersionName, String FreeText)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            }
            TaskManager.callback = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();

            SetTextI setText = new SetTextI();
            setText.FreeText = FreeText;
            setText.nameOfMonitorGroup = nameOfMonitorGroup;
            setText.VersionName = VersionName;
            Thread t = new Thread(HandleSetText);
            t.Start(setText);
        }
        void HandleSetText(object setTectO)
        {
            // Runs on the worker thread. An unknown group name throws here, on that thread, not
            // back to the client.
            SetTextI se = (SetTextI)setTectO;
            monitorGroupDictionary[se.nameOfMonitorGroup].monitorGroup.AddFreeTextToVersion(se.VersionName, se.FreeText);
        }

        /// <summary>
        /// Returns the free text stored for that version of the named group. An unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        public String GetFreeTextForVersion(String nameOfMonitorGroup, String VersionName)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
                TaskManager.callback = monitorGroup.callBa;
            }
            return monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.GetFreeTextOfVersion(VersionName);
        }

        /// <summary>
        /// Leaves callBa and TaskManager.callback as they are, so progress goes to whichever client
        /// channel was stored last.
        /// </summary>
        public void AddUserVersionForVersion(String nameOfMonitorGroup, String VersionName, List<string> UserVersions, bool lastUserVersMo)
        {
            monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.AddUserVersion(VersionName, UserVersions, lastUserVersMo);
        }

        /// <summary>
        /// Returns at once; HandleSetU applies the whole UserVersionSet on a new thread.
        /// </summary>
        public void SetUserVersion(String nameOfMonitorGroup, String VersionName, UserVersionSet set)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            }
            TaskManager.callback = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            UserHanSet s = new UserHanSet();
            s.nameOfMonitorGroup = nameOfMonitorGroup;
            s.VersionName = VersionName;
            s.set = set;
            Thread t = new Thread(HandleSetU);
            t.Start(s);
        }
        /// <summary>
        /// Runs four steps in a fixed order on the worker thread. First AddUserVersion is added,
        /// with lastUserVersMo false.
        /// </summary>
        void HandleSetU(object UserHanSetO)
        {
            UserHanSet s = (UserHanSet)UserHanSetO;
            String nameOfMonitorGroup = s.nameOfMonitorGroup;
            String VersionName = s.VersionName;
            UserVersionSet set = s.set;
            AddUserVersionForVersion(nameOfMonitorGroup, VersionName, set.AddUserVersion,false);
            // Next LastUserVersions is stopped, with ExcludeNow and lastUserVersMo both false.
            // Then each RemoveStop entry has its stop removed, and finally RemoveUserVersions is
            // stopped, with both flags true.
            StopUserVersion(nameOfMonitorGroup, set.LastUserVersions, VersionName, false, false);
            foreach (string f in set.RemoveStop)
            {
                RemoveStopUserVersion(nameOfMonitorGroup, f, VersionName);
            }
            StopUserVersion(nameOfMonitorGroup, set.RemoveUserVersions, VersionName, true, true);
        }



        /// <summary>
        /// Returns the user versions stored for that version of the named group. An unknown name
        /// throws KeyNotFoundException.
        /// </summary>
        public List<string> GetUserVersionForVersion(String nameOfMonitorGroup, String VersionName)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
                TaskManager.callback = monitorGroup.callBa;
            }
            return monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.GetUserVersionForVersion(VersionName);
        }

        /// <summary>
        /// Returns the stored location list directly, without asking monitorGroup.
        /// </summary>
        public IList<string> GetLocationsInMonitorGroup(string nameOfMonitorGroup)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
                TaskManager.callback = monitorGroup.callBa;
            }
            return monitorGroupDictionary[nameOfMonitorGroup].MonitorLocations;
        }

        /// <summary>
        /// Returns the named group's current version from its monitorGroup.
        /// </summary>
        public String GetCurrentVersion(String nameOfMonitorGroup)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            }
            TaskManager.callback = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();

            // Unlike most operations here, an unknown or null name returns null instead of
            // throwing.
            if (nameOfMonitorGroup != null && monitorGroupDictionary.ContainsKey(nameOfMonitorGroup))
            {
                return monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.getCurrentVersion();
            }
            return null;
        }

        /// <summary>
        /// Stores the value under key for that version of the named group. An unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        public void SetProgramInfoForVersion(String nameOfMonitorGroup, String version, String key, String value)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
                TaskManager.callback = monitorGroup.callBa;
            }
            monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.SetProgramInfoForVersion(version, key, value);
        }
        /// <summary>
        /// Returns the value stored under key for that version of the named group. An unknown name
        /// throws KeyNotFoundException.
        /// </summary>
        public String GetProgramInfoForVersion(String nameOfMonitorGroup, String version, String key)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
                TaskManager.callback = monitorGroup.callBa;
            }
            return monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.GetProgramInfoForVersion(version, key);
        }


        /// <summary>
        /// Returns the names of all groups held in the dictionary.
        /// </summary>
        public String[] GetListOfMonitorGroup()
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
                TaskManager.callback = monitorGroup.callBa;
            }
            // The keys are copied into a new array, so the caller gets a snapshot. It includes
            // error-only entries from ReadExistingGroup.
            String[] names = new String[monitorGroupDictionary.Keys.Count];
            monitorGroupDictionary.Keys.CopyTo(names, 0);

            return names;
        }
        /// <summary>
        /// Sets only TaskManager.callback; no group callback changes here.
        /// </summary>
        public List<MonitorGroupInfo> GetAllMonitorGroupInfo()
        {
            TaskManager.callback = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();

            List<MonitorGroupInfo> mgiL = new List<MonitorGroupInfo>();
            foreach (KeyValuePair<string, StoreParameters> entry in monitorGroupDictionary)
            {
                MonitorGroupInfo mgi = new MonitorGroupInfo();

                mgi.name = entry.Key;
                mgi.Loca = entry.Value.MonitorLocations;
                // monitoring is the inverse of the stored DontMonitor flag, and error copies the
                // flag set when the group was loaded.
                mgi.monitoring = !entry.Value.DontMonitor;
                mgi.error = entry.Value.Error;
                mgiL.Add(mgi);
            }
            return mgiL;
        }
        /// <summary>
        /// Returns the full version details from the named group's monitorGroup. An unknown name
        /// throws KeyNotFoundException.
        /// </summary>
        public List<VersionInfo> GetFullMonitorGroupVer(String nameOfMonitorGroup)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            }
            TaskManager.callback = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            return monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.GetFullMonitorGroupVer();
        }

        /// <summary>
        /// Updates the group callbacks but not TaskManager.callback before passing the filter
        /// change on.
        /// </summary>
        public void SetFilter(String nameOfMonitorGroup, FilterChangeOb filt)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            }
            monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.HandleFilter(filt);
        }
        /// <summary>
        /// Returns the named group's filters from its monitorGroup. An unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        public List<string> GetFilters(String nameOfMonitorGroup)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
                TaskManager.callback = monitorGroup.callBa;
            }
            return monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.GetFilters();
        }

        /// <summary>
        /// Returns the named group's user version list from its monitorGroup. An unknown name
        /// throws KeyNotFoundException.
        /// </summary>
        public List<String> UserVersionList(String nameOfMonitorGroup)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
                TaskManager.callback = monitorGroup.callBa;
            }
            return monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.UserVersionList();
        }

        /// <summary>
        /// Also called from HandleSetU on a worker thread. It touches no callback.
        /// </summary>
        public void StopUserVersion(String nameOfMonitorGroup, List<String> UserVerNames, String version, bool ExcludeNow, bool lastUserVersMo)
        {
            monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.StopUserVersion(UserVerNames, version, ExcludeNow, lastUserVersMo);
        }

        /// <summary>
        /// Returns the folder units of that version from the named group's monitorGroup.
        /// </summary>
        public FolderUnit[] GetFolderUnit(String nameOfMonitorGroup, VersionInfo version)
        {
            CalvaRaCallBack call = null;
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            }
            TaskManager.callback = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            call = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();

            StoreParameters storeParameters = monitorGroupDictionary[nameOfMonitorGroup];
            FolderUnit[] folderUnit = storeParameters.monitorGroup.GetFolderUnit(version);
            // A null result is still returned to the client. The register request is sent only
            // when the licence check also fails.
            if (folderUnit == null && !Secu.CheckLicense())
            {
                call.PleaseRegister();
            }
            return folderUnit;
        }

        /// <summary>
        /// Returns at once. UseFU runs the work on a new thread and sends its register request
        /// through the group's callBa, not through a local channel.
        /// </summary>
        public void UseFolderUnit(String nameOfMonitorGroup, VersionInfo version, String VersionLocation)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            }
            TaskManager.callback = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            CalvaRaCallBack call = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            
            UsePack usep = new UsePack();
            usep.nameOfMonitorGroup = nameOfMonitorGroup;
            usep.version = version;
            usep.VersionLocation = VersionLocation;
            Thread t = new Thread(UseFU);
            t.Start(usep);
        }
        
        void UseFU(object Ouserinfo)
        {
            UsePack userinfo = (UsePack)Ouserinfo;
            // Runs on the worker thread. The callBa read below is whichever client channel the
            // most recent service call stored for this group.
            Errors errors = monitorGroupDictionary[userinfo.nameOfMonitorGroup].monitorGroup.UseFolderUnit(userinfo.version, userinfo.VersionLocation);
            // Both NULL and LicenseError lead to the licence check; other errors end silently.
            if (errors == Errors.NULL || errors == Errors.LicenseError)
            {
                if (!Secu.CheckLicense())
                {
                    monitorGroupDictionary[userinfo.nameOfMonitorGroup].callBa.PleaseRegister();
                }
            }
        }
        /// <summary>
        /// Runs synchronously and returns the group's error code to the client. NULL or
        /// LicenseError with a failed licence check also asks the client to register.
        /// </summary>
        public Errors CopyFolderUnit(String nameOfMonitorGroup, VersionInfo version, String VersionLocation, String CopyLocation)
        {
            CalvaRaCallBack call = null;
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            }
            TaskManager.callback = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            call = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            StoreParameters storeParameters = monitorGroupDictionary[nameOfMonitorGroup];
            Errors errors = monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.CopyFolderUnit(version, VersionLocation, CopyLocation);
            if (errors == Errors.NULL || errors == Errors.LicenseError)
            {
                if (!Secu.CheckLicense())
                {
                    call.PleaseRegister();
                }
            }
            return errors;
        }
        /// <summary>
        /// Copies the version to the given locations and returns the group's error code. Only NULL,
        /// not LicenseError, leads to the licence check here.
        /// </summary>
        public Errors CopyVersion(String nameOfMonitorGroup, String version, Dictionary<String, String> ToLocations)
        {
            CalvaRaCallBack call = null;
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
                call = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
                TaskManager.callback = monitorGroup.callBa;
            }
            StoreParameters storeParameters = monitorGroupDictionary[nameOfMonitorGroup];
            Errors errors = monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.CopyVersion(version, ToLocations);
            if(errors == Errors.NULL && !Secu.CheckLicense())
            {
                call.PleaseRegister();
            }
            return errors;
        }
        /// <summary>
        /// Passes the search text to the named group's monitorGroup and returns its results.
        /// </summary>
        public List<SearchResults> DoSearch(String nameOfMonitorGroup, String search)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
                TaskManager.callback = monitorGroup.callBa;
            }
            return monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.DoSearch(search);
        }

        /// <summary>
        /// Also called from HandleSetU for each RemoveStop entry.
        /// </summary>
        public void RemoveStopUserVersion(String nameOfMonitorGroup, String UserVerName, String version)
        {
            monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.RemoveStopUserVersion(UserVerName, version);
        }
        /// <summary>
        /// Passes the client's answer number on to TaskManager.Call.
        /// </summary>
        public void TaskAnswer(int TyeNumber)
        {
            TaskManager.Call(TyeNumber);
        }
        /// <summary>
        /// Passes the new options on to the named group's monitorGroup without touching any
        /// callback.
        /// </summary>
        public void OptionChanges(String nameOfMonitorGroup, global::CalvaRa.Types.Options o)
        {
            monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.OptionChanges(o);
        }

        /// <summary>
        /// Only stores the caller's callback channel in every group and in TaskManager, with no
        /// other effect.
        /// </summary>
        public void Test()
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            }
            TaskManager.callback = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            
        }
        /// <summary>
        /// The caller's callback is stored first, then the code is passed to Secu.
        /// </summary>
        public bool SetLicense(string code)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
                TaskManager.callback = monitorGroup.callBa;
            }
            // Returns Secu's result unchanged.
            return Secu.SetLicense(code);
        }
        /// <summary>
        /// Returns the program number from Secu unchanged.
        /// </summary>
        public string GetProgramNumber()
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
                TaskManager.callback = monitorGroup.callBa;
            }
            return Secu.ProgramNumber();
        }
        /// <summary>
        /// Returns Secu's licence check result unchanged.
        /// </summary>
        public bool CheckLicense()
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            }
            TaskManager.callback = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            
            return Secu.CheckLicense();
        }
        /// <summary>
        /// A new Information object is built on every call.
        /// </summary>
        public Information GetInfo()
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
                TaskManager.callback = monitorGroup.callBa;
            }
            return new Information();
        }
        /// <summary>
        /// Returns the named group's options from its monitorGroup.
        /// </summary>
        public global::CalvaRa.Types.Options GetOptions(String nameOfMonitorGroup)
        {
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            }
            CalvaRaCallBack call = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            TaskManager.callback = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();

            return monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.GetOption();
        }
        /// <summary>
        /// Returns the change instructions of that version and location from the named group's
        /// monitorGroup.
        /// </summary>
        public IList<ChangeInstruction> GetFolderUnitInfo(String nameOfMonitorGroup, VersionInfo version, String VersionLocation)
        {
            CalvaRaCallBack call = null;
            foreach (StoreParameters monitorGroup in monitorGroupDictionary.Values)
            {
                monitorGroup.callBa = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            }
            call = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            TaskManager.callback = OperationContext.Current.GetCallbackChannel<CalvaRaCallBack>();
            
            
            IList<ChangeInstruction> folderUnit = monitorGroupDictionary[nameOfMonitorGroup].monitorGroup.GetFolderUnitInfo(version, VersionLocation);
            if (folderUnit == null && !Secu.CheckLicense())
            {
                // Unlike GetFolderUnit, an exception from the client's PleaseRegister callback is
                // caught and ignored here, and the null result is still returned.
                try
                {
                    call.PleaseRegister();
                }
                catch (Exception)
                {
                }
            }
            return folderUnit;
        }
        /// <summary>
        /// Marks the task group with the given number COMPLETE. A non-int argument or an unknown
        /// number changes nothing.
        /// </summary>
        public void CallTask(Object ob)
        {
            if (ob is int)
            {
                TaskGroup tag = TaskManager.GetTaskGroup((int)ob);
                if (tag != null)
                {
                    tag.Status = TaskGroup.COMPLETE;
                }
            }
        }
        /// <summary>
        /// Result of IdentifyDoubleMon. stringsRemoved lists each location that had exact
        /// duplicates, and DoubleMon maps each dropped nested location to the locations that
        /// contain it. FinStr is the list that remains.
        /// </summary>
        public class FixMoniGr
        {
            public List<string> stringsRemoved;
            public Dictionary<string, List<string>> DoubleMon;
            public IList<string> FinStr;
        }
        /// <summary>
        /// Carries SetFreeTextForVersion's arguments to HandleSetText, because the thread start
        /// method accepts one object.
        /// </summary>
        class SetTextI
        {
            public String nameOfMonitorGroup;
            public String VersionName;
            public String FreeText;
        }
        /// <summary>
        /// Carries SetUserVersion's arguments to HandleSetU on the worker thread.
        /// </summary>
        class UserHanSet
        {
            public String nameOfMonitorGroup;
            public String VersionName;
            public UserVersionSet set;
        }

        /// <summary>
        /// Carries UseFolderUnit's arguments to UseFU on the worker thread.
        /// </summary>
        class UsePack
        {
            public String nameOfMonitorGroup;
            public VersionInfo version;
            public String VersionLocation;
        }

    }


}
