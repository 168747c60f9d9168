/*
 * Serves client requests against one monitored group of versioned folders by passing most calls
 * straight to the ExteroirRequestInformation it holds. The larger operations (copying a version
 * out, switching to a version, using or copying one folder unit) follow a common path: look up a
 * VersionInfo, get that version's FolderUnitList, work on the disk through ZlpIOHelper or
 * Util.Copy, and record progress in a TaskGroup from TaskManager. CopyVersion and changeToVersion
 * both hold the object returned by LockMonitorGroupChanges while they work, so they cannot run
 * against the group at the same time. changeToVersion also runs CanDoclDRACC before anything is
 * changed. Outcomes are reported as Errors values, or as a message string from the check.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.ServiceModel;
using System.Collections.Generic;
using CalvaRa;
using CalvaRa.Types;
using CalvaRa.Utilities;
using System.Runtime.CompilerServices;
using ZetaLongPaths;

namespace CalvaRa{
    public class ExteroirRequest{
        /// <summary>
        /// The only state in the class, set once by the constructor and read by every method; only
        /// isReady guards against it being null.
        /// </summary>
        ExteroirRequestInformation m_ERInfo;
        
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public ExteroirRequest(ExteroirRequestInformation erInfo){
            this.m_ERInfo = erInfo;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public Errors CopyVersion(string version, Dictionary<string,string> ToLocations){
            // Holding this lock keeps the copy from running while changeToVersion, which takes the
            // same lock, is changing the group.
            lock(m_ERInfo.LockMonitorGroupChanges()){
                TaskGroup tgTA = TaskManager.NewTaskGroup("Copy Version "+version);
                Errors ed = Errors.None;
                VersionInfo lv =  m_ERInfo.getVersionInfo(version, out ed);
                if(ed != Errors.None){
                    // Any error from the lookup is reported as VersionNotFound, whatever its
                    // actual kind.
                    return Errors.VersionNotFound;
                } 
                FolderUnitList listCopy = m_ERInfo.FolderUnitsInVersion(lv, out ed, false);
                if(listCopy == null){
                    // A licence error is reported to the caller as Errors.NULL; any other error
                    // from the listing is returned as it is.
                    if(ed == Errors.LicenseError){
                        return Errors.NULL;
                    }
                    return ed;
                }
                // Each unit is placed by the first ToLocations entry whose key is the unit's
                // external path or one of its parent directories; units that match no key are not
                // copied.
                foreach (FolderUnit fu in listCopy){
                    string fuEl = fu.externalLocation;
                    string extL = "";
                    string nLoc = "";
                    
                    foreach(KeyValuePair<string,string> kvp in ToLocations){
                        if((kvp.Key != null) && (kvp.Value != null)){
                            // Trimming the separator and adding exactly one back makes the key act
                            // as a directory prefix: "C:\a" and "C:\a\" both match "C:\a\b", but
                            // neither matches "C:\ab".
                            if(fuEl.Equals(kvp.Key) || fuEl.StartsWith(kvp.Key.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar)){
                                extL = kvp.Key;                            
                                nLoc = fuEl.Remove(0,extL.Length);
                                // The key's last path element is kept under the destination. With
                                // key "C:\data", value "D:\out" and unit "C:\data\sub\f.txt", the
                                // remainder is "\sub\f.txt" and the target is
                                // "D:\out\data\sub\f.txt".
                                nLoc = kvp.Value + Path.DirectorySeparatorChar + ZlpPathHelper.GetFileNameFromFilePath(kvp.Key) + nLoc;
                                // Folder units are only created; for files the parent directory is
                                // created first so that the copy has a place to write to.
                                if(fu.type == FolderUnit.IS_A_FOLDER){ //is Directory            
                                    int tID = tgTA.AddTask("Create "+nLoc,"Started",-1);
                                    try{
                                        ZlpIOHelper.CreateDirectory(nLoc);
                                        tgTA.UpDateTask(tID,Task.DETAIL,"Complete");
                                    } catch(Exception e){
                                        // A failure records the exception text and a FAILED status
                                        // on the task and the group, then stops the whole copy;
                                        // anything already created stays on disk.
                                        tgTA.UpDateTask(tID,Task.ERROR,e.ToString()); 
                                        tgTA.UpDateTask(tID,Task.STATUS,Task.FAILED);                                          
                                        tgTA.Status = TaskGroup.FAILED;
                                        return Errors.CopyError;
                                    }
                                } else {
                                    int tID = tgTA.AddTask("Create "+ZlpPathHelper.GetDirectoryNameFromFilePath(nLoc),"Started",-1);
                                    try{
                                        ZlpIOHelper.CreateDirectory(ZlpPathHelper.GetDirectoryNameFromFilePath(nLoc));
                                    } catch(Exception e){  
                                        tgTA.UpDateTask(tID,Task.ERROR,e.ToString()); 
                                        tgTA.UpDateTask(tID,Task.STATUS,Task.FAILED);                
                                        tgTA.Status = TaskGroup.FAILED;
                                        return Errors.CopyError;
                                    }
                                    tID = tgTA.AddTask("Write "+nLoc,"Started",0);
                                    // Util.Copy gets the group and task id so it can report
                                    // progress itself; a false result ends the copy with
                                    // CopyError.
                                    if(!Util.Copy(fu.internalLocation,nLoc,tgTA,tID)){
                                        tgTA.Status = TaskGroup.FAILED;
                                        return Errors.CopyError;
                                    }
                                }
                                // Later keys are not tried once one has matched, so the order of
                                // ToLocations decides between overlapping keys.
                                break;
                            }
                        }
                    }
                }
                // The group is marked COMPLETE only when every matched unit was created or copied
                // without an early return.
                tgTA.Status = TaskGroup.COMPLETE;
            }

            return Errors.None;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public Errors changeToVersion(string version){
            // Returns before any task group is made when the group is not being monitored.
            if(m_ERInfo.DontMonitor()) return Errors.NotMonitoring;

            System.Console.WriteLine("VERSION: "+version);
            Errors result;
            TaskGroup tgTA = TaskManager.NewTaskGroup("Using "+version);

            // This loop never runs more than once: if the group is not ready, it records a failed
            // check task and returns NotReadyToChange.
            while(!m_ERInfo.IsReadyToChangeVersion()){
                int id = tgTA.AddTask("Checking CalvaRa",null,-1,"CalvaRa not ready to change");
                tgTA.Status = TaskGroup.FAILED;
                return Errors.NotReadyToChange;
            }

            // Marks the start of the change before the lock is taken; VersionChangeEnding at the
            // end of the method closes it.
            m_ERInfo.VersionChangeStarting();

            lock(m_ERInfo.LockMonitorGroupChanges()){
                Util.debug("MonGrTh","");
                Util.debug("MonGrTh","Set");
                result = Errors.None;
                VersionInfo newV = m_ERInfo.getVersionInfo(version, out result);
                VersionInfo oldV = null;
                if(result == Errors.None){
                    oldV = m_ERInfo.getVersion();
                    // The group is switched to the new version before its folder units are read,
                    // and oldV is kept so the earlier version can be put back if listing or the
                    // check fails.
                    m_ERInfo.setVersion(newV,true);
                }
                if(result == Errors.None){
                    FolderUnitList newVerFolder = m_ERInfo.FolderUnitsInVersion(newV, out result, false);
                    Util.debug("MonGrTh","FolderUnit in Version"+version);
                    if(newVerFolder != null){
                        foreach(FolderUnit f in newVerFolder){
                            Util.debug("MonGrTh",f.externalLocation +" "+ f.internalLocation +" "+ f.id +" "+f.type);
                        }
                    }
                    Util.debug("MonGrTh","END FolderUnit in Version");

                    if(result == Errors.None){
                        FolderUnitList oldFolder = m_ERInfo.CurrentFolderUnit();

                        // Compares the units currently in place with those of the new version and
                        // groups the work into delete, rename, add and change instructions; the
                        // loops below only log these lists.
                        FolderUnitOperations.ChangeListDRAC clDRACC = FolderUnitOperations.changeToInstructions(oldFolder,newVerFolder);

                        Util.debug("MonGrTh","Changed DRAC");
                        Util.debug("MonGrTh","Begin Delete");
                        foreach(ChangeInstruction deleteChange in clDRACC.deleteChanges){
                            Util.debug("MonGrTh",deleteChange.change +" "+ deleteChange.folderUnit.externalLocation + " "+ deleteChange.folderUnit.internalLocation+ " "+ deleteChange.folderUnit.id);
                        }
                        Util.debug("MonGrTh","Begin Rename");
                        foreach(ChangeInstruction renameChange in clDRACC.renameChanges){
                            Util.debug("MonGrTh",renameChange.change +" To "+ renameChange.folderUnit.externalLocation + " From "+ renameChange.folderUnit.oldLocation +" "+ renameChange.folderUnit.id);
                        }
                        Util.debug("MonGrTh","Begin Add");
                        foreach(ChangeInstruction addChange in clDRACC.addChanges){
                            Util.debug("MonGrTh",addChange.change +" "+ addChange.folderUnit.externalLocation + " "+ addChange.folderUnit.internalLocation +" "+ addChange.folderUnit.id);
                        }
                        Util.debug("MonGrTh","Begin Change");
                        foreach(ChangeInstruction changeChange in clDRACC.changeChanges){
                            Util.debug("MonGrTh",changeChange.change +" "+ changeChange.folderUnit.externalLocation + " "+ changeChange.folderUnit.internalLocation +" "+ changeChange.folderUnit.id);
                        }
                        Util.debug("MonGrTh","End Changed DRAC");

                        // The check runs before anything on disk is touched; a null message means
                        // no target conflicts, so the changes can go ahead.
                        string msgCanDoclDRACC = CanDoclDRACC(clDRACC);
                        if(msgCanDoclDRACC == null){
                            // performChanges applies the instructions against the old unit list
                            // and reports through the task group, and what it returns is stored
                            // with setNeededChanges.
                            m_ERInfo.setNeededChanges(m_ERInfo.performChanges(clDRACC,oldFolder,tgTA));
                        } else {
                            tgTA.AddTask("Can not perform requested action",@"",-1,msgCanDoclDRACC);
                            tgTA.Status = TaskGroup.FAILED;

                            m_ERInfo.setVersion(oldV,true);
                            return Errors.CantPerformUserAction;
                        }
                    } else {
                        // The earlier version is restored, but the error stays in result; a
                        // licence error is reported near the end, and other errors reach the end,
                        // which sets COMPLETE and returns the error.
                        m_ERInfo.setVersion(oldV,true);
                    }   
                } else{
                    tgTA.AddTask("Using "+version,"",-1,"Version "+version+" not found");
                    tgTA.Status = TaskGroup.FAILED;

                    return result;
                }
            }

            // After the lock is released, this polls every 100 ms until the group reports it is
            // ready again, then ends the change.
            while(!m_ERInfo.IsReadyToChangeVersion()){
                System.Threading.Thread.Sleep(100);
            }

            m_ERInfo.VersionChangeEnding();
            System.Console.WriteLine("END VERSION: "+version);

            if(result == Errors.LicenseError) {
                tgTA.AddTask("Using "+version,"",-1,"Failed because of License error");
                tgTA.Status = -1;
                return Errors.LicenseError;
            }

            tgTA.Status = TaskGroup.COMPLETE;

            return result;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public string CanDoclDRACC(FolderUnitOperations.ChangeListDRAC clDRACC){
            string parentDir;
            bool foundCh;
            foreach(ChangeInstruction cl in clDRACC.renameChanges){
                parentDir = ZlpPathHelper.GetDirectoryNameFromFilePath(cl.externalLocation);
                // ListStartsWith checks whether the path begins with one of the monitored
                // locations, so a target in or below a monitored location is not checked here.
                if(ListStartsWith(m_ERInfo.MonitorLocations,parentDir+Path.DirectorySeparatorChar)) continue;
                if(ZlpIOHelper.DirectoryExists(cl.externalLocation) || ZlpIOHelper.FileExists(cl.externalLocation)){
                    foundCh = false;
                    foreach(ChangeInstruction clD in clDRACC.renameChanges){                        
                        // A rename whose old location is this path will clear it, so the existing
                        // file or folder does not count as a conflict.
                        if(clD.folderUnit.oldLocation.Equals(cl.externalLocation)){
                            foundCh = true;
                            break;
                        }
                    }
                    if(!foundCh){
                        foreach(ChangeInstruction clD in clDRACC.deleteChanges){
                            if(clD.externalLocation.Equals(cl.externalLocation)){
                                foundCh = true;
                                break;
                            }
                        }
                    }
                    if(!foundCh){
                        return "Can not perform because "+cl.externalLocation+" allready exist";
                    }
                }
            }
            // Added units are checked in the same way as rename targets, against the same renames
            // and deletes.
            foreach(ChangeInstruction cl in clDRACC.addChanges){
                parentDir = ZlpPathHelper.GetDirectoryNameFromFilePath(cl.externalLocation);
                if(ListStartsWith(m_ERInfo.MonitorLocations,parentDir+Path.DirectorySeparatorChar)) continue;
                if(ZlpIOHelper.DirectoryExists(cl.externalLocation) || ZlpIOHelper.FileExists(cl.externalLocation)){
                    foundCh = false;
                    foreach(ChangeInstruction clD in clDRACC.renameChanges){
                        if(clD.folderUnit.oldLocation.Equals(cl.externalLocation)){
                            foundCh = true;
                            break;
                        }
                    }
                    if(!foundCh){
                        foreach(ChangeInstruction clD in clDRACC.deleteChanges){
                            if(clD.externalLocation.Equals(cl.externalLocation)){
                                foundCh = true;
                                break;
                            }
                        }
                    }
                    if(!foundCh){
                        return "Can not perform because "+cl.externalLocation+" allready exist";
                    }
                }
            }
            return null;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void HandleFilter(FilterChangeOb filter){
            // Starts a new thread on the object overload below and returns at once; the caller
            // gets no result from it and does not see any exception it throws.
            new System.Threading.Thread(this.HandleFilter).Start(filter);
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public List<string> GetFilters(){
            return this.m_ERInfo.GetFilters();
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void HandleFilter(object filterO){
            FilterChangeOb filter = (FilterChangeOb) filterO;
            m_ERInfo.HandleFilter(filter);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void StopMonitoringGroup(){
            m_ERInfo.StopMonitoringGroup();
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void RestartMonitorGroup(){
            m_ERInfo.RestartMonitoringGroup();
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void DeleteMonitoringGroup(){
            m_ERInfo.DeleteMonitoringGroup();
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public bool ListStartsWith(IList<string> list, string startsWith){
            foreach(string s in list){
                if(startsWith.StartsWith(s)){
                    return true;
                }
            }
            return false;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public string getCurrentVersion(){
            string res = m_ERInfo.getCurrentVersion();
            Util.debug("ExtRe", "Version Request: "+ res );
            return res;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public bool isReady(){
            // The only method here that copes with the information object being null.
            if(m_ERInfo == null) return false;
            return(m_ERInfo.isReady());
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public List<string> GetMonitorGroupVersions(){
            return m_ERInfo.GetMonitorGroupVersions();
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public List<VersionInfo> GetFullMonitorGroupVer(){
            return this.m_ERInfo.GetFullMonitorGroupVer();
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void AddFreeTextToVersion(string VersionName, string FreeText){
            // The VersionInfo only carries the name and text to WriteVersionFreeText; none of its
            // other fields are set here.
            VersionInfo vi = new VersionInfo();
            vi.versionName = VersionName;
            vi.freeText = FreeText;
            m_ERInfo.WriteVersionFreeText(vi);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public string GetFreeTextOfVersion(string VersionName){
            return this.m_ERInfo.GetVersionFreeText(VersionName);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public FolderUnitList getCurrentVersionInfo(){
            return m_ERInfo.CurrentFolderUnit();
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void AddUserVersion(string StartVersion, List<string> UserVersionName, bool lastUserVersMo){
            this.m_ERInfo.AddUserVersion(StartVersion,UserVersionName,lastUserVersMo);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public List<string> GetUserVersionForVersion(string VersionName){
            return this.m_ERInfo.GetUserVersionForVersion(VersionName);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void SetProgramInfoForVersion(string version, string key, string value){
            // The version's whole dictionary is read, changed and written back: the key's value is
            // replaced, and a missing dictionary becomes a new one holding only this key.
            Dictionary<string,string> prgInfo =  this.m_ERInfo.GetProgramInfoForVersion(version);
            if(prgInfo == null) prgInfo = new Dictionary<string,string>();
            prgInfo[key] = value;
            this.m_ERInfo.SetProgramInfoForVersion(prgInfo,version);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void StopUserVersion(List<string> UserVerNames, string version, bool ExcludeNow, bool lastUserVersMo){
            // Each name is stopped in turn; SendInformation is called when the list is empty or
            // when lastUserVersMo is true. A null list throws.
            foreach(string verName in UserVerNames){
                this.m_ERInfo.StopUserVersion(verName,version,ExcludeNow,lastUserVersMo);
            }
            if(UserVerNames.Count == 0 || lastUserVersMo){
                this.m_ERInfo.SendInformation();
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public List<string> UserVersionList(){
            return this.m_ERInfo.UserVersionList();
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void RemoveStopUserVersion(string UserVerName, string version){
            this.m_ERInfo.RemoveStopUserVersion(UserVerName,version);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public string GetProgramInfoForVersion(string version, string key){
            // Gives null when the version has no program info or the key is not present.
            string data = null;
            Dictionary<string,string> prgInfo =  this.m_ERInfo.GetProgramInfoForVersion(version);
            if(prgInfo != null){
                prgInfo.TryGetValue(key,out data);
            }
            return data;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public FolderUnit[] GetFolderUnit(VersionInfo version){
            Errors result;
            // Passes true as the third argument, unlike the copy and use paths, which pass false;
            // any error is dropped and null is returned.
            FolderUnitList oldVerFolder = m_ERInfo.FolderUnitsInVersion(version, out result, true);
            if(oldVerFolder != null){
                return oldVerFolder.GetFolderUnit();
            }
            return null;
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public Errors UseFolderUnit(VersionInfo version, string VersionLocation){
            Errors ed;
            FolderUnitList list = m_ERInfo.FolderUnitsInVersion(version, out ed, false);
            if(list != null){
                // The unit is found by its external path and stamped with the current time before
                // it is handed to UseFolderUnit.
                FolderUnit fU = list.FolderUnitFromExLocation(VersionLocation);
                if(fU!=null){
                    fU.time = DateTime.Now;
                    m_ERInfo.UseFolderUnit(fU,list);
                } else {
                    return Errors.FileNotFound;
                }
            } else {
                if(ed == Errors.LicenseError){
                    return ed;
                }
                return Errors.VersionNotFound;
            }

            // When a unit was used, this returns whatever error the listing reported along with
            // its list, normally None.
            return ed;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public Errors CopyFolderUnit(VersionInfo version, string VersionLocation, string CopyLocation){
            Errors ed;
            FolderUnitList list = m_ERInfo.FolderUnitsInVersion(version, out ed, false);
            if(list != null){
                FolderUnit fU = list.FolderUnitFromExLocation(VersionLocation);
                // The unit's stored copy must exist as a file, and the destination's directory
                // must exist, or LocationNotFound is returned. When no unit was found, the first
                // check is skipped and the result comes from the branches below.
                if(fU != null && !ZlpIOHelper.FileExists(fU.internalLocation)){
                    return Errors.LocationNotFound;
                }
                if(!ZlpIOHelper.DirectoryExists(ZlpPathHelper.GetDirectoryNameFromFilePath(CopyLocation))){
                    return Errors.LocationNotFound;
                }
                if(fU!=null){                    
                    try{
                        TaskGroup tg = TaskManager.NewTaskGroup("Make copy of version "+version.VersionName+"'s "+VersionLocation);
                        tg.Status = TaskGroup.WORKING;
                        int taskID = tg.AddTask("Copy "+version.VersionName+"'s "+VersionLocation+" to "+CopyLocation,"Started",0);
                        // Util.Copy's return value is not read; a failed copy is noticed only
                        // through the group's status.
                        Util.Copy(fU.internalLocation,CopyLocation,tg,taskID);
                        if(tg.Status == TaskGroup.FAILED){
                            return Errors.CopyError;
                        }
                        tg.UpDateTask(taskID,Task.DETAIL,"Complete");
                        tg.Status = TaskGroup.COMPLETE;
                        return Errors.None;
                    } catch(Exception){
                        return Errors.FileNotFound;
                    }
                } else {
                    if(ed == Errors.LicenseError){
                        return Errors.NULL;
                    }
                    return Errors.FileNotFound;
                }
            } else {
                if(ed == Errors.LicenseError){
                    return ed;
                }
                return Errors.VersionNotFound;
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public List<SearchResults> DoSearch(string search){
            // Runs one search, then for each version of the group collects the external paths of
            // hits whose VersData contains that version's name. Versions with no hits are left out
            // of the result.
            List<SearchResults> searchRes = new List<SearchResults>();
            List<SearchIndexer.SearchResultData> found = m_ERInfo.Search(search);
            foreach(string version in m_ERInfo.GetMonitorGroupVersions()){
                SearchResults res = new SearchResults();
                res.version = version;
                res.FileList = new List<string>();
                FolderUnitList list = null;
                foreach(SearchIndexer.SearchResultData data in found){
                    if(data.VersData.Contains(version)){
                        Errors ed;
                        // Each version's folder list is loaded at most once, and only if some hit
                        // belongs to that version.
                        if(list == null){
                            list = m_ERInfo.FolderUnitsInVersion(m_ERInfo.getVersionInfo(version, out ed), out ed, false);
                        }
                        if(list != null){
                            // The hit's id is cast to ulong to look up the unit, and the unit's
                            // external path is listed.
                            res.FileList.Add(list.FolderUnitFromID((ulong)data.id).externalLocation);
                        }
                    }
                }
                if(res.FileList.Count > 0){
                    searchRes.Add(res);
                }
            }

            return searchRes;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public IList<ChangeInstruction> GetFolderUnitInfo(VersionInfo version, string VersionLocation){ 
            Errors ed;
            FolderUnitList list = m_ERInfo.FolderUnitsInVersion(version, out ed, true);
            if(list != null){
                FolderUnit fU = list.FolderUnitFromExLocation(VersionLocation);
                if(fU!=null){
                    return m_ERInfo.GetFolderUnitInfo(fU);
                }
            }
            return null;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public Options GetOption(){
            return m_ERInfo.GetOptions();
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void OptionChanges(Options o){
            m_ERInfo.OptionChanges(o);
        }
    }
}
