using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using ZetaLongPaths;
using CalvaRa.Types;
using CalvaRa.Utilities;
using Microsoft.Win32;
using System.ServiceModel;
using System.Collections;

using System.Runtime.CompilerServices;
using CalvaRa.Security;
using System.Diagnostics ;
using System.Management ;

namespace CalvaRa
{
    public class MonitorGroupThread : MGChangeInformation , ExteroirRequestInformation , IFolderUnitInfo
    {
        //has all the parameter to write and read persits data
        private StoreParameters SP;	
        
        private CurrentStatusInfo csi;		

        private IList<string> MonitorGroupVersons;		

        private FolderUnitList CurFolderUnitList;

        public Queue <Object > ChangeEvents ;

        public List<Object > ChangeEventsSk ;

        // has all the options
        private MGProperties m_monirgroProp;

        OperationContext m_OperCon ;

        DateTime awef = new System.DateTime ( 1900 , 1 , 1 ) ;

        bool ready ;

        //used bu undomove
        DateTime oldCsiDate ;

        //used bu undomove
        string oldName;

        public static string stopVersion = "6";

        System.Diagnostics.Stopwatch st = new System.Diagnostics.Stopwatch ();

        private MonitorGroupChanges m_MGChanges;

        private ExteroirRequest m_ExteriorRe;

        private Object m_LockMonitorGroupChanges;

        private List<string> FolderChangeList;

        private UserVersion m_UserVersion;

        private Filter m_Filter;

        public MonitorGroupThread()
        {

        }

        //It has just beend create
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void NewMonitorGroup(object TaskPlusOb )
        {
            try
            {
                ready = false ;
                TaskPlusObject taskPlusOb = ( TaskPlusObject ) TaskPlusOb ;

                SP = (StoreParameters) taskPlusOb.Objects[0];

                //set up objects
                m_ExteriorRe = new ExteroirRequest(this);
                SP.monitorGroup = m_ExteriorRe;
                SP.Changes = new List<ChangeInstruction>();
                SP.LastFullWrite = new FolderUnitList();
                SP.SearchI = new SearchIndexer(SP.LocationOfIndex );
                csi = new CurrentStatusInfo();
                m_LockMonitorGroupChanges = new Object();
                m_Filter = new Filter();


                m_monirgroProp = new MGProperties();
                

                // add options from copy option
                Options options;
                if (taskPlusOb.fil != null)
                {
                    options = taskPlusOb.fil;
                    OptionChanges(options );
                }

                MonitorGroupVersons = new List<string>();
                CurFolderUnitList = new FolderUnitList();
                MonitorGroupVersons = new List<string>();
                FolderChangeList = new List<string>();

                bool initializeSuccess = initializeNewGroup(taskPlusOb.taskNumbers [ 0 ]);

                // delete if not success
                if (!initializeSuccess)
                {
                    SP.FolderTr.DeleteNewMonitorGroup(SP.nameOfMonitorGroup);

                    string fidir = ZlpPathHelper.GetDirectoryNameFromFilePath(SP.LocationOfHeaderFile);
                    try
                    {
                        ZlpIOHelper.DeleteDirectory(fidir, true);
                    }
                    catch (Exception ef)
                    { }

                    TaskGroup taskGroup = TaskManager.GetTaskGroup(taskPlusOb.taskNumbers[0]);
                    if (taskGroup != null)
                        taskGroup.Status = TaskGroup.FAILED;
                }
                else
                {
                    m_MGChanges = new MonitorGroupChanges(this);

                    m_UserVersion = new UserVersion(SP);
                    Writer.WriterMGProperties(m_monirgroProp, SP);
                    TaskManager.GetTaskGroup(taskPlusOb.taskNumbers[0]).Status = TaskGroup.COMPLETE;
                }
                ready = true ;

            }
            catch (Exception e)
            {
                Util.DBug2("MongrThre", e.ToString());
                throw e;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool initializeNewGroup(int taskGropNum)
        {
            csi.date = DateTime.Now;
            csi.version.skipToFullAmnt = 0;
            csi.version.skipToVersAmnt = 0;

            // make configration file 
            csi.VersionName = "0";
            MonitorGroupVersons.Add(csi.VersionName);

            // initial copy
            if (!Util.createInitialCopy(SP.MonitorLocations, this, SP, csi, taskGropNum,m_Filter ,m_monirgroProp))
                return false;

            // create files that record changes
            createInitialFiles();

            // Open versionFile. It is open so it can latter be read by read thread
            FileStream fileStream;
            fileStream = Win32File.OpenReadAppend(SP.LocationOfVersionFile);
            SP.versionFileStream = fileStream;

            // Open versionList. It is open so it can latter be read by read thread
            fileStream = Win32File.OpenReadAppend(SP.LocationOfVersionList);
            SP.VersionListFileStream = fileStream;

            //WRITE HEADER
            Writer.writeHeader(SP);

           
            // create intital VersionInfo
            csi.version.changesInVersion = new List<ChangeInstruction>();


            csi.version.changesInVersion.AddRange(SP.Changes);

            // write versin
            Writer.writeVersion(SP, csi, CurFolderUnitList, csi.version, awef);
            csi.newChanges.Clear();


            int count = 1;
            foreach (FolderUnit fn in CurFolderUnitList)
            {
                Util.debug("MonGrTh", count + " " +  fn .externalLocation );
                count++ ;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ExistingMonitorGroup(object StoreParametersO)
        {
            List<ChangeInstruction> differences  = new List<ChangeInstruction>()  ;

            ready = false;
            SP = (StoreParameters)StoreParametersO;
            
            // new task group
            TaskGroup taskGroup = TaskManager.NewTaskGroup("Open " + SP.nameOfMonitorGroup);
       
            m_ExteriorRe = new ExteroirRequest(this);
            SP.monitorGroup = m_ExteriorRe;
            SP.Changes = new List<ChangeInstruction>();
            SP.LastFullWrite = new FolderUnitList();
            SP.versionFileStream = null;
            SP.VersionListFileStream = null;

            int taskIndex = taskGroup.AddTask("Open configuration files", "Working", -1, null);
        
            // Open versionFile. It is open so it can latter be read by read thread
            FileStream fileStream ;

            try
            {
                fileStream = Win32File.OpenReadAppend(SP.LocationOfVersionFile);
                SP.versionFileStream = fileStream;

                // Open versionList. It is open so it can latter be read by read thread
                fileStream = Win32File.OpenReadAppend(SP.LocationOfVersionList);
                SP.VersionListFileStream = fileStream;
            }
            catch (Exception e)
            {
                taskGroup.UpDateTask(taskIndex, Task.ERROR, e.ToString ());
                taskGroup.UpDateTask(taskIndex, Task.STATUS, Task.FAILED);
                taskGroup.Status = TaskGroup.PERSISTANT_FAIL;
                SP.Error = true;
                return;
            }

            taskGroup.UpDateTask(taskIndex, Task.DETAIL, "Complete");
            taskGroup.UpDateTask(taskIndex, Task.STATUS, Task.COMPLETE);

            SP.SearchI = new SearchIndexer(SP.LocationOfIndex);

            FolderChangeList = new List<string>();

            m_MGChanges = null;
            if (!SP.DontMonitor)
            {
                m_MGChanges = new MonitorGroupChanges(this);
            }

            // Read other files
            Errors errors = Errors.None;
           
            m_LockMonitorGroupChanges = new Object();
            taskIndex = taskGroup.AddTask("Read Config files", "Working", -1, null);

            csi = Reader.readCurrentStatusFile(SP.LocationOfCurrentStatusFile, out errors);
            if ( ( errors == Errors.None ) || ( errors == Errors.ReadBackUpFile))
            {

            }
            else
            {
                csi = Reader.buildCurrentStatusFile(SP);
                if (csi == null)
                {
                    taskGroup.UpDateTask(taskIndex, Task.ERROR, "Error reading config files");
                    taskGroup.UpDateTask(taskIndex, Task.STATUS, Task.FAILED);
                    taskGroup.Status = TaskGroup.FAILED;
                    SP.Error = true;
                    return;
                }
                else
                {
                    Writer.writeCurrentStatusFile(SP, csi);
                }
            }

            MonitorGroupVersons = new List<string>();
            CurFolderUnitList = new FolderUnitList();
            MonitorGroupVersons = Reader.readListMonitorGroupVersions(SP.VersionListFileStream, true , out errors );
            if (errors != Errors.None)
            {
                taskGroup.UpDateTask(taskIndex, Task.ERROR, "Error reading version list");
                taskGroup.UpDateTask(taskIndex, Task.STATUS, Task.FAILED);
                taskGroup.Status = TaskGroup.PERSISTANT_FAIL;
                SP.Error = true;
                return;
            }

            if (MonitorGroupVersons . Count  > 7 )
            {
                VersionInfo VInfo2 = Reader.readVersionInfo(SP, MonitorGroupVersons[7], out errors);
                if (errors == Errors.None)
                {
                    awef = VInfo2.date;
                }
                else
                {
                    taskGroup.UpDateTask(taskIndex, 4, "Error reading Version Info");
                    taskGroup.UpDateTask(taskIndex, 5, -1);
                    taskGroup.Status = -1;
                    SP.Error = true;
                    return;
                }
            }

            VersionInfo VInfo = Reader.readVersionInfo(SP, csi.VersionName , out errors);
            if (errors != Errors.None)
            {
                taskGroup.UpDateTask(taskIndex, Task.ERROR, "Error reading version info");
                taskGroup.UpDateTask(taskIndex, Task.STATUS, Task.FAILED);
                taskGroup.Status = TaskGroup.FAILED;
                SP.Error = true;
                return ;
            }

            // read userversion
            m_UserVersion = Reader.readUserVersion(SP);
            if (m_UserVersion == null)
            {
                m_UserVersion = new UserVersion(SP);
            }
            else
            {
                m_UserVersion.SP = SP;
            }


            //read filter
            m_Filter = Reader.readFilter(SP);
            if (m_Filter == null)
            {
                m_Filter = new Filter();
            }


            //read properties file
            if ((SP.LocationOfMGPropertiesFile == null) || (SP.LocationOfMGPropertiesFile.Length == 0))
            {
                string fullPathAndNameWithoutExtention = ZlpPathHelper.GetDirectoryNameFromFilePath(SP.LocationOfFilterFile) +
               Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(SP.LocationOfFilterFile);
                SP.LocationOfMGPropertiesFile = fullPathAndNameWithoutExtention + Properties.Settings.Default.MGPropertiesExtention ;
            }
            m_monirgroProp = Reader.readMGProperties(SP);
            if (m_monirgroProp == null)
            {
                m_monirgroProp = new MGProperties();
            }
            else
            {
                m_monirgroProp.AddAll();
            }
            setVersion(VInfo, false);


            // Check read errors
            if (errors == Errors.None)
            {
                // update CurFolderUnit
                Security.Secu._Rot = 4;
                CurFolderUnitList = Reader.ReadFolderUnitsInVersion(SP , csi.version, out errors , awef, false  );
                Security.Secu._Rot = -1;
                if (errors != Errors.None)
                {
                    taskGroup.UpDateTask(taskIndex, Task.ERROR, "Error reading config files");
                    taskGroup.UpDateTask(taskIndex, Task.STATUS, Task.FAILED);
                    taskGroup.Status = TaskGroup.FAILED;
                    SP.Error = true;
                    return;
                }

                st.Start ();

                taskGroup.UpDateTask(taskIndex, Task.DETAIL, "Complete");
                taskGroup.UpDateTask(taskIndex, Task.STATUS, Task.COMPLETE);

                taskIndex = taskGroup.AddTask("Checking that CalvaRa's record of what is on the system is correct", "Working, Please do not edit any files that are being monitored", -1, null);
                // sometimes if the version is changed when CalvaRa is shutting down
                // in mid way through a change the first location is the parent location 
                // and thought to be new, this part will fix that problem
                if (!SP.DontMonitor)
                {
                    FolderUnit duplicate = CurFolderUnitList.FindDuplicateLocation(null);
                    if (duplicate != null)
                    {
                        FolderUnitList listCopy = CurFolderUnitList.GetCopy();
                        differences = new List<ChangeInstruction>();
                        while (duplicate != null)
                        {
                            if (SP.MonitorLocations.Contains(duplicate.externalLocation))
                            {
                                differences.Add(new ChangeInstruction(duplicate, ChangeType.Remove));
                                listCopy.RemoveByIdOn(duplicate.id);
                            }
                            duplicate = listCopy.FindDuplicateLocation(null);
                        }
                        if (differences.Count > 0)
                        {
                            taskGroup.UpDateTask(taskIndex, Task.DETAIL, "Fixing problem caused by previos version");
                            CreateNextVersion();

                            if (!SP.DontMonitor)
                            {
                                m_MGChanges.ProcessListOfChanges(differences, taskGroup);
                                m_MGChanges.Record();
                            }
                        }
                    }
                }

                //compare To Present
                if (!SP.DontMonitor)
                {
                    differences = FolderUnitOperations.compareToPresent(CurrentVersionInfo, SP.MonitorLocations);
                }
                else
                {
                    differences = new List<ChangeInstruction>();
                }
                //filter Changes
                List<ChangeInstruction> filteredChangeInst = new List<ChangeInstruction>();
                foreach (ChangeInstruction chRem in differences)
                {
                    if (isFiltered(chRem.externalLocation))
                    {
                        filteredChangeInst.Add(chRem);
                    }
                }
                foreach (ChangeInstruction chRem in filteredChangeInst)
                {
                    differences.Remove(chRem);
                }


                foreach (string s in SP.MonitorLocations)
                {
                    if ((ZlpIOHelper.FileExists(s)) || (ZlpIOHelper.DirectoryExists(s)))
                    {
                        if (CurFolderUnitList.FolderUnitFromExLocation(s) == null)
                        {
                            bool inst = false ;
                            foreach (ChangeInstruction c in differences)
                            {
                                if (
                                    (c.change == ChangeType.Add)
                                    &&
                                    (c.externalLocation.Equals(s))
                                    )
                                {
                                    inst = true;
                                    break;
                                }
                            }
                            if (!inst)
                            {
                                differences.Insert(0, 
                                    new ChangeInstruction(new FolderUnit(s, FolderUnit.IS_A_FOLDER), ChangeType.Add));
                            }
                        }
                    }
                }

                st.Stop ();
                st.Reset ();

                //combine in to new version if needed
                if (differences.Count > 0 )
                {
                    taskGroup.UpDateTask(taskIndex, Task.DETAIL, "Found difference creating new version");
                    CreateNextVersion();
                    taskGroup.UpDateTask(taskIndex, Task.DETAIL, "Update changes that occured while CalvaRa was inactive");
                    if (!SP.DontMonitor)
                    {
                        m_MGChanges.ProcessListOfChanges(differences, taskGroup);
                        m_MGChanges.Record();
                    }
                }
            }
            // if have errors retur
            else
            {
                SP.Error = true;
                return;
            }

            //compare to see that all thing folderUnit and current safe is same

            st.Start ();
            taskGroup.UpDateTask(taskIndex, Task.DETAIL, "Rechecking that version is correct");
            if (!SP.DontMonitor)
            {
                differences = FolderUnitOperations.compareToPresent(CurrentVersionInfo, SP.MonitorLocations);
            }
            else
            {
                differences = new List<ChangeInstruction>();
            }
            //filter Changes
            List<ChangeInstruction> filteredChangeInst1 = new List<ChangeInstruction>();
            foreach (ChangeInstruction chRem in differences)
            {
                if (isFiltered(chRem.externalLocation))
                {
                    filteredChangeInst1.Add(chRem);
                }
            }
            foreach (ChangeInstruction chRem in filteredChangeInst1)
            {
                differences.Remove(chRem);
            }

            st.Stop ();
            st.Reset ();

            //combine in to new version if needed
            if (differences.Count > 0)
            {
                taskGroup.UpDateTask(taskIndex, Task.ERROR, "Was not able to make sych");
                taskGroup.UpDateTask(taskIndex, Task.STATUS, Task.FAILED);
                taskGroup.Status = TaskGroup.PERSISTANT_FAIL;
                return;
            }
            Dictionary<string, string> OrgToCurMonFolder = OtherFoldersToWatch(SP.MonitorLocations , CurFolderUnitList);

            // watch
            if (!SP.DontMonitor)
            {
                foreach (KeyValuePair<string, string> kv in OrgToCurMonFolder )
                {
                    m_MGChanges.HandleMonitorGroupNameCha(kv.Key, kv .Value );
                }
            }

            // set group status
            taskGroup.Status = TaskGroup.COMPLETE;

            ready = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DontMonitor()
        {
            return SP.DontMonitor;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, string> OtherFoldersToWatch(IList<string> monitorStr, FolderUnitList CurUnLi)
        {
           bool useFolderUnit = false ;
           Dictionary<string, string> OrgToCurMonFolder = new Dictionary<string, string>();
            List <string >baseOfCurMonLocFolder = new  List<string>();
            foreach (FolderUnit fu in CurUnLi)
            {
                useFolderUnit = false;
                string CurMonLocFolder = fu.externalLocation + System.IO.Path.DirectorySeparatorChar ;
                
                foreach (string s  in monitorStr )
                {
                    if (CurMonLocFolder.StartsWith  ( s + Path.DirectorySeparatorChar))
                    {
                        useFolderUnit = true;
                        break;
                    }
                }

                if (!useFolderUnit)
                {
                    if ((fu.OriginalMonitorLocation != null) && (!fu.OriginalMonitorLocation.Equals("")))
                    {
                        OrgToCurMonFolder[fu.OriginalMonitorLocation] = fu.externalLocation;
                    }
                }
            }

            return OrgToCurMonFolder;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void addVersionName(string version)
        {
            MonitorGroupVersons.Add(version);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void removeVersionName(string version)
        {
            MonitorGroupVersons.Remove(version);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void createInitialFiles()
        {
            ZlpIOHelper.CreateDirectory(SP.LocationOfCtmp);
            ZlpIOHelper.CreateDirectory(SP.LocationOfTmp);



            ZlpIOHelper.CreateDirectory(ZlpPathHelper.GetDirectoryNameFromFilePath(SP.LocationOfVersionFile));

            lock (SP.LocationOfVersionFile)
            {
                FileStream fs1 = Win32File.Open(SP.LocationOfVersionFile, FileMode.Create);
                fs1.Close();
            }
            lock (SP.LocationOfVersionList)
            {
                FileStream fs2 = Win32File.Open(SP.LocationOfVersionList, FileMode.Create);
                fs2.Close();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UnCreateVersion()
        {
            if (oldName != null)
            {
                csi.date = oldCsiDate ;
                removeVersionName(csi.VersionName);
                csi.VersionName = oldName;
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateNextVersion()
        {
            oldCsiDate = csi.date;
            csi.date = DateTime.Now;

            oldName = csi.VersionName;
            // update current version
            csi.VersionName = Namer.getNextVersion(csi.VersionName, MonitorGroupVersons, Namer.dot);
            // update version names
            csi.version.freeText = "";
            csi.version.programInfo = "";
            Console.WriteLine ( "New Version: " + csi.VersionName) ;
            addVersionName(csi.VersionName);


            if ( csi.VersionName .Equals ( stopVersion)  )
            {
                csi.VersionName = stopVersion;
            }

            if (MonitorGroupVersons.Count == 8)
            {
                awef = csi.date ;
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void setVersion( VersionInfo version, bool WriteVersion)
        {
            try
            {
                csi.version = version;



                // write to disk
                if (WriteVersion)
                {
                    Writer.writeCurrentStatusFile(SP, csi);
                }

                //sends the informaton to CalvaRaSystem
                if (SP.callBa != null)
                {
                    SP.callBa.NewCurrentVersion (SP.nameOfMonitorGroup, csi.version);
                }
                
            }
            catch (Exception e)
            {
                Util.debug ("MonGrth" , e.ToString()) ;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteStopMonitoring()
        {
            try
            {
                SP.DontMonitor = true;
                new Thread(this.SendStopMonitoring).Start();
                Writer.writeHeader(SP);
         
            }
            catch (Exception g)
            {
                TaskGroup taskGroup = TaskManager.NewTaskGroup("Error on saving stop monitoring");
                taskGroup.AddTask("Error", "", -1, g.ToString());
                taskGroup.Status = TaskGroup.FAILED;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendStopMonitoring()
        {
            try
            {
                SP.callBa.DontMonitor(SP.nameOfMonitorGroup);
            }
            catch (Exception e)
            { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteRestartMonitoring()
        {

            SP.DontMonitor = false;
            
            new Thread(this.SendRestartMonitoring).Start();
            Writer.writeHeader(SP);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendRestartMonitoring()
        {
            try
            {
                SP.callBa.RestartMonitor(SP.nameOfMonitorGroup);
            }
            catch (Exception e)
            { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, string> StoredRenamed()
        {
            return SP.ReanameMoni;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteRename(ChangeInstruction ch)
        {
            if (SP.ReanameMoni == null)
            {
                SP.ReanameMoni = new Dictionary<string, string>();
            }
            lock (SP.ReanameMoni)
            {
                if (ch.change == ChangeType.Rename)
                {
                    SP.ReanameMoni[ch.folderUnit.oldLocation] = ch.folderUnit.externalLocation;
                }
                else if (ch.change == ChangeType.Delete)
                {
                    SP.ReanameMoni[ch.folderUnit.externalLocation] = Convert.ToString('*');
                }
            }

            Writer.writeHeader(SP);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public VersionInfo getVersion()
        {
            return csi.version;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public Object LockMonitorGroupChanges()
        {
            return m_LockMonitorGroupChanges;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FolderUnit FolderUnitFromExLocation(string ExLocation)
        {
            return CurFolderUnitList.FolderUnitFromExLocation(ExLocation);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FolderUnit FolderUnitFromID(ulong ID)
        {
            return CurFolderUnitList.FolderUnitFromID(ID);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FolderUnit ProcessChange(string ExternalLocation, int FolderUnitType, ChangeType Change)
        {
            return Namer.change(ExternalLocation, Change, this, SP, csi, FolderUnitType, null , false );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FolderUnit ProcessChange(string ExternalLocation, int FolderUnitType, ChangeType Change, List<ChangeInstruction> ChangesInVersion, bool skipReversFol)
        {
            return Namer.change(ExternalLocation, Change, this, SP, csi, FolderUnitType, ChangesInVersion , skipReversFol );
        }

        //FolderChangeList is used to make sure file copy is not regesterd as change
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IgnoreChangeInLocation(String location)
        {
            return FolderChangeList.Contains(location);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveLocationFromIgnoreChange(String location)
        {
            FolderChangeList.Remove(location);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains (String location)
        {
            return CurFolderUnitList.Contains(location);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsReadyToChangeVersion()
        {
            if (getCurrentVersion() == null)
                return false;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void VersionChangeStarting()
        {
            FolderChangeList.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void VersionChangeEnding()
        {
            csi.newChanges.Clear();
            csi.version.ErrorList.Clear();
            SP.Changes.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public VersionInfo getVersionInfo(string version, out Errors errors)
        {
            return Reader.readVersionInfo(SP, version, out errors);
        }

        //reads info for folder unit version in to opject format
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FolderUnitList FolderUnitsInVersion(VersionInfo VInfo, out Errors errors , bool bypass )
        {
            if (  !bypass  )
            {
                if (!Secu.CheckLicense())
                {
                    if (awef.Year != 1900)
                    {
                        long spa = VInfo.date.Ticks - awef.Ticks;
                        spa = Math.Abs(spa);
                        TimeSpan d = new TimeSpan(spa);
                        if (d.TotalDays > 30)
                        {
                            errors = Errors.LicenseError;
                            return null ;
                        }
                    }
                }
            }

            return Reader.ReadFolderUnitsInVersion(SP, VInfo, out errors, awef, bypass );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FolderUnitList CurrentFolderUnit()
        {
            return CurFolderUnitList;
        }

        //Performs Changes
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<ChangeInstruction> performChanges(FolderUnitOperations.ChangeListDRAC clDRACC,
            FolderUnitList From, TaskGroup group)
        {
            foreach (ChangeInstruction c in clDRACC.deleteChanges)
            {
                m_MGChanges.UseCausesMonitorLocDele(c.externalLocation);
            }

            //get copy of middle
            List<ChangeInstruction> addChanges = new List<ChangeInstruction>();
            addChanges.AddRange(clDRACC.addChanges);

            //do changes
            List<ChangeInstruction> errChange = FolderUnitOperations.performChanges(clDRACC, From,
                m_MGChanges, SP.LocationOfTmp, group, m_MGChanges , MonitorLocations );


            //checks to see if monitoring should be done
            foreach (ChangeInstruction c in addChanges)
            {
                if (c.change == ChangeType.Add)
                {
                    if (SP.MonitorLocations.Contains(c.externalLocation))
                    {
                        int perIndex = group.AddTask("Monitoring " + c.externalLocation, "Working", -1, null);
                        m_MGChanges.SetUpWa(c.externalLocation, group, perIndex);
                    }
                    if (SP.MonitorLocations.Contains(c.folderUnit.OriginalMonitorLocation))
                    {
                        m_MGChanges.HandleMonitorGroupNameCha(c.folderUnit.OriginalMonitorLocation , c.folderUnit.externalLocation);
                    }



                }

            }

            return errChange;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool isFiltered(string test)
        {
            if (m_Filter.isFiltered(test))
            {
                return true;
            }
            FolderUnit fu = FolderUnitFromExLocation(test);
            if (m_monirgroProp.isExcluded(test , fu))
            {
                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<String> ApplicalFilters(String test)
        {
            return m_Filter.ApplicalFilters(test);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleFilter(FilterChangeOb filter)
        {
            if (filter == null)
            {
                return;
            }
            if (filter.addFilfer != null)
            {
                m_Filter.AddFilter(filter.addFilfer);
            }
            if (filter.removeFilter != null)
            {
                m_Filter.RemoveFilter(filter.removeFilter);
            }

            Writer.WriterFilters( m_Filter , SP );
            if (m_MGChanges != null)
            {
                m_MGChanges.HandleFitlterChange();
            }
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<String> GetFilters()
        {
            return m_Filter.GetFilters();
        }

        //Handles if a change is able tobe made for a specific monitorGroup
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string getCurrentVersion()
        {
            if (m_MGChanges != null)
            {
                if (m_MGChanges.IsReadyToChangeVersion())
                {
                    return csi.VersionName;
                }
                return null;
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<ChangeInstruction> compareToPresent()
        {
            return FolderUnitOperations.compareToPresent(CurFolderUnitList, SP.MonitorLocations);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> GetMonitorGroupVersions()
        {
            Errors errors;
            return Reader.readListMonitorGroupVersions(SP.VersionListFileStream, false, out errors);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<VersionInfo> GetFullMonitorGroupVer()
        {
            if (!ready)
            {
                return null;
            }
            try
            {
                Errors errors;
                
                List<VersionInfo> li  = Reader.readVersionInfoList(SP, out errors);
                if (errors == Errors.None)
                {
                    foreach (VersionInfo ve in li)
                    {
                        List<UserVersionStatus> uv = new List<UserVersionStatus>();
                        ve.userVersName = m_UserVersion.GetUserVersion(ve.versionName, uv);
                        if (ve.userVersName != null)
                        {
                            ve.userVersionsThatContain = uv;
                        }
                    }
                    return li;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                TaskGroup taskGroup = TaskManager.NewTaskGroup("Error on reading list of versions");
                taskGroup.AddTask ("Error", "" , -1 , e.ToString());
                taskGroup.Status = TaskGroup.FAILED;
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendInformation()
        {
            Thread st = new Thread(new ParameterizedThreadStart(SendNewInformation));
            st.Start ( (Object) null );

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopUserVersion(String UserVerName, String version, bool ExcludeNow, bool lastUserVersMo)
        {
            m_UserVersion.StopUserVersion(UserVerName, version, ExcludeNow);
            if (lastUserVersMo)
            {
                Thread st = new Thread(new ParameterizedThreadStart(SendNewInformation));
                st.Start((Object)(null));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<String> UserVersionList()
        {
            return m_UserVersion.UserVersionList();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveStopUserVersion(String UserVerName, String version)
        {
            m_UserVersion.RemoveStopUserVersion(UserVerName, version);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IList<string> getVersions(ulong id, string curVers)  // changes to foler Unit
        {
            Errors errors = Errors.None ;

            lock (csi.newChanges)
            {
                return Reader.readListFolderUnitVersions(SP.LocationOfFileVersionFiles, id, curVers, out errors);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OptionChanges(Options o)
        {
            m_monirgroProp.SetOptions(o.proper);
            HandleFilter(o.filtCh);
            Writer.WriterMGProperties(m_monirgroProp, SP);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopMonitoringGroup()
        {
            Thread t = new Thread(m_MGChanges.StopMonitoring);
            t.Start();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RestartMonitoringGroup()
        {
            Thread t = new Thread(ReStartMonitoringGroupOn_New_Pro);
            t.Start();
        }

        // restarts monitor froup on new process
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReStartMonitoringGroupOn_New_Pro()
        {
            SP.DontMonitor = false;
            m_MGChanges = new MonitorGroupChanges(this);
            m_MGChanges.RestartMonitor();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteMonitoringGroup()
        {
            // waits for a version that is still being written
            lock (m_LockMonitorGroupChanges)
            {
            if (m_MGChanges != null)
            {
                m_MGChanges.StopMonitoring();
            }
            if (SP.versionFileStream != null)
            {
                SP.versionFileStream.Close();
                SP.versionFileStream.Dispose();
            }
            if (SP.VersionListFileStream != null)
            {
                SP.VersionListFileStream.Close();
                SP.VersionListFileStream.Dispose();
            }
            }
        }



        //
        // Properties
        //

        //CurFolderUnit
        public FolderUnitList CurrentVersionInfo
        {
            get
            {
                return CurFolderUnitList ;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean isReady()
        {
            if (m_MGChanges == null)
            {
                return false;
            }
            return m_MGChanges.isReady();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteMonitorGroupRename(string old, string newNa)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteRemoveRename(string rename)
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteVersion(List<ChangeInstruction> ChangesInVersion)
        {
            if (ChangesInVersion .Count == 0 )
            {
                bool t1 = ChangesInVersion.Contains((ChangeInstruction)null);
            }

            //write to memory
            csi.version.changesInVersion = ChangesInVersion;
            Writer.writeVersion(SP, csi, CurFolderUnitList, csi.version, awef);
            csi.newChanges.Clear();

            //make a copy for list
            List<ChangeInstruction> ChanghesCopy = new List<ChangeInstruction>();
            foreach (ChangeInstruction ch in ChangesInVersion)
            {
                ChanghesCopy.Add(new ChangeInstruction(ch));
            }

            ChanVer changesAndVersion = new ChanVer();
            changesAndVersion.chang = ChanghesCopy;
            changesAndVersion.vers = new VersionInfo(csi.version);
            Thread t = new Thread(SendNewVersion);
            t.Start ( (Object) changesAndVersion );

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UseFolderUnit(FolderUnit usfu, FolderUnitList fuList)
        {
            //make folder uint list and close the tree up
            List<FolderUnit> flst = new List<FolderUnit>();
            TaskGroup group = TaskManager.NewTaskGroup("Performing Use");
            

            flst.Add(usfu);

            //add parrent
            string newEx = ZlpPathHelper.GetDirectoryNameFromFilePath(usfu.externalLocation);
            FolderUnit fuItem;
            while (!SP.MonitorLocations.Contains(newEx))
            {
                if (!CurFolderUnitList.Contains(newEx))
                {
                    fuItem = fuList.FolderUnitFromExLocation(newEx);
                    flst.Add(fuItem);
                }

                newEx = ZlpPathHelper.GetDirectoryNameFromFilePath(newEx);
            }

            List<ChangeInstruction> chDoing = CurrentVersionInfo.UpdateWithExistingFolderUnit(flst, usfu);

            m_MGChanges.RecordUseOfFolderUnit(chDoing);
            FolderUnitOperations.MakeChange(usfu.internalLocation, usfu.externalLocation, SP.LocationOfTmp, usfu.oldLocation , group);
            group.Status = TaskGroup.COMPLETE ;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendNewVersion(Object ChanVers)
        {
            ChanVer changesAndVersion = (ChanVer) ChanVers ;



            VersionInfo newVers = changesAndVersion.vers;

            newVers.changesInVersion = changesAndVersion.chang;


          
            List<UserVersionStatus> uvs = new List<UserVersionStatus>();
            newVers.userVersName = m_UserVersion.GetUserVersion(newVers.versionName, uvs);
            if (newVers.userVersName != null)
            {
                newVers.userVersionsThatContain = uvs;
            }

            try
            {
                SP.callBa.NewVersion(SP.nameOfMonitorGroup, newVers);
            }
            catch (Exception e)
            {
            }
        }

        public string LocationOfCtmp
        {
            get { return SP.LocationOfCtmp ; }
        }

        public List<ChangeInstruction> newChanges
        {
            get { return csi.newChanges; }
        }

        public IList<string> MonitorLocations
        {
            get { return SP.MonitorLocations; }
        }

        public string NameOfMonitorGroup
        {
            get { return SP.nameOfMonitorGroup; }
        }

        public VersionInfo version
        {
            get
            {
                return csi.version;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public FolderUnit ProcessRename(string OldLocation, string NewLocation,
                                       List<ChangeInstruction> ChangesInVersion, bool SkipFolderCh
                                            , string oldLocation)
        {
            return Namer.rename(OldLocation, NewLocation, this, SP, csi,
                ChangesInVersion, SkipFolderCh, oldLocation );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void setNeededChanges(List<ChangeInstruction> NeededChanges)
        {
            m_MGChanges.setNeededChanges(NeededChanges);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteVersionFreeText(VersionInfo version)
        {
            Writer.WriteVersionFreeText( SP , version);
            Thread t = new Thread(SendNewDiscription);
            t.Start((Object) version) ;    
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendNewDiscription(Object VersionInfoO)
        {
            VersionInfo versionInfo = (VersionInfo)VersionInfoO ;
            try
            {
                
                SP.callBa.NewDiscription(SP.nameOfMonitorGroup , versionInfo );
            }
            catch (Exception e)
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public String GetVersionFreeText(String version)
        {
            return Reader.readFreeTextForVersion(SP, version);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddUserVersion(String StartVersion, List<String> UserVersionNames, bool lastUserVersMo)
        {
            List<string > addedVersions = new List<string>();
            string newVers ;

            foreach (String s in UserVersionNames)
            {
                newVers =  m_UserVersion.Add(StartVersion, null , s, null);
                addedVersions.Add(newVers);
            }

            if (lastUserVersMo)
            {
                Thread st = new Thread(new ParameterizedThreadStart(SendNewInformation));
                st.Start((Object)(addedVersions));
            }
            else
            {
                try
                {
                    if (addedVersions != null)
                    {
                        SP.callBa.SendNewUserVersion(SP.nameOfMonitorGroup, addedVersions);
                    }
                }
                catch (Exception e)
                {}
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendNewInformation(Object NewUserVersMoO)
        {
            List<VersionInfo> versions = GetFullMonitorGroupVer();
            try
            {
                if(SP.callBa != null)
                {
                    SP.callBa.NewVersionInformation(SP.nameOfMonitorGroup, versions);
                    if (NewUserVersMoO != null)
                    {
                        SP.callBa.SendNewUserVersion(SP.nameOfMonitorGroup, (List<string>)NewUserVersMoO);
                    }
                }
            }
            catch (Exception e)
            { }

            return;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<String> GetUserVersionForVersion(String VersionName)
        {
            return m_UserVersion.GetUserVersion(VersionName, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, string> GetProgramInfoForVersion(string version)
        {
            return Reader.readProgramInfo(version, SP);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<SearchIndexer.SearchResultData> Search (string search)
        {
            return SP.SearchI.Search(search);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetProgramInfoForVersion(Dictionary<string, string> ProD, String ProDversion)
        {
            Writer.writeProgramInfo(ProD, ProDversion , SP);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IList<ChangeInstruction> GetFolderUnitInfo(FolderUnit Fui)
        {
            Errors errors;

            IList<ChangeInstruction> cIl =   Reader.readFolderUnitVersion(SP, Fui, out errors , awef ) ;
            if (cIl == null)
            {
                cIl = DetermineChangesForFolderUni(Fui.id);
                if (cIl != null )
                {
                    Writer.writeFolderItemVersionMuliple(SP, Fui.id, cIl);
                }
            }

            return cIl;
         
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        //determines when abjects chaged
        public List<ChangeInstruction> DetermineChangesForFolderUni(ulong id)
        {
            Errors errors;

            List <VersionInfo> vil =  Reader.readVersionInfoList(SP, out errors);
            if (vil == null)
            {
                return null;
            }

            FolderUnitList fui;
            FolderUnit Currentfu = null;
            FolderUnit Oldfu = null;
            ChangeInstruction changeIns = null;
            List<ChangeInstruction> ChangeIns = new List<ChangeInstruction> ();

            foreach (VersionInfo vil1 in vil)
            {
                fui = Reader.ReadFolderUnitsInVersion(SP, vil1, out errors , awef, false  );
                if (fui != null)
                {
                    Oldfu = Currentfu;
                    Currentfu = fui.FolderUnitFromID(id);
                    if ((Currentfu == null) && (Oldfu != null)) // exit
                    {
                        changeIns = new ChangeInstruction();
                        changeIns.change = ChangeType.Delete;
                        changeIns.folderUnit = new FolderUnit();
                        changeIns.folderUnit.time = vil1.date;
                        changeIns.folderUnit.externalLocation = Oldfu.externalLocation;
                        changeIns.folderUnit.version = Oldfu.version;
                        changeIns.folderUnit.firstMGVersion = vil1.versionName;
                    }
                    else if ((Currentfu != null) && (Oldfu == null)) // entrance
                    {
                        changeIns = new ChangeInstruction();
                        changeIns.change = ChangeType.Add;
                        changeIns.folderUnit = new FolderUnit();
                        changeIns.folderUnit.time = vil1.date;
                        changeIns.folderUnit.externalLocation= Currentfu.externalLocation;
                        changeIns.folderUnit.version = Currentfu.version;
                        changeIns.folderUnit.internalLocation = Currentfu.internalLocation;
                        changeIns.folderUnit.firstMGVersion = vil1.versionName;
                    }
                        else if (Currentfu != null && !Currentfu.Equals(Oldfu))
                    {
                        changeIns = new ChangeInstruction();
                        if (Currentfu .internalLocation != null )
                        {
                            if (!Currentfu.internalLocation.Equals(Oldfu.internalLocation))
                            {
                                changeIns.change = ChangeType.Change;
                            }
                            else if (!Currentfu.externalLocation.Equals(Oldfu.externalLocation))
                            {
                                changeIns.change = ChangeType.Rename;
                            }
                            else
                            {
                                changeIns = null;
                                continue;
                            }
                        
                        }
                        else
                        {
                            if (!Currentfu.externalLocation.Equals(Oldfu.externalLocation))
                            {
                                changeIns.change = ChangeType.Rename;
                            }
                        
                            else
                            {
                                changeIns.change = ChangeType.Change;
                            }
                        }

                        
                        changeIns.folderUnit = new FolderUnit();
                        changeIns.folderUnit.time = vil1.date;
                        changeIns.folderUnit.externalLocation = Currentfu.externalLocation;
                        changeIns.folderUnit.version = Currentfu.version;
                        changeIns.folderUnit.internalLocation = Currentfu.internalLocation;
                        changeIns.folderUnit.firstMGVersion = vil1.versionName;
                    }

                    if (changeIns != null)
                    {
                        ChangeIns.Add(changeIns);
                    }
                    changeIns = null;
                    
                }
            }


            return ChangeIns;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Options GetOptions()
        {
            if ((m_monirgroProp == null) || (m_Filter == null))
            {
                return null;
            }
            Options op = new Options();
            op.proper = m_monirgroProp.GetGuiProp();
            op.filterList = m_Filter.GetFilters();
            return op;
        }

        private class ChanVer
        {
            public List<ChangeInstruction> chang;
            public VersionInfo vers;
        }
    }
}
