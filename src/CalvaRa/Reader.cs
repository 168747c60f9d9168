/*
 * Parses the store's on-disk text files back into objects: the header into StoreParameters, the
 * current-status file into CurrentStatusInfo, version-list entries into VersionInfo records, the
 * version data stream into a FolderUnitList, per-unit history files into ChangeInstruction lists,
 * and program-info files into dictionaries. Most text is read as UTF-16 (Encoding.Unicode), one
 * character at a time. Each field is opened by a marker such as '*', '|', '?', '<', '>' or '"' and
 * runs to the next delimiter. The locations that readHeader returns name the other files. The
 * version list and version data are read through open streams held in StoreParameters, which are
 * locked and repositioned on each call. Most failures come back as null plus an Errors value
 * rather than as an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.ServiceModel;
using System.Management;
using ZetaLongPaths;
using CalvaRa.Types;
using CalvaRa.Utilities;
using CalvaRa.Security;
using System.Threading;

namespace CalvaRa
{
    /// <summary>
    /// Every member is static: the parsers below and READER_VERSION. There is no per-instance
    /// state, and coordination between threads comes from the locks each method takes on shared
    /// streams or path strings.
    /// </summary>
    class Reader
    {     
        #region file Readers
        /// <summary>
        /// Parses the header as one fixed sequence of fields, each read up to its own terminator:
        /// reader version ('|' or '*'), optional MG properties location, '|'-separated monitor
        /// locations ended by '?', then store '&lt;', version file '&gt;', version list '"',
        /// file-version folder '*', status file '?', files per folder '&gt;', free-text folder
        /// '&lt;', free-text extension '|', filter '"', user version '?', program info '&gt;', its
        /// extension '"', index '?', DontMonitor '|', and rename entries to end of file. A value
        /// cannot contain its own terminator.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static StoreParameters readHeader(string LocationOfHeaderFile, out Errors error)
        {
            // temp holds the last character read as an int, so end of stream shows up as -1 rather
            // than as a character.
            int temp;
            StringBuilder buildString = new StringBuilder();

            // storeParams is built before the lock because its LocationOfHeaderFile string is the
            // lock object, and the finally below releases that same object.
            StoreParameters storeParams = new StoreParameters();
            storeParams.LocationOfHeaderFile = LocationOfHeaderFile;            
            // MonitorLocations starts as an empty list so the loop below can add to it;
            // ReanameMoni, by contrast, stays null unless the rename section holds an entry.
            storeParams.MonitorLocations = new List<string>();

            // The lock is taken on the path string object passed in. The finally releases it on
            // every exit from the try, including each early return of null and any exception
            // thrown by a conversion.
            Monitor.Enter(storeParams.LocationOfHeaderFile);
            try
            {
                StreamReader reader = null;
                try
                {
                    // Opened read-only with FileShare.Read, so other readers may hold the file
                    // open at the same time. Any failure here, whether a missing file or an access
                    // problem, is reported as NotAbleToOpenFile with a null result.
                    FileStream stream = Win32File.Open(LocationOfHeaderFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                    reader = new StreamReader(stream, Encoding.Unicode);
                }
                catch (Exception ex)
                {
                    error = Errors.NotAbleToOpenFile;
                    if (reader != null) reader.Close();
                    return null;
                }

                //Version Test
                //====================================
                buildString.Length = 0;

                // Reads the version digits up to '|' or '*'. For example, "1|" gives version 1
                // with no MG properties, while "1*X|" gives version 1 and an MG properties
                // location of X.
                temp = reader.Read();
                while ((temp != '|') && (temp != '*') && (temp != -1))
                {
                    buildString.Append((char)temp);
                    temp = reader.Read();
                }
                // Reaching end of stream before any terminator means the header is truncated,
                // reported as InvalidFileFormat; the same check follows most of the fields below.
                if (temp == -1)
                {
                    error = Errors.InvalidFileFormat;
                    if (reader != null) reader.Close();
                    return null;
                }

                // Convert.ToInt32 throws FormatException for an empty or non-numeric value. That
                // exception is not caught here and leaves the method, though the finally still
                // releases the lock.
                int version = Convert.ToInt32(buildString.ToString());
                // Only the numbers listed in READER_VERSION are accepted; any other number ends
                // the read with ReaderVersionNotCompatible.
                if (Array.IndexOf(READER_VERSION, version) == -1)
                {
                    error = Errors.ReaderVersionNotCompatible;
                    if (reader != null) reader.Close();
                    return null;
                }

                buildString.Length = 0;

                // A '*' after the version marks the optional MG properties location, read up to
                // '|'; without it, LocationOfMGPropertiesFile is left unset. Both paths end having
                // consumed a '|', so the next read starts the monitor locations.
                if (temp == '*')
                {
                    temp = reader.Read();
                    while ((temp != '|') && (temp != -1))
                    {
                        buildString.Append((char)temp);
                        temp = reader.Read();
                    }
                    if (temp == -1)
                    {
                        error = Errors.InvalidFileFormat;
                        if (reader != null) reader.Close();
                        return null;
                    }
                    storeParams.LocationOfMGPropertiesFile = buildString.ToString();
                }
                buildString.Length = 0;
                //====================================

                //Monitor Location
                temp = reader.Read();
                // Monitor locations are split on '|', and the section ends at '?'. For
                // "C:\a|D:\b?", the '|' adds "C:\a" and the '?' leaves "D:\b" to be added after
                // the loop. An empty section "?" still adds one empty string.
                while ((temp != '?') && (temp != -1))
                {
                    if (temp == '|')
                    {
                        storeParams.MonitorLocations.Add(buildString.ToString());
                        buildString.Length = 0;
                    }
                    if (temp != '|') buildString.Append((char)temp);                    
                    temp = reader.Read();
                }
                if (temp == -1)
                {
                    error = Errors.InvalidFileFormat;
                    if (reader != null) reader.Close();
                    return null;
                }
                storeParams.MonitorLocations.Add(buildString.ToString());

                buildString.Length = 0;

                //Store Location
                temp = reader.Read();
                // From here on, each field is a single value read up to one terminator character.
                // The terminators repeat ('<', '>', '"', '*', '?', '|'), so only their position in
                // this sequence tells the fields apart.
                while ((temp != '<') && (temp != -1))
                {
                    buildString.Append((char)temp);                    
                    temp = reader.Read();
                }

                if (temp == -1)
                {
                    error = Errors.InvalidFileFormat;
                    if (reader != null) reader.Close();
                    return null;
                }
                storeParams.LocationToStoreFiles = buildString.ToString();


                buildString.Length = 0;


                //Version File Location
                temp = reader.Read();
                while ((temp != '>') && (temp != -1))
                {
                    buildString.Append((char)temp);                    
                    temp = reader.Read();
                }
                if (temp == -1)
                {
                    error = Errors.InvalidFileFormat;
                    if (reader != null) reader.Close();
                    return null;
                }
                storeParams.LocationOfVersionFile = buildString.ToString();

                buildString.Length = 0;

                //Version List File Location
                temp = reader.Read();
                while ((temp != '"') && (temp != -1))
                {
                    buildString.Append((char)temp);                    
                    temp = reader.Read();
                }
                if (temp == -1)
                {
                    error = Errors.InvalidFileFormat;
                    if (reader != null) reader.Close();
                    return null;
                }
                storeParams.LocationOfVersionList = buildString.ToString();

                buildString.Length = 0;

                //File Version folder
                temp = reader.Read();
                // The file-version folder ends at '*', so a '*' inside that path would end the
                // field early and shift every later field.
                while ((temp != '*') && (temp != -1))
                {
                    buildString.Append((char)temp);                    
                    temp = reader.Read();
                }

                if (temp == -1)
                {
                    error = Errors.InvalidFileFormat;
                    if (reader != null) reader.Close();
                    return null;
                }
                storeParams.LocationOfFileVersionFiles = buildString.ToString();

                buildString.Length = 0;

                //Current status file location
                temp = reader.Read();
                while ((temp != '?') && (temp != -1))
                {
                    buildString.Append((char)temp);                    
                    temp = reader.Read();
                }

                if (temp == -1)
                {
                    error = Errors.InvalidFileFormat;
                    if (reader != null) reader.Close();
                    return null;
                }
                storeParams.LocationOfCurrentStatusFile = buildString.ToString();

                buildString.Length = 0;

                //numberOfFilesInFolder
                temp = reader.Read();
                // This field has no end-of-stream check. A truncated or non-numeric count instead
                // fails the Convert.ToInt32 below, which is caught and reported as
                // InvalidFileFormat.
                while ((temp != '>') && (temp != -1))
                {
                    buildString.Append((char)temp);                    
                    temp = reader.Read();
                }
                try
                {
                    // MaxAmountOfFilesPerFolder must parse as an Int32; an empty value also throws
                    // and ends up as InvalidFileFormat.
                    storeParams.MaxAmountOfFilesPerFolder = Convert.ToInt32(buildString.ToString());
                }
                catch (Exception)
                {
                    error = Errors.InvalidFileFormat;
                    if (reader != null) reader.Close();
                    return null;
                }
            
                
                buildString.Length = 0;

                //Free Text Location
                temp = reader.Read();
                while ((temp != '<') && (temp != -1))
                {
                    buildString.Append((char)temp);                    
                    temp = reader.Read();
                }
                if (temp == -1)
                {
                    error = Errors.InvalidFileFormat;
                    if (reader != null) reader.Close();
                    return null;
                }
                storeParams.FreeTextFldrLocation = buildString.ToString();


                buildString.Length = 0;


                //Free Text Extention
                temp = reader.Read();
                while ((temp != '|') && (temp != -1))
                {
                    buildString.Append((char)temp);                    
                    temp = reader.Read();
                }
                if (temp == -1)
                {
                    error = Errors.InvalidFileFormat;
                    if (reader != null) reader.Close();
                    return null;
                }
                storeParams.FreeTextExtention = buildString.ToString();

                buildString.Length = 0;

                //Filter Location
                temp = reader.Read();
                while ((temp != '"') && (temp != -1))
                {
                    buildString.Append((char)temp);                    
                    temp = reader.Read();
                }
                if (temp == -1)
                {
                    error = Errors.InvalidFileFormat;
                    if (reader != null) reader.Close();
                    return null;
                }
                storeParams.LocationOfFilterFile = buildString.ToString();

                buildString.Length = 0;

                //UserVersionLocation
                temp = reader.Read();
                while ((temp != '?') && (temp != -1))
                {
                    buildString.Append((char)temp);                    
                    temp = reader.Read();
                }
                if (temp == -1)
                {
                    error = Errors.InvalidFileFormat;
                    if (reader != null) reader.Close();
                    return null;
                }
                storeParams.LocationOfUserVersionFile = buildString.ToString();

                buildString.Length = 0;

                //ProgramInfoExist
                temp = reader.Read();
                while ((temp != '>') && (temp != -1))
                {
                    buildString.Append((char)temp);                    
                    temp = reader.Read();
                }
                if (temp == -1)
                {
                    error = Errors.InvalidFileFormat;
                    if (reader != null) reader.Close();
                    return null;
                }
                storeParams.LocationOfProgramInfo = buildString.ToString();

                buildString.Length = 0;

                //ProgramInfoExtention
                temp = reader.Read();
                while ((temp != '"') && (temp != -1))
                {
                    buildString.Append((char)temp);                    
                    temp = reader.Read();
                }
                if (temp == -1)
                {
                    error = Errors.InvalidFileFormat;
                    if (reader != null) reader.Close();
                    return null;
                }
                storeParams.ProgramInfoExtention = buildString.ToString();

                buildString.Length = 0;


                //location of index
                temp = reader.Read();
                // The index location and the DontMonitor flag have no end-of-stream check. If the
                // header ends inside them, whatever was read so far is used, and parsing continues
                // into an empty rename section.
                while ((temp != '?') && (temp != -1))
                {
                    buildString.Append((char)temp);
                    temp = reader.Read();
                }

                storeParams.LocationOfIndex = buildString.ToString();
                buildString.Length = 0;

                //DontMonitor
                temp = reader.Read();
                while ((temp != '|') && (temp != -1))
                {
                    buildString.Append((char)temp);                    
                    temp = reader.Read();
                }

                try
                {
                    // Convert.ToBoolean accepts "True" or "False" in any letter case. Any other
                    // text is swallowed by the empty catch, leaving DontMonitor as StoreParameters
                    // had it.
                    storeParams.DontMonitor = Convert.ToBoolean(buildString.ToString());
                }
                catch {}      
          

                buildString.Length = 0;

                #region Rename Monit

                // The rename section is read to end of file. "old?new" records that monitor
                // location old was renamed to new, and "old*" records it as removed, stored as a
                // null target. Entries are separated by '|', and the final entry is completed by
                // the block after the loop from what is left in the buffer.
                string monitorLocation = null;
                string renamedTo = null;
                temp = reader.Read();

                // deleted remembers that the current entry used '*', so that the step which closes
                // it stores null instead of the buffered text.
                bool deleted = false;
                while (temp != -1)
                {
                    // On '?', the buffered text becomes the monitor location and the buffer
                    // restarts for the new name. The next character is fetched at once so it can
                    // be tested against '*' and '|' in the same pass.
                    if (temp == '?')
                    {
                        monitorLocation = buildString.ToString();
                        buildString.Length = 0;
                        temp = reader.Read();

                    }
                    if (temp == '*')
                    {
                        deleted = true;
                        monitorLocation = buildString.ToString();
                        buildString.Length = 0;
                        temp = reader.Read();
                    }

                    // Trace for "a?b|c*": 'a' is buffered; '?' sets location a; 'b' is buffered;
                    // '|' stores a→b. Then 'c' is buffered, and '*' sets location c and marks it
                    // deleted. At end of file, the block after the loop stores c→null.
                    if (temp == '|')
                    {
                        if (deleted)
                        {
                            renamedTo = null;
                            deleted = false;
                        }
                        else
                        {
                            renamedTo = buildString.ToString();
                        }

                        buildString.Length = 0;

                        
                        // ReanameMoni is created only when the first entry is stored, so a header
                        // without renames leaves it null, and callers must check for that.
                        if (storeParams.ReanameMoni == null)
                            storeParams.ReanameMoni = new Dictionary<string, string>();

                        
                        // Indexer assignment, so a location listed twice keeps the target of its
                        // later entry.
                        storeParams.ReanameMoni[monitorLocation] = renamedTo;
                    }
                    if (temp != '|') buildString.Append((char)temp);
                    temp = reader.Read();
                }


                // Completes the final entry, which has no closing '|'. A pending deletion stores
                // null; otherwise the text buffered since its '?' is the new name. monitorLocation
                // stays null only when the section named no location at all.
                if(monitorLocation != null)
                {
                    if (deleted)
                    {
                        renamedTo = null;
                        deleted = false;
                    }
                    else
                    {
                        renamedTo = buildString.ToString();
                    }

                    if (storeParams.ReanameMoni == null)
                        storeParams.ReanameMoni = new Dictionary<string, string>();

                    
                    storeParams.ReanameMoni[monitorLocation] = renamedTo;
                }
                   

                #endregion
            

                if (reader != null) reader.Close();
            }
            finally { Monitor.Exit(storeParams.LocationOfHeaderFile); }

            // Each earlier exit sets its own error code before returning; None is set only after
            // the lock has been released on the success path.
            error = Errors.None;

            return storeParams;
        }

        /// <summary>
        /// Gives back the current status info struct read out of the file.
        /// if the file is corrupt it trys to read the back up file.
        /// if a read back up file be sure to give back the header file in a
        /// consistant state.
        /// </summary>
        /// <param name="LocationOfCurrentStatusFile"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static CurrentStatusInfo readCurrentStatusFile(string LocationOfCurrentStatusFile, out Errors error)
        {
            // Field order in the status file: '*' version name, '?' next id, '<'
            // SkipBegToLastFull, '>' SkipEndToLastFull, '?' character count of the version file.
            // Each value runs from its marker until Delimiter.IS_DELIMITER accepts the next
            // character, and that character then serves as the marker of the following field.
            CurrentStatusInfo csi = new CurrentStatusInfo();


            // Locked on the path string. A fallback to "<path>.bak" recurses with a different
            // string, so it takes a separate lock while this one is still held.
            Monitor.Enter(LocationOfCurrentStatusFile);
            try
            {

                FileStream file = null;

                // A missing file sends the read to the backup. A good backup comes back with
                // ReadBackUpFile rather than None, so callers can tell the difference. If there is
                // no backup, or it also fails, the result is null with FileNotFound.
                if (!ZlpIOHelper.FileExists(LocationOfCurrentStatusFile))
                {

                    // The backup of "status" is "status.bak". A failure of that backup would look
                    // for "status.bak.bak" in turn, and the chain stops at the first name that
                    // does not exist.
                    string bakFileName = LocationOfCurrentStatusFile + ".bak";
                    if (ZlpIOHelper.FileExists(bakFileName))
                    {
                        csi = Reader.readCurrentStatusFile(bakFileName, out error);
                        if (error == Errors.None)
                        {
                            error = Errors.ReadBackUpFile;
                            return csi;
                        }
                    }
                    error = Errors.FileNotFound; return null;
                }


                try
                {
                    // Open failures take the same backup route, but when no usable backup exists
                    // the code reported is Exception, not FileNotFound.
                    file = Win32File.Open(LocationOfCurrentStatusFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                catch (Exception e)
                {
                    string bakFileName = LocationOfCurrentStatusFile + ".bak";
                    if (ZlpIOHelper.FileExists(bakFileName))
                    {
                        csi = Reader.readCurrentStatusFile(bakFileName, out error);
                        if (error == Errors.None)
                        {
                            error = Errors.ReadBackUpFile;
                            return csi;
                        }
                    }
                    error = Errors.Exception; return null;
                }

                using StreamReader statusStream = new StreamReader(file, Encoding.Unicode);


                StringBuilder sbuild = new StringBuilder();
                int Next;
                Next = 0;

                Next = statusStream.Read();

                #region Version
                // The do-while copies the first character after each marker before any delimiter
                // test, so a value always has at least one character. The loop stops with Next
                // holding the delimiter that must open the next field.
                if (Next == '*')
                {
                    sbuild.Length = 0;
                    Next = statusStream.Read();
                    do
                    {
                        sbuild.Append((char)Next);                        
                        Next = statusStream.Read();
                    } while (!Delimiter.IS_DELIMITER(Next));

                    csi.version.versionName = sbuild.ToString();
                }
                else
                {
                    // A wrong leading marker means the file is corrupt. If a backup exists, its
                    // result replaces this one; when the backup also fails, the returned error is
                    // the backup's own code. InvalidFileFormat stands only when there is no backup
                    // file.
                    error = Errors.InvalidFileFormat;
                    string bakFileName = LocationOfCurrentStatusFile + ".bak";
                    if (ZlpIOHelper.FileExists(bakFileName))
                    {
                        csi = Reader.readCurrentStatusFile(bakFileName, out error);
                        if (error == Errors.None)
                        {
                            error = Errors.ReadBackUpFile;
                            return csi;
                        }
                    }

                    return null;
                }
                #endregion

                #region nextID
                if (Next == '?')
                {
                    sbuild.Length = 0;
                    Next = statusStream.Read();
                    do
                    {
                        sbuild.Append((char)Next);                        
                        Next = statusStream.Read();
                    } while (!Delimiter.IS_DELIMITER(Next));

                    // Convert.ToUInt64 throws on non-numeric or negative text. That exception does
                    // not trigger a backup read; it leaves the method after the finally releases
                    // the lock.
                    csi.nextID = Convert.ToUInt64(sbuild.ToString());
                }
                else
                {
                    error = Errors.InvalidFileFormat;
                    string bakFileName = LocationOfCurrentStatusFile + ".bak";
                    if (ZlpIOHelper.FileExists(bakFileName))
                    {
                        csi = Reader.readCurrentStatusFile(bakFileName, out error);
                        if (error == Errors.None)
                        {
                            error = Errors.ReadBackUpFile;
                            return csi;
                        }
                    }

                    return null;
                }

                #endregion

                #region SkipToFull

                if (Next == '<')
                {
                    sbuild.Length = 0;
                    Next = statusStream.Read();
                    do
                    {
                        sbuild.Append((char)Next);                        
                        Next = statusStream.Read();
                    } while (!Delimiter.IS_DELIMITER(Next));

                    // SkipBegToLastFull is parsed as an Int32, while the two later counts are
                    // Int64, so a value above Int32.MaxValue here throws OverflowException.
                    csi.SkipBegToLastFull = Convert.ToInt32(sbuild.ToString());
                }
                else
                {
                    error = Errors.InvalidFileFormat;
                    string bakFileName = LocationOfCurrentStatusFile + ".bak";
                    if (ZlpIOHelper.FileExists(bakFileName))
                    {
                        csi = Reader.readCurrentStatusFile(bakFileName, out error);
                        if (error == Errors.None)
                        {
                            error = Errors.ReadBackUpFile;
                            return csi;
                        }
                    }

                    return null;
                }

                #endregion

                #region Full Srart Folder Amount

                if (Next == '>')
                {
                    sbuild.Length = 0;
                    Next = statusStream.Read();
                    do
                    {
                        sbuild.Append((char)Next);                        
                        Next = statusStream.Read();
                    } while (!Delimiter.IS_DELIMITER(Next) && Next != -1);

                    csi.SkipEndToLastFull = Convert.ToInt64(sbuild.ToString());
                }
                else
                {
                    error = Errors.InvalidFileFormat;
                    string bakFileName = LocationOfCurrentStatusFile + ".bak";
                    if (ZlpIOHelper.FileExists(bakFileName))
                    {
                        csi = Reader.readCurrentStatusFile(bakFileName, out error);
                        if (error == Errors.None)
                        {
                            error = Errors.ReadBackUpFile;
                            return csi;
                        }
                    }

                    return null;
                }

                #endregion

                #region CharCount in versionFile

                if (Next == '?')
                {
                    sbuild.Length = 0;
                    Next = statusStream.Read();
                    do
                    {
                        sbuild.Append((char)Next);                       
                        Next = statusStream.Read();
                    } while (!Delimiter.IS_DELIMITER(Next) && Next != -1);

                    csi.VersionFileStremCharCount = Convert.ToInt64(sbuild.ToString());
                }
                else
                {
                    error = Errors.InvalidFileFormat;
                    string bakFileName = LocationOfCurrentStatusFile + ".bak";
                    if (ZlpIOHelper.FileExists(bakFileName))
                    {
                        csi = Reader.readCurrentStatusFile(bakFileName, out error);
                        if (error == Errors.None)
                        {
                            error = Errors.ReadBackUpFile;
                            return csi;
                        }
                    }

                    return null;
                }





                #endregion
            }
            finally { Monitor.Exit(LocationOfCurrentStatusFile); }

            // Reached only when all five fields were parsed from this file itself, so None means
            // no backup was involved.
            error = Errors.None;
            return csi;
        }

        /// <summary>
        /// Gives back a currentStatusInfo based on the current versionFile
        /// </summary>
        /// <param name="SP"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static CurrentStatusInfo buildCurrentStatusFile(StoreParameters SP)
        {
            // Rebuilds the status values from the version list and the version data instead of
            // from the status file. final is the version with the latest Date, nextID the largest
            // change id in any version, SkipBegToLastFull the skipToFullAmnt of the last full
            // version, and the two counts are measured from the streams. Any exception, including
            // a null final or lastFull when the list is empty or has no full version, returns
            // null.
            try
            {
                CurrentStatusInfo CSI = new CurrentStatusInfo();
                Errors error;
                //read all the versions
                List<VersionInfo> versionList = Reader.readVersionInfoList(SP, out error);
                // Any error reading the list, such as NotReady when the list stream is absent,
                // yields null; this method has no out parameter to report which error it was.
                if (error != Errors.None) return null;

                VersionInfo final = null;
                ulong id = 0;
                VersionInfo lastFull = null;

                foreach (VersionInfo ver in versionList)
                {
                    if (final == null) final = ver;
                    // The strict > keeps the earlier list entry when two versions share a Date.
                    if (ver.Date > final.Date) final = ver;

                    foreach (ChangeInstruction chang in ver.ChangesInVersion)
                    {
                        // nextID is the maximum id over every change of every version, not only of
                        // the final one; for ids 3, 9 and 5 it becomes 9.
                        if (chang.id > id) id = chang.id;
                    }

                    // A version with skipToVersAmnt of 0 counts as a full one, and the last such
                    // version in list order wins.
                    if (ver.skipToVersAmnt == 0) lastFull = ver;
                }



                long versionFileChar = 0;
                // Locked on the shared version data stream, the same object that
                // ReadFolderUnitsInVersion locks, because both move its Position.
                lock (SP.versionFileStream)
                {
                    try
                    {
                        FileStream fs = SP.versionFileStream;
                        fs.Position = 0;
                        StreamReader versionStream = new StreamReader(fs);
                        // The counter is incremented before each Read, including the final Read
                        // that returns -1, so it ends one above the number of characters. For a
                        // three-character stream it reaches 4, and the subtraction further down
                        // corrects this.
                        do
                        {
                            versionFileChar++;
                        }
                        while (versionStream.Read() != -1);
                    }
                    catch (Exception e) { return null; }
                }

                CSI.version.versionName = final.versionName;
                CSI.nextID = id;
                CSI.SkipBegToLastFull = lastFull.skipToFullAmnt;
                DateTime yoles = DateTime.Now;
                ulong l;
                // The final version is replayed with the current time as the reference date and
                // bypass false, so the license checks inside may make it fail. l receives the byte
                // distance that method measures.
                Reader.ReadFolderUnitsInVersion(SP, final, out error, yoles, false, out l);
                if (error != Errors.None) return null;

                // l is a byte count, halved into two-byte UTF-16 units and then lowered by one;
                // for l = 200 this gives 99. An l of 0 or 1 makes the unsigned subtraction wrap,
                // Convert.ToInt64 then throws OverflowException, and the outer catch returns null.
                CSI.SkipEndToLastFull = Convert.ToInt64(l / 2 - 1);

                CSI.VersionFileStremCharCount = versionFileChar - 1;

                return CSI;
            }
            catch (Exception e) { return null; }
        }

        /// <summary>
        /// Gives back all the FolderUnits that make up the current stats that a certain VersionInfo offers
        /// </summary>
        /// <param name="ver"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static FolderUnitList ReadFolderUnitsInVersion(StoreParameters SP, VersionInfo Ver, out Errors error, DateTime yoles, bool bypass)
        {
            // Overload that measures the same way but discards the length.
            ulong a;
            return ReadFolderUnitsInVersion(SP, Ver, out error, yoles, bypass, out a); 
        }

        /// <summary>
        /// Rebuilds the set of folder units a version yields. It seeks to the version's full
        /// generation at skipToFullAmnt and replays that block's records; if the wanted version is
        /// a later one, it skips skipToVersAmnt characters to that version's block and replays its
        /// records too. Delete records remove by id, and every other record adds a unit. Each
        /// record is '|' change type, '?' id, '*' version, '"' or '&lt;' with the external
        /// location, then optional '&gt;' internal location, '&lt;' old location and '?' original
        /// monitor location.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static FolderUnitList ReadFolderUnitsInVersion(StoreParameters SP, VersionInfo Ver, out Errors error, DateTime yoles, bool bypass, out ulong length)
        {
            // Works on a copy made by the VersionInfo copy constructor; only its name and its two
            // skip amounts are read.
            VersionInfo ver = new VersionInfo(Ver);

            StringBuilder buildString = new StringBuilder();

            int Next;
            int lookAhead, temp;
            string verstr;
            ChangeInstruction change = new ChangeInstruction();
            FolderUnit folderInfo = new FolderUnit();
            bool atWantedVersion = false;

            length = 0;

            FolderUnitList units = new FolderUnitList();


            // -1 means the license value has not been fetched yet in this call. It is fetched at
            // most once, on the first record that needs it.
            int license = -1;

            VersionInfo Verr;
            // The version data stream is shared through StoreParameters, so all reading happens
            // under a lock on it and starts by setting Position.
            FileStream file = SP.versionFileStream;

            lock (file)
            {
                file.Position = 0;
                FileStream fs = file;
                // skipToFullAmnt is used as FileStream.Position, a byte offset, so it must point
                // at the '*' that opens the full generation's block.
                fs.Position = ver.skipToFullAmnt;
                // The reader is left undisposed; disposing a StreamReader would close the shared
                // stream underneath it.
                StreamReader reader = new StreamReader(fs, Encoding.Unicode);
                Next = reader.Read();
                if (Next == '*')
                {
                    buildString.Length = 0;
                    Next = reader.Read();
                    do
                    {
                        buildString.Append((char)Next);
                        Next = reader.Read();
                    } while (!Delimiter.IS_DELIMITER(Next));

                    verstr = buildString.ToString();
                    Util.debug("Reader", "Reader Vers " + verstr);

                    // If the wanted version is itself the full one, atWantedVersion is set here,
                    // and replay stops at the next '*' without any skip.
                    if (verstr.Equals(ver.versionName)) atWantedVersion = true;

                    // Verr follows whichever block is being replayed; its name and date feed the
                    // license checks for every record in that block.
                    Verr = Reader.readVersionInfo(SP, verstr, out error);
                    if (error != Errors.None) return null;
                }
                else
                {
                    error = Errors.InvalidFileFormat;
                    return null;
                }

                //=========================================


                do
                {
                    // change and folderInfo are reused for every record, which is why they are
                    // cleared here and why a copy is made when a unit is added.
                    change.clear();
                    folderInfo.clear();

                    //CHANGE================================
                    if (Next == '|')
                    {
                        buildString.Length = 0;
                        Next = reader.Read(); ;
                        do
                        {
                            buildString.Append((char)Next);
                            Next = reader.Read(); ;
                        } while (!Delimiter.IS_DELIMITER(Next));

                        string tempstr = buildString.ToString();
                        // Enum.IsDefined with a string matches only exact member names, so a
                        // numeric or differently cased type is rejected as InvalidFileFormat.
                        if (Enum.IsDefined(typeof(ChangeType), tempstr))
                        {
                            change.change = (ChangeType)Enum.Parse(typeof(ChangeType), tempstr);
                        }
                        else
                        {
                            error = Errors.InvalidFileFormat;
                            return null;
                        }
                    }
                    else
                    {
                        // End of stream, or a '*' where a record should start, means no record
                        // follows. continue in a do-while jumps to its condition, which is false
                        // for both values, so the loop ends.
                        if (Next == -1)
                        {
                            lookAhead = Next;
                            continue;
                        }
                        else if (Next == '*')
                        {
                            lookAhead = Next;
                            continue;
                        }
                        else
                        {
                            error = Errors.InvalidFileFormat;
                            return null;
                        }

                    }


                    //ID===================================
                    if (Next == '?')
                    {
                        buildString.Length = 0;
                        Next = reader.Read(); ;
                        do
                        {
                            buildString.Append((char)Next);
                            Next = reader.Read(); ;
                        } while (!Delimiter.IS_DELIMITER(Next));
                        // Convert.ToUInt64 throws on a malformed id. The exception leaves the
                        // method, and the lock statement releases the stream.
                        folderInfo.id = Convert.ToUInt64(buildString.ToString());

                    }
                    else
                    {
                        error = Errors.InvalidFileFormat;
                        return null;
                    }

                    //Version====================================
                    if (Next == '*')
                    {
                        buildString.Length = 0;
                        Next = reader.Read(); ;
                        do
                        {
                            buildString.Append((char)Next);
                            Next = reader.Read(); ;
                        } while (!Delimiter.IS_DELIMITER(Next));
                        folderInfo.version = buildString.ToString();
                    }
                    else
                    {
                        error = Errors.InvalidFileFormat;
                        return null;
                    }

                    if (Next == '"' || Next == '<')
                    {
                        // type keeps the marker character itself, '"' or '<', as an int. A '<'
                        // unit must also have the '>' internal location, which is checked below.
                        folderInfo.type = Next;
                        Next = reader.Read(); ;
                        buildString.Length = 0;
                        do
                        {
                            buildString.Append((char)Next);
                            Next = reader.Read(); ;
                        } while (!Delimiter.IS_DELIMITER(Next) && Next != -1);

                        folderInfo.externalLocation = buildString.ToString();
                    }
                    else
                    {
                        error = Errors.InvalidFileFormat;
                        return null;
                    }


                    // The license block runs only for a '>' record whose version gives
                    // TalveNixNumbers.calcRow(...) above 7 and whose date is more than 30 days
                    // from yoles in either direction. For a version dated 45 days before yoles,
                    // ts.TotalDays is 45 and the check applies.
                    if (Next == '>')
                    {
                        buildString.Length = 0;
                        const int intLicInfo = 7;
                        if (TalveNixNumbers.calcRow(Verr.versionName) > intLicInfo)
                        {

                            long diff = yoles.Ticks - Verr.date.Ticks;
                            diff = Math.Abs(diff);
                            TimeSpan ts = new TimeSpan(diff);
                            int thityDays = 30;


                            if (ts.TotalDays > thityDays)
                            {
                                // Secu.Rot is read once and cached in license. A -1 result is
                                // stored as -2, so the cache is not mistaken for "not yet fetched"
                                // on the next record.
                                if (license == -1)
                                {
                                    license = Secu.Rot;
                                    if (license == -1) license = -2;
                                }
                                
                                const int eulaLen = -1;
                                const int eulaLen2 = -2;
                                
                                
                                // Without bypass, a cached -1 or -2 fails the whole call with
                                // LicenseError.
                                if ((license == eulaLen || license == eulaLen2) && !bypass)
                                {
                                    error = Errors.LicenseError;
                                    return null;
                                }
                                // A positive license value makes the reader discard that many
                                // characters before the internal location; zero or a negative
                                // value discards none.
                                for (temp = 0; temp < license; temp++)
                                {
                                    Next = reader.Read();
                                }

                            }
                        }

                        Next = reader.Read(); ;
                        do
                        {
                            buildString.Append((char)Next);
                            Next = reader.Read(); ;
                        } while (!Delimiter.IS_DELIMITER(Next) && Next != -1);
                        folderInfo.internalLocation = buildString.ToString();

                        if (TalveNixNumbers.calcRow(Verr.versionName) > 7)
                        {
                            long diff = yoles.Ticks - Verr.date.Ticks;
                            diff = Math.Abs(diff);
                            TimeSpan ts = new TimeSpan(diff);
                            int thityDays = 30;


                            // A second condition on the same old, non-bypassed versions: the
                            // folder holding the internal location must exist, or the call fails
                            // with LicenseError.
                            if ((ts.TotalDays > thityDays) && !bypass && !ZlpIOHelper.DirectoryExists(ZlpPathHelper.GetDirectoryNameFromFilePath(folderInfo.internalLocation)))
                            {
                                error = Errors.LicenseError;
                                return null;
                            }
                        }
                    }
                    else if (folderInfo.type == '<')
                    {
                        error = Errors.InvalidFileFormat;
                        return null;
                    }


                    if (Next == '<')
                    {
                        buildString.Length = 0;
                        Next = reader.Read(); ;
                        do
                        {
                            buildString.Append((char)Next);
                            Next = reader.Read(); ;
                        } while (!Delimiter.IS_DELIMITER(Next) && Next != -1);
                        folderInfo.oldLocation = buildString.ToString();
                    }
                    else if (change.change == ChangeType.Rename)
                    {
                        error = Errors.InvalidFileFormat;
                        return null;
                    }


                    if (Next == '?')
                    {
                        buildString.Length = 0;
                        Next = reader.Read(); ;
                        do
                        {
                            buildString.Append((char)Next);
                            Next = reader.Read(); ;
                        } while (!Delimiter.IS_DELIMITER(Next) && Next != -1);

                        folderInfo.OriginalMonitorLocation = buildString.ToString();
                    }
        

                    // Replaying in file order means a later Delete cancels an earlier add of the
                    // same id. Added units are copies because folderInfo is cleared for the next
                    // record.
                    if (change.change == ChangeType.Delete)
                        units.Remove(folderInfo.id);
                    else
                        units.Add(new FolderUnit(folderInfo));
                


                    // read next Version info
                    if (Next == '*' && !atWantedVersion)
                    {
                        buildString.Length = 0;
                        for (temp = 0; temp < ver.skipToVersAmnt; temp++)
                        {
                            Next = reader.Read();
                            buildString.Append((char)Next);
                        }

                        buildString.Length = 0;
                        Next = reader.Read();
                        do
                        {
                            buildString.Append((char)Next);
                            Next = reader.Read(); ;
                        } while (!Delimiter.IS_DELIMITER(Next));

                        string s = buildString.ToString();
                        verstr = s;
                        Verr = Reader.readVersionInfo(SP, s, out error);
                        if (error != Errors.None) return null;

                        Util.debug("Writer", "RE vers" + verstr);

                        if (verstr.Equals(ver.versionName)) atWantedVersion = true;
                        else
                        {
                            error = Errors.InvalidFileFormat;
                            return null;
                        }
                    }

                    // Peek detects end of stream without consuming anything. The loop ends at a
                    // '*' once the wanted version is done, or at end of stream.
                    lookAhead = reader.Peek();
                } while (Next != '*' && lookAhead != -1);

                // length is the stream's byte Position after replay minus skipToVersAmnt;
                // buildCurrentStatusFile turns it into SkipEndToLastFull.
                length = Convert.ToUInt64(reader.BaseStream.Position - ver.skipToVersAmnt);
            }
            error = Errors.None;
            return units;
        }

        /// <summary>
        /// Reads the VersionInfo for a certain Version off the versionlist file
        /// </summary>
        /// <param name="SP"></param>
        /// <param name="VersionName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static VersionInfo readVersionInfo(StoreParameters SP, string VersionName, out Errors error)
        {
            // Scans the list from the start for the entry named VersionName. Each entry opens with
            // a '*' name and a '|' length, and a non-matching entry is skipped by reading that
            // many characters. A match is parsed through its optional '?' error list, '|' free
            // text, '|' changes and '|' program info, then the required '"' skipToVersAmnt, '<'
            // skipToFullAmnt and '?' date, and is returned at once.
            VersionInfo ver = new VersionInfo();
            ver.changesInVersion = new List<ChangeInstruction>();


            StreamReader reader = null;
            FileStream file = SP.VersionListFileStream;

            lock (file)
            {

                // Rewound to 0 on every call, because other methods leave the shared stream at
                // other positions.
                file.Position = 0;
                reader = null;


                reader = new StreamReader(file, Encoding.Unicode);



                StringBuilder buildStringVersion = new StringBuilder();
                string string_version;
                Int32 entryLength;

                int temp;
                do
                {
                    buildStringVersion.Length = 0;


                    #region Version
                    temp = reader.Read();
                    if (temp == '*')
                    {
                        temp = reader.Read();
                        do
                        {
                            buildStringVersion.Append((char)temp);
                            temp = reader.Read();
                        } while (!Delimiter.IS_DELIMITER(temp));
                        string_version = buildStringVersion.ToString();
                    }
                    else
                    {
                        error = Errors.InvalidFileFormat;
                        return null;
                    }

                    if (temp == '|')
                    {
                        buildStringVersion.Length = 0;
                        temp = reader.Read();
                        do
                        {
                            buildStringVersion.Append((char)temp);
                            temp = reader.Read();
                        } while (!Delimiter.IS_DELIMITER(temp));

                        // entryLength counts the characters after the delimiter that closed this
                        // length field, so other entries can be skipped without parsing them.
                        entryLength = Convert.ToInt32(buildStringVersion.ToString());
                    }
                    else
                    {
                        error = Errors.InvalidFileFormat;
                        return null;
                    }


                    #endregion

                    if (!string_version.Equals(VersionName))
                    {
                        // For an entry "*v1|120..." that is not wanted, 120 characters are read
                        // and dropped. Peek then shows -1 at the end of the list; otherwise the
                        // next iteration reads the next entry's '*'.
                        reader.Read(new char[entryLength], 0, entryLength);
                        temp = reader.Peek();
                        continue;
                    }
                    ver.versionName = string_version;

                    #region errorList

                    // A '?' right after the length opens the error list; an entry without errors
                    // goes straight on to the free-text '|'.
                    if (temp == '?')
                    {
                        int lastRead;
                        do
                        {
                            buildStringVersion.Length = 0;
                            temp = reader.Read();
                            do
                            {
                                buildStringVersion.Append((char)temp);
                                temp = reader.Read();
                            } while (!Delimiter.IS_DELIMITER(temp));

                            // Each error entry is a character count, then exactly that many
                            // characters of internal location, then a folder-unit record. Because
                            // it is length-counted, the location text may contain delimiter
                            // characters.
                            Int64 length = Convert.ToInt64(buildStringVersion.ToString());

                            buildStringVersion.Length = 0;
                            for (int i = 0; i < length; i++)
                            {
                                temp = reader.Read();
                                buildStringVersion.Append((char)temp);
                            }
                            string intloc = buildStringVersion.ToString();

                            // The character after the location must be the '|' that readFolderUnit
                            // expects as its change marker.
                            temp = reader.Read();
                            ChangeInstruction ins = Reader.readFolderUnit(reader, out error, temp, out lastRead);
                            if (error != Errors.None) return null;

                            // Keyed by folder-unit id, so two errors for one id keep the later
                            // one; the loop repeats until a unit ends on '|'.
                            ver.ErrorList[ins.folderUnit.id] = new ErrorInfo(intloc, ins);
                        } while (lastRead != '|');
                    }
                    #endregion


                    #region freeText

                    // Inline free-text content is skipped up to the next delimiter. The text
                    // itself comes from the separate file named by FreeTextFile(SP), when that
                    // file exists.
                    if (temp == '|')
                    {
                        do
                        {
                            temp = reader.Read();
                        } while (!Delimiter.IS_DELIMITER(temp));

                    }


                    if (ZlpIOHelper.FileExists(ver.FreeTextFile(SP)))
                        ver.freeText = Util.ReadFile(ver.FreeTextFile(SP));

                    #endregion

                    #region change Folder Units
                    if (temp == '|')
                    {
                        int lastRead;
                        do
                        {
                            // temp stays '|' across iterations, and the loop repeats only when
                            // lastRead is '|', so each call starts as though its own marker had
                            // just been read.
                            ver.changesInVersion.Add(Reader.readFolderUnit(reader, out error, temp, out lastRead));
                            if (error != Errors.None) return null;
                        } while (lastRead == '|');

                        // The character after the last unit becomes the marker tested by the
                        // sections below.
                        temp = lastRead;
                    }

                    #endregion

                    #region programInfo
                    if (temp == '|')
                    {
                        buildStringVersion.Length = 0;
                        temp = reader.Read();
                        do
                        {
                            buildStringVersion.Append((char)temp);
                            temp = reader.Read();
                        } while (!Delimiter.IS_DELIMITER(temp));

                        // Program info is length-counted like the error locations. One character
                        // is read before the loop and one more after each append, so temp ends on
                        // the character after the value.
                        Int64 length = Convert.ToInt64(buildStringVersion.ToString());

                        buildStringVersion.Length = 0;
                        temp = reader.Read();
                        for (int i = 0; i < length; i++)
                        {
                            buildStringVersion.Append((char)temp);
                            temp = reader.Read();
                        }
                        ver.programInfo = buildStringVersion.ToString();
                    }
                    #endregion


                    // The required trailing fields: '"' skipToVersAmnt, '<' skipToFullAmnt and '?'
                    // date. ReadFolderUnitsInVersion later uses the two amounts to find this
                    // version in the version data stream.
                    if (temp == '"')
                    {
                        buildStringVersion.Length = 0;
                        temp = reader.Read();
                        do
                        {
                            buildStringVersion.Append((char)temp);
                            temp = reader.Read();
                        } while (!Delimiter.IS_DELIMITER(temp));

                        ver.skipToVersAmnt = Convert.ToInt64(buildStringVersion.ToString());
                    }
                    else
                    {
                        error = Errors.InvalidFileFormat;
                        return null;
                    }

                    if (temp == '<')
                    {
                        buildStringVersion.Length = 0;
                        temp = reader.Read();
                        do
                        {
                            buildStringVersion.Append((char)temp);
                            temp = reader.Read();
                        } while (!Delimiter.IS_DELIMITER(temp));

                        ver.skipToFullAmnt = Convert.ToInt64(buildStringVersion.ToString());
                        error = Errors.None;
                    }
                    else
                    {
                        error = Errors.InvalidFileFormat;
                        return null;
                    }

                    if (temp == '?')
                    {
                        buildStringVersion.Length = 0;
                        temp = reader.Read();
                        do
                        {
                            buildStringVersion.Append((char)temp);
                            temp = reader.Read();
                        } while (!Delimiter.IS_DELIMITER(temp));

                        // The date is read as an Int64 and restored with DateTime.FromBinary.
                        ver.date = DateTime.FromBinary(Convert.ToInt64(buildStringVersion.ToString()));
                        error = Errors.None;
                        return ver;
                    }
                    else
                    {
                        error = Errors.InvalidFileFormat;
                        return null;
                    }



                } while (temp != -1);
            }
            // Reached only when the list ends without an entry of that name; a malformed entry
            // before it returns InvalidFileFormat instead.
            error = Errors.VersionNotFound;

            return null;
        }

        /// <summary>
        /// Reads the VersionList file and gives back all the VersionInfo lates one needed to to get
        /// the latest state wihch is found in the last full generation
        /// </summary>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<VersionInfo> readVersionInfoList(StoreParameters SP, out Errors error)
        {
            // Parses every entry of the version list, in order, into VersionInfo records, and
            // stops with a null result at the first malformed one.
            List<VersionInfo> versionList = new List<VersionInfo>();
            VersionInfo version = new VersionInfo();

            // Returns NotReady when the list stream has not been opened, so the caller gets null
            // instead of an exception from locking a null object.
            if (SP.VersionListFileStream == null)
            {
                error = Errors.NotReady;
                return null;
            }

            StreamReader reader = null;
            FileStream file = SP.VersionListFileStream;

            lock (file)
            {

                file.Position = 0;
                reader = null;


                reader = new StreamReader(file,Encoding.Unicode);



                StringBuilder buildStringVersion = new StringBuilder();
                string string_version;

                int temp;
                // The first character is read before the loop. After that, temp carries over from
                // the previous entry's date field into the '*' test, so the loop body never reads
                // an extra character at the start of an entry.
                temp = reader.Read();
                do
                {
                    version = new VersionInfo();
                    version.changesInVersion = new List<ChangeInstruction>();
                    buildStringVersion.Length = 0;


                    #region Version
                    if (temp == '*')
                    {
                        temp = reader.Read();
                        do
                        {
                            buildStringVersion.Append((char)temp);
                            temp = reader.Read();
                        } while (!Delimiter.IS_DELIMITER(temp));
                        string_version = buildStringVersion.ToString();
                    }
                    else
                    {
                        error = Errors.InvalidFileFormat;
                        return null;
                    }

                    if (temp == '|')
                    {
                        buildStringVersion.Length = 0;
                        temp = reader.Read();
                        do
                        {
                            buildStringVersion.Append((char)temp);
                            temp = reader.Read();
                        } while (!Delimiter.IS_DELIMITER(temp));

                        // The entry length is converted but not kept, since this method parses
                        // every entry in full. Non-numeric text still throws FormatException out
                        // of the method.
                        Convert.ToInt64(buildStringVersion.ToString());
                    }
                    else
                    {
                        error = Errors.InvalidFileFormat;
                        return null;
                    }

                    version.versionName = string_version;
                    #endregion


                    #region errorList

                    if (temp == '?')
                    {
                        int lastRead;
                        do
                        {
                            buildStringVersion.Length = 0;
                            temp = reader.Read();
                            do
                            {
                                buildStringVersion.Append((char)temp);
                                temp = reader.Read();
                            } while (!Delimiter.IS_DELIMITER(temp));

                            Int64 length = Convert.ToInt64(buildStringVersion.ToString());

                            buildStringVersion.Length = 0;
                            for (int i = 0; i < length; i++)
                            {
                                temp = reader.Read();
                                buildStringVersion.Append((char)temp);
                            }
                            string intloc = buildStringVersion.ToString();

                            temp = reader.Read();
                            ChangeInstruction ins = Reader.readFolderUnit(reader, out error, temp, out lastRead);
                            if (error != Errors.None) return null;

                            version.ErrorList[ins.folderUnit.id] = new ErrorInfo(intloc, ins);
                        } while (lastRead != '|');
                    }
                    #endregion


                    #region freeText

                    if (temp == '|')
                    {
                        do
                        {
                            temp = reader.Read();
                        } while (!Delimiter.IS_DELIMITER(temp));

                    }

                    // Free text is loaded from its own file for every version that has one, so
                    // listing many versions also reads many files.
                    if (ZlpIOHelper.FileExists(version.FreeTextFile(SP)))
                        version.freeText = Util.ReadFile(version.FreeTextFile(SP));



                    #endregion

                    #region change Folder Units
                    if (temp == '|')
                    {
                        int lastRead;
                        do
                        {
                            version.changesInVersion.Add(Reader.readFolderUnit(reader, out error, temp, out lastRead));
                            if (error != Errors.None) return null;
                        } while (lastRead == '|');

                        temp = lastRead;
                    }

                    #endregion

                    // Unlike readVersionInfo, this method reads no program-info section; after the
                    // changes, the '"' skipToVersAmnt field must follow directly.
                    if (temp == '"')
                    {
                        buildStringVersion.Length = 0;
                        temp = reader.Read();
                        do
                        {
                            buildStringVersion.Append((char)temp);
                            temp = reader.Read();
                        } while (!Delimiter.IS_DELIMITER(temp));

                        version.skipToVersAmnt = Convert.ToInt64(buildStringVersion.ToString());
                    }
                    else
                    {
                        error = Errors.InvalidFileFormat;
                        return null;
                    }

                    if (temp == '<')
                    {
                        buildStringVersion.Length = 0;
                        temp = reader.Read();
                        do
                        {
                            buildStringVersion.Append((char)temp);
                            temp = reader.Read();
                        } while (!Delimiter.IS_DELIMITER(temp));

                        version.skipToFullAmnt = Convert.ToInt64(buildStringVersion.ToString());
                        error = Errors.None;
                    }
                    else
                    {
                        error = Errors.InvalidFileFormat;
                        return null;
                    }

                    if (temp == '?')
                    {
                        buildStringVersion.Length = 0;
                        temp = reader.Read();
                        do
                        {
                            buildStringVersion.Append((char)temp);
                            temp = reader.Read();
                        } while (!Delimiter.IS_DELIMITER(temp));

                        version.date = DateTime.FromBinary(Convert.ToInt64(buildStringVersion.ToString()));
                        error = Errors.None;
                    }
                    else
                    {
                        error = Errors.InvalidFileFormat;
                        return null;
                    }

                    // An entry is added only after all its fields have parsed; the loop ends when
                    // the date field ran to end of stream.
                    versionList.Add(version);
                } while (temp != -1);
            }
            error = Errors.None;
            return versionList;
        }

        /// <summary>
        /// Gives back all the versions found in the VersionInfoList that make up a wanted monitor group.
        /// It stops when the versions that make up the wanted generation are read (version will be in the List)
        /// 
        /// </summary>
        /// <param name="VersionListFileStream"></param>
        /// <param name="inCludeError"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<string> readListMonitorGroupVersions(FileStream VersionListFileStream, bool inCludeError, out Errors error)
        {
            // Lists the names of all version-list entries, leaving out those with an error list
            // unless inCludeError is true. Each entry is read only as far as its free-text length,
            // and that many characters are then skipped to reach the next entry. On malformed
            // input, the names gathered so far are returned together with the error code.
            List<string> versionList = new List<string>();

            FileStream file = VersionListFileStream;

            lock (file)
            {

                file.Position = 0;
                StreamReader reader = new StreamReader(file, Encoding.Unicode);



                StringBuilder buildStringVersion = new StringBuilder();
                string version = "";
                int length;


                int temp;
                do
                {
                    bool hasErrors = false; ;
                    buildStringVersion.Length = 0;
                    temp = reader.Read();

                    version = null;

                    #region Version
                    if (temp == '*')
                    {
                        temp = reader.Read();
                        do
                        {
                            buildStringVersion.Append((char)temp);
                            temp = reader.Read();
                        } while (!Delimiter.IS_DELIMITER(temp));
                        version = buildStringVersion.ToString();
                    }
                    else
                    {
                        // A stream that ends where an entry should start is the normal end,
                        // reported as None. Any other character means a malformed tail: the rest
                        // of the stream is read into version but not added, and InvalidFileFormat
                        // is returned with the partial list.
                        if (temp == -1)
                            error = Errors.None;
                        else
                        {
                            buildStringVersion.Length = 0;
                            while (temp != -1)
                            {
                                buildStringVersion.Append((char)temp);
                                temp = reader.Read();
                            }
                            version = buildStringVersion.ToString();
                            error = Errors.InvalidFileFormat;
                        }
                        return versionList;
                    }

                    if (temp == '|')
                    {
                        buildStringVersion.Length = 0;
                        temp = reader.Read();
                        length = 0;
                        do
                        {
                            buildStringVersion.Append((char)temp);
                            temp = reader.Read();
                        } while (!Delimiter.IS_DELIMITER(temp));

                        // This entry length is parsed but then overwritten by the free-text length
                        // below, which is the value used to skip.
                        length = Convert.ToInt32(buildStringVersion.ToString());
                    }
                    else
                    {
                        error = Errors.InvalidFileFormat;
                        return versionList;
                    }

                    int lastRead;
                    // lastRead starts as the current character, so it has a defined value even
                    // when the entry has no errors.
                    lastRead = temp;

                    #endregion


                    #region errorList

                    // Each '?' starts one error entry: a count, that many characters of location,
                    // then a unit record parsed only to move the reader forward. temp takes the
                    // unit's lastRead, so another '?' repeats the loop.
                    do
                    {

                        if (temp == '?')
                        {
                            hasErrors = true;

                            buildStringVersion.Length = 0;
                            temp = reader.Read();
                            do
                            {
                                buildStringVersion.Append((char)temp);
                                temp = reader.Read();
                            } while (!Delimiter.IS_DELIMITER(temp));

                            length = Convert.ToInt32(buildStringVersion.ToString());

                            buildStringVersion.Length = 0;
                            for (int i = 0; i < length; i++)
                            {
                                temp = reader.Read();
                                buildStringVersion.Append((char)temp);
                            }

                            temp = reader.Read();

                            // readFolderUnit hands back a '?' followed by a digit as lastRead,
                            // which is how the next error entry is recognised here.
                            Reader.readFolderUnit(reader, out error, temp, out lastRead);
                            if (error != Errors.None) return versionList;
                            temp = lastRead;
                        }
                    } while (temp == '?');
                    #endregion


                    #region readFreeText

                    if (temp == '|')
                    {
                        buildStringVersion.Length = 0;
                        temp = reader.Read();
                        length = 0;
                        do
                        {
                            buildStringVersion.Append((char)temp);
                            temp = reader.Read();
                        } while (!Delimiter.IS_DELIMITER(temp));

                        // This length is the number of characters still left in the entry; they
                        // are skipped after the name is recorded.
                        length = Convert.ToInt32(buildStringVersion.ToString());
                    }
                    else
                    {
                        error = Errors.InvalidFileFormat;
                        return versionList;
                    }
                    #endregion

                    // Reads as (hasErrors && inCludeError) || !hasErrors: error-free versions are
                    // always listed, and versions with errors only when inCludeError is true.
                    if (hasErrors && inCludeError == true || !hasErrors)
                    {
                        if (version != null) versionList.Add(version);
                    }

                    // Skips the rest of the entry. temp still holds the delimiter after the
                    // length, so the loop ends only if that was end of stream, and the next pass
                    // reads the following '*'.
                    reader.Read(new char[length], 0, length);
                } while (temp != -1);
            }
            error = Errors.None;
            return versionList;
        }

        /// <summary>
        /// is an alternitif sollution for not getting all the version info to find a certain Folder units Info/change in a certain version.
        /// it givesback the complete List of the FolderUnitVersion File
        /// </summary>
        /// <param name="SP"></param>
        /// <param name="Fui"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IList<ChangeInstruction> readFolderUnitVersion(StoreParameters SP, FolderUnit Fui, out Errors error, DateTime awef)
        {
            // Reads the whole history file of one folder unit, named by its id inside
            // LocationOfFileVersionFiles, into ChangeInstructions. Each record is '*' version, '|'
            // number, '<', optional '?' error code, '*' first MG version, '?' time, '|' external
            // location, optional '>' value and '|' change-type name. Any failure gives null with
            // an error code, except a missing file.
            StreamReader reader = null;
            FileStream stream = null;
            try
            {
                string fileVersionFolder = SP.LocationOfFileVersionFiles;

                // No history file means no recorded changes: the result is null with Errors.None,
                // so a null result is a failure only when error is not None.
                if (!ZlpIOHelper.FileExists(fileVersionFolder + Path.DirectorySeparatorChar + Fui.id.ToString()))
                {
                    error = Errors.None;
                    return null;
                }

                ulong id = Fui.id;
                List<ChangeInstruction> list = new List<ChangeInstruction>();

                // The lock object is the interned path string, so every caller that builds the
                // same path, readListFolderUnitVersions included, locks the same object.
                lock (string.Intern(fileVersionFolder + Path.DirectorySeparatorChar + id.ToString()))
                {

                    try
                    {
                        stream = Win32File.Open(fileVersionFolder + Path.DirectorySeparatorChar + id.ToString(), FileMode.Open, FileAccess.Read, FileShare.Read);
                    }
                    catch (FileNotFoundException e)
                    {

                        error = Errors.FileNotFound;
                        if (stream != null) stream.Close();
                        return null;
                    }
                    catch (Exception ex)
                    {
                        error = Errors.Exception;
                        if (stream != null) stream.Close();
                        return null;
                    }    

                    reader = new StreamReader(stream, Encoding.Unicode);

                    StringBuilder buildString = new StringBuilder();

                    int Next;


                    Next = reader.Read();
                    do
                    {
                        ChangeInstruction change = new ChangeInstruction();

                        #region version
                        // The first '*' field is the record's own version, stored as
                        // folderUnit.version.
                        if (Next == '*')
                        {
                            buildString.Length = 0;
                            Next = reader.Read();
                            do
                            {
                                buildString.Append((char)Next);
                                Next = reader.Read();
                            } while (!Delimiter.IS_DELIMITER(Next));

                            string version = buildString.ToString();
                            change.folderUnit = new FolderUnit();
                            change.folderUnit.version = version;
                        }
                        else
                        {
                            error = Errors.InvalidFileFormat;
                            reader.Close();
                            return null;
                        }
                        #endregion

                        #region externalLocation
                        if (Next == '|')
                        {
                            buildString.Length = 0;
                            Next = reader.Read();
                            do
                            {
                                buildString.Append((char)Next);
                                Next = reader.Read();
                            } while (!Delimiter.IS_DELIMITER(Next));

                            try
                            {
                                // Only checked to be an Int64; the value is not stored.
                                Convert.ToInt64(buildString.ToString());
                            }
                            catch
                            {
                                error = Errors.Exception;
                                reader.Close();                                
                                return null;
                            }
                        }
                        else
                        {
                            error = Errors.InvalidFileFormat;
                            reader.Close();
                            return null;
                        }
                        #endregion

                        #region internal location

                        // The '<' marker carries no value here. Only the marker is consumed, and
                        // the next character must open the error-code or first-MG-version field.
                        if (Next == '<')
                        {
                            buildString.Length = 0;
                            Next = reader.Read();
                        }
                        else
                        {
                            error = Errors.InvalidFileFormat;
                            reader.Close();
                            return null;
                        }
                        #endregion

                        #region original MG Version
                        // Optional; when it is absent, the '*' test below runs on the same
                        // character.
                        if (Next == '?')
                        {
                            buildString.Length = 0;
                            Next = reader.Read();
                            do
                            {
                                buildString.Append((char)Next);
                                Next = reader.Read();
                            } while (!Delimiter.IS_DELIMITER(Next));

                            try
                            {
                                change.folderUnit.errorCode = Convert.ToInt32(buildString.ToString());
                            }
                            catch { error = Errors.Exception; reader.Close(); return null; }

                        }
                        #endregion


                        #region version
                        // The second '*' field holds firstMGVersion, which DetermineChangeType
                        // looks up as a version name.
                        if (Next == '*')
                        {
                            buildString.Length = 0;
                            Next = reader.Read();
                            do
                            {
                                buildString.Append((char)Next);
                                Next = reader.Read();
                            } while (!Delimiter.IS_DELIMITER(Next));

                            change.folderUnit.firstMGVersion = buildString.ToString();
                        }
                        else
                        {
                            error = Errors.InvalidFileFormat;
                            reader.Close();
                            return null;
                        }

                        #endregion

                        #region time
                        if (Next == '?')
                        {
                            buildString.Length = 0;
                            Next = reader.Read();
                            do
                            {
                                buildString.Append((char)Next);
                                Next = reader.Read();
                            } while (!Delimiter.IS_DELIMITER(Next));

                            try
                            {
                                // time is restored with DateTime.FromBinary from its Int64 text;
                                // text that does not parse reports Exception.
                                change.folderUnit.time = DateTime.FromBinary(Convert.ToInt64(buildString.ToString()));
                            }
                            catch { error = Errors.Exception; reader.Close(); return null; }
                        }
                        else
                        {
                            error = Errors.InvalidFileFormat;
                            reader.Close();
                            return null;
                        }
                        #endregion

                        #region externalLocation and change
                        //extLoc

                        if (Next == '|')
                        {
                            buildString.Length = 0;
                            Next = reader.Read();

                            do
                            {
                                buildString.Append((char)Next);
                                Next = reader.Read();
                            } while (!Delimiter.IS_DELIMITER(Next));

                            change.folderUnit.externalLocation = buildString.ToString();

                        }
                        else
                        {
                            error = Errors.InvalidFileFormat;
                            reader.Close();
                            return null;
                        }

                        // An optional '>' value is read and then dropped.
                        if (Next == '>')
                        {
                            buildString.Length = 0;
                            Next = reader.Read();

                            do
                            {
                                buildString.Append((char)Next);
                                Next = reader.Read();
                            } while (!Delimiter.IS_DELIMITER(Next));

                            string s = buildString.ToString();
                        }



                        if (Next == '|' )
                        {
                            buildString.Length = 0;
                            Next = reader.Read();

                            do
                            {
                                buildString.Append((char)Next);
                                Next = reader.Read();
                            } while (!Delimiter.IS_DELIMITER(Next));

                            string s = buildString.ToString();

                            try
                            {
                                // Enum.Parse, unlike the IsDefined test used in the other parsers,
                                // also accepts numeric text, even numbers that name no member. A
                                // name that fails to parse reports Exception.
                                change.change = (ChangeType)Enum.Parse(typeof(ChangeType), s);
                            }
                            catch (Exception e)
                            {
                                error = Errors.Exception; reader.Close(); return null; 
                            }
                        }
                        else
                        {
                            error = Errors.InvalidFileFormat;
                            reader.Close();
                            return null;
                        }


                        // The record does not store the unit type, so every entry copies it from
                        // Fui.
                        change.folderUnit.type = Fui.type;

                        #endregion

                        // Records repeat until the change-type field ends at end of stream.
                        list.Add(change);
                    } while (Next != -1);


                    reader.Close();
                    reader.Dispose();
                }

                error = Errors.None;

                return list;
            }
            catch
            {

                // Exceptions from anywhere in the body, such as a read error, end up here. reader
                // or stream may still be null, and the empty catches absorb the resulting failures
                // of Close.
                error = Errors.Exception;
                try { reader.Close(); } catch { }
                try { stream.Close(); } catch { }
                
                return null;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static ChangeType DetermineChangeType(StoreParameters SP, ChangeInstruction UtilChange, ulong id, DateTime awef)
        {
            // Classifies a change by comparing it with the version named in its firstMGVersion,
            // whose folder units are rebuilt. An id missing there gives Delete, a different
            // external location gives Rename, a version other than "0" gives Change, and otherwise
            // the result is Add. Any read error, including a LicenseError from the replay, leaves
            // None.
            ChangeType type = ChangeType.None;
            Errors error;
            VersionInfo ver = Reader.readVersionInfo(SP, UtilChange.folderUnit.firstMGVersion, out error);
            if (error == Errors.None)
            {
                FolderUnitList units = Reader.ReadFolderUnitsInVersion(SP, ver, out error, awef, false);
                if (error == Errors.None)
                {
                    FolderUnit unit = units.FolderUnitFromID(id);
                    if (unit == null)
                        type = ChangeType.Delete;
                    else if (!unit.externalLocation.Equals(UtilChange.folderUnit.externalLocation))
                        type = ChangeType.Rename;
                    else if (!UtilChange.folderUnit.version.Equals("0"))
                        type = ChangeType.Change;
                    else
                        type = ChangeType.Add;
                }
            }
            return type;
        }

        /// <summary>
        /// Gives back the versions in the FolderUnitVersion file that directly follow a given version
        /// </summary>
        /// <param name="LocationOfFileVersionFiles"></param>
        /// <param name="id"></param>
        /// <param name="FromVers"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IList<string> readListFolderUnitVersions(string LocationOfFileVersionFiles, ulong id, string FromVers, out Errors error)
        {
            // Without a history file there are no versions to list: the result is null with None.
            if (!ZlpIOHelper.FileExists(LocationOfFileVersionFiles + Path.DirectorySeparatorChar + id.ToString()))
            {
                error = Errors.None;
                return null;
            }

            // Collects the version names in unit id's history file for which
            // Namer.DirectNext(FromVers, version, '_') holds, skipping each record's body by its
            // stored length.
            List<string> versions = new List<string>();

            // Uses the same interned-path lock as readFolderUnitVersion, so the two do not overlap
            // on one unit's file.
            lock (string.Intern(LocationOfFileVersionFiles + Path.DirectorySeparatorChar + id.ToString()))
            {
                FileStream stream = null;
                try
                {
                    stream = Win32File.Open(LocationOfFileVersionFiles + Path.DirectorySeparatorChar + id.ToString(), FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                catch (FileNotFoundException)
                {
                    error = Errors.FileNotFound;
                    return null;
                }
                catch (Exception)
                {
                    error = Errors.Exception;
                    return null;
                }

                StreamReader reader = new StreamReader(stream, Encoding.Unicode);
                StringBuilder buildString = new StringBuilder();
                long skip = 0;

                int Next;
                Next = reader.Read();
                do
                {
                    // Every record starts with '*' and the version name; anything else is
                    // InvalidFileFormat.
                    if (Next == '*')
                    {
                        buildString.Length = 0;
                        Next = reader.Read();
                        do
                        {
                            buildString.Append((char)Next);
                            Next = reader.Read();
                        } while (!Delimiter.IS_DELIMITER(Next));

                        string version = buildString.ToString();
                        if (Namer.DirectNext(FromVers, version, '_'))
                            versions.Add(version);
                    }
                    else
                    {
                        error = Errors.InvalidFileFormat;
                        reader.Close();
                        return null;
                    }

                    if (Next == '|')
                    {
                        buildString.Length = 0;
                        Next = reader.Read();
                        do
                        {
                            buildString.Append((char)Next);
                            Next = reader.Read();
                        } while (!Delimiter.IS_DELIMITER(Next));

                        // skip is the number of characters in the rest of the record after this
                        // field's delimiter.
                        skip = Convert.ToInt64(buildString.ToString());
                    }
                    else
                    {
                        error = Errors.InvalidFileFormat;
                        reader.Close();
                        return null;
                    }

                    // The loop discards the record body. The extra Read after it must land on the
                    // next record's '*', or on -1, which ends the scan.
                    for (int i = 0; i < skip; i++)
                    {
                        Next = reader.Read();
                    }
                    Next = reader.Read();
                } while (Next != -1);

                reader.Close();
                reader.Dispose();
            }

            error = Errors.None;
            return versions;
        }

        /// <summary>
        /// MOST IMPORTANT FUNCTION never swith this for the internal business logic version.
        /// it is less error prone! but does not give back all the folder unit info!!
        /// this func asumes that tha reader is a binary reader that has the streamposition
        /// at relative pos where versionname is.
        /// 
        /// TimeComsuming!
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static ChangeInstruction readFolderUnit(FileStream reader, out Errors error)
        {

            
            // Byte-level variant of the record parser. ReadByte turns each byte into one char, so
            // it handles single-byte text, unlike the UTF-16 StreamReader overload. The fields
            // come in the same order: '|' type, '?' id, '*' version, '"' or '<' external location,
            // optional '>' internal location, optional '<' old location and optional '?' original
            // monitor location.
            ChangeInstruction change = new ChangeInstruction();
            FolderUnit folder = new FolderUnit();
            StringBuilder buildString = new StringBuilder();

            int Next;

            Next = reader.ReadByte();
               
            #region change
            if (Next == '|')
            {
                buildString.Length = 0;
                Next = reader.ReadByte();
                do
                {
                    buildString.Append((char)Next);
                    Next = reader.ReadByte();
                } while (!Delimiter.IS_DELIMITER(Next));

                string s = buildString.ToString();
                if (Enum.IsDefined(typeof(ChangeType), s))
                {
                    change.change = (ChangeType)Enum.Parse(typeof(ChangeType), s);
                }
                else { error = Errors.InvalidFileFormat; return null; }
            }
            else { error = Errors.InvalidFileFormat; return null; }
            #endregion

            #region id

            if (Next == '?')
            {
                buildString.Length = 0;
                Next = reader.ReadByte();
                do
                {
                    buildString.Append((char)Next);
                    Next = reader.ReadByte();
                } while (!Delimiter.IS_DELIMITER(Next));
                folder.id = Convert.ToUInt64(buildString.ToString());

            }
            else { error = Errors.InvalidFileFormat; return null; }
            #endregion

            #region version

            if (Next == '*')
            {
                buildString.Length = 0;
                Next = reader.ReadByte();
                do
                {
                    buildString.Append((char)Next);
                    Next = reader.ReadByte();
                } while (!Delimiter.IS_DELIMITER(Next));
                folder.version = buildString.ToString();
            }
            else { error = Errors.InvalidFileFormat; return null; }
            #endregion

            #region externalLocation

            // The type marker is stored as read, and values end at a delimiter or at end of
            // stream, as in ReadFolderUnitsInVersion.
            if (Next == '"' || Next == '<')
            {
                folder.type = Next;
                buildString.Length = 0;
                Next = reader.ReadByte();
                do
                {
                    buildString.Append((char)Next);
                    Next = reader.ReadByte();
                } while (!Delimiter.IS_DELIMITER(Next) && Next != -1);

                folder.externalLocation = buildString.ToString();

            }
            else { error = Errors.InvalidFileFormat; return null; }


            // A '>' internal location is required only for a '<' type, and a '<' old location only
            // for Rename.
            if (Next == '>')
            {
                buildString.Length = 0;
                Next = reader.ReadByte();
                do
                {
                    buildString.Append((char)Next);
                    Next = reader.ReadByte();
                } while (!Delimiter.IS_DELIMITER(Next) && Next != -1);

                folder.internalLocation = buildString.ToString();

            }
            else if (folder.type == '<')
            { error = Errors.InvalidFileFormat; return null; }


            if (Next == '<')
            {
                buildString.Length = 0;
                Next = reader.ReadByte();
                do
                {
                    buildString.Append((char)Next);
                    Next = reader.ReadByte();
                } while (!Delimiter.IS_DELIMITER(Next) && Next != -1);

                folder.oldLocation = buildString.ToString();
            }
            else if (change.change == ChangeType.Rename)
            { error = Errors.InvalidFileFormat; return null; }


            if (Next == '?')
            {
                buildString.Length = 0;
                Next = reader.ReadByte();
                do
                {
                    buildString.Append((char)Next);
                    Next = reader.ReadByte();
                } while (!Delimiter.IS_DELIMITER(Next) && Next != -1);

                folder.OriginalMonitorLocation = buildString.ToString();
            }

            // Steps back one byte so that the byte which ended the last field is read again by the
            // caller as the start of whatever follows.
            reader.Position = reader.Position - 1;

            change.folderUnit = folder;
            error = Errors.None;
            #endregion

            return change;
        }

        /// <summary>
        /// MOST IMPORTANT FUNCTION never swith this for the internal business logic version.
        /// it is less error prone! but does not give back all the folder unit info!!
        /// this func asumes that tha reader is a binary reader that has the streamposition
        /// at relative pos where versionname is.
        /// 
        /// TimeComsuming!
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static ChangeInstruction readFolderUnit(StreamReader reader, out Errors error, int read, out int lastRead)
        {
            // Parses one folder-unit record from a UTF-16 reader. The caller has already read the
            // record's first character and passes it as read. On success, lastRead holds the first
            // character after the record, which tells the caller whether another record, an error
            // entry or the next section follows; on failure, lastRead stays -1 and null is
            // returned.
            ChangeInstruction change = new ChangeInstruction();

            FolderUnit folder = new FolderUnit();
            StringBuilder buildString = new StringBuilder();

            int Next;
            lastRead = -1;

            Next = read;

            #region change
            if (Next == '|')
            {
                buildString.Length = 0;
                Next = reader.Read();
                do
                {
                    buildString.Append((char)Next);
                    Next = reader.Read();
                } while (!Delimiter.IS_DELIMITER(Next));
                string s = buildString.ToString();
                if (Enum.IsDefined(typeof(ChangeType), s))
                {
                    change.change = (ChangeType)Enum.Parse(typeof(ChangeType), s);
                }
                else { error = Errors.InvalidFileFormat; return null; }
            }
            else { error = Errors.InvalidFileFormat; return null; }
            #endregion

            #region id

            if (Next == '?')
            {
                buildString.Length = 0;
                Next = reader.Read();
                do
                {
                    buildString.Append((char)Next);
                    Next = reader.Read();
                } while (!Delimiter.IS_DELIMITER(Next));
                folder.id = Convert.ToUInt64(buildString.ToString());
            }
            else { error = Errors.InvalidFileFormat; return null; }
            #endregion

            #region version

            if (Next == '*')
            {
                buildString.Length = 0;
                Next = reader.Read();
                do
                {
                    buildString.Append((char)Next);
                    Next = reader.Read();
                } while (!Delimiter.IS_DELIMITER(Next));
                folder.version = buildString.ToString();
            }
            else { error = Errors.InvalidFileFormat; return null; }
            #endregion

            #region externalLocation

            // From the external location on, values are read with Peek. The loop stops when the
            // character after the current one is a delimiter; the current character is appended
            // after the loop, and the delimiter is then consumed into Next. For "ab>": 'a' is
            // appended, Next becomes 'b', Peek sees '>', 'b' is appended, and Read returns '>'.
            if (Next == '"' || Next == '<')
            {
                folder.type = Next;
                buildString.Length = 0;
                Next = reader.Read();
                do
                {
                    buildString.Append((char)Next);
                    Next = reader.Read();
                } while (!Delimiter.IS_DELIMITER(reader.Peek()) && Next != -1);
                buildString.Append((char)Next);


                folder.externalLocation = buildString.ToString();
                
                Next = reader.Read();
            }
            else { error = Errors.InvalidFileFormat; return null; }


            // The '>' and '<' fields use the same Peek-based reading, leaving Next on the marker
            // of the following field.
            if (Next == '>')
            {
                buildString.Length = 0;
                Next = reader.Read();
                do
                {
                    buildString.Append((char)Next);
                    Next = reader.Read();
                } while (!Delimiter.IS_DELIMITER(reader.Peek()) && Next != -1);
                buildString.Append((char)Next);

                Next = reader.Read();
                folder.internalLocation = buildString.ToString();

            }
            else if (folder.type == '<')
            { error = Errors.InvalidFileFormat; return null; }


            if (Next == '<')
            {
                buildString.Length = 0;
                Next = reader.Read();
                do
                {
                    buildString.Append((char)Next);
                    Next = reader.Read();
                } while (!Delimiter.IS_DELIMITER(reader.Peek()) && Next != -1);
                buildString.Append((char)Next);

                Next = reader.Read();
                folder.oldLocation = buildString.ToString();
            }
            else if (change.change == ChangeType.Rename)
            { error = Errors.InvalidFileFormat; return null; }


            if (Next == '?')
            {
                // A '?' followed by a digit is not an original monitor location. Next stays '?'
                // and is handed back as lastRead, which the error-list loops read as the start of
                // the next error entry's count.
                if (!Char.IsDigit((char)reader.Peek()))
                {
                    buildString.Length = 0;
                    Next = reader.Read();
                    do
                    {
                        buildString.Append((char)Next);
                        Next = reader.Read();
                    } while (!Delimiter.IS_DELIMITER(reader.Peek()) && Next != -1);
                    buildString.Append((char)Next);

                    Next = reader.Read();
                    folder.OriginalMonitorLocation = buildString.ToString();
                }
            }
            #endregion


            // A '*' starts the filtered list, whose items each consist of a length, a delimiter
            // and that many characters, repeated while another '*' follows. For a length of 3
            // followed by "abc", "abc" is added; a length that will not parse reports
            // InvalidFileFormat.
            if (Next == '*')
            {
                buildString.Length = 0;
                change.FilteredList = new List<string>();
                long length = 0;
                while (true)
                {
                    Next = reader.Read();
                    if (!Delimiter.IS_DELIMITER(Next))
                    {
                        buildString.Append((char)Next);
                        // End of stream also ends the length text, so the conversion below still
                        // runs on whatever was gathered.
                        if (Next != -1) continue;
                    }

                    try
                    {
                        length = Convert.ToInt64(buildString.ToString());                            
                    }
                    catch (Exception)
                    {
                        error = Errors.InvalidFileFormat; return null;
                    }
                    buildString.Length = 0;
                    for (long i = 0; i < length; i++)
                    {
                        Next = reader.Read();
                        buildString.Append((char)Next);
                    }
                    change.FilteredList.Add(buildString.ToString());
                    buildString.Length = 0;
                    // The character after an item either starts another item ('*') or ends the
                    // list and becomes lastRead.
                    Next = reader.Read();
                    if (Next != '*') break;
                }
            }

            change.folderUnit = folder;
            error = Errors.None;

            lastRead = Next;
            return change; 
        }
     
     
        #endregion

        #region Static Members

        /// <summary>
        /// The header versions that readHeader accepts; the header's first field must parse to one
        /// of these.
        /// </summary>
        public static readonly int[] READER_VERSION = new int[] { 0, 1 }; 
        #endregion

        #region File Reader

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static UserVersion readUserVersion(StoreParameters SP)
        {
            // A missing user-version file gives null, and so does any failure to open or
            // deserialize, since the catch returns null for every exception.
            if (!ZlpIOHelper.FileExists(SP.LocationOfUserVersionFile))
                return null;

            try
            {
                using (FileStream fileStream = Win32File.Open(SP.LocationOfUserVersionFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bformatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    // A file holding some other type makes the cast throw InvalidCastException,
                    // which the catch also turns into null.
                    return (UserVersion)bformatter.Deserialize(fileStream);
                }
            }
            catch (Exception e)
            {
                return null;
            }

        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Filter readFilter(StoreParameters SP)
        {
            // Follows the same pattern as readUserVersion. The inner catch turns deserialize or
            // cast failures into null while still inside the using block, so the stream is closed
            // either way.
            if (!ZlpIOHelper.FileExists(SP.LocationOfFilterFile))
                return null;

            try
            {
                using (FileStream fileStream = Win32File.Open(SP.LocationOfFilterFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bformatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    try
                    {
                        return (Filter)bformatter.Deserialize(fileStream);
                    }
                    catch
                    { return null; }
                }
            }
            catch (Exception e)
            {
                return null;
            }

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MGProperties readMGProperties(StoreParameters SP)
        {
            // LocationOfMGPropertiesFile is set by readHeader only when the header had the '*'
            // section after its version.
            if (!ZlpIOHelper.FileExists(SP.LocationOfMGPropertiesFile))
                return null;

            try
            {
                using (FileStream fileStream = Win32File.Open(SP.LocationOfMGPropertiesFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bformatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    try
                    {
                        return (MGProperties)bformatter.Deserialize(fileStream);
                    }
                    catch
                    { return null; }
                }
            }
            catch (Exception e)
            {
                return null;
            }

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Dictionary<string, string> readProgramInfo(string Version, StoreParameters SP)
        {
            // Reads a program-info file of repeated key/value pairs, each part written as '$', a
            // decimal length, '$', and then exactly that many characters. For "$3$abc$2$xy" the
            // result maps "abc" to "xy". Any deviation, an empty file included, closes the stream
            // and returns null.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            int length = 0;
            StringBuilder buildString = new StringBuilder();
            if (!ZlpIOHelper.FileExists(Util.ProgramInformationFileName(SP, Version)))
                return null;

            int Next;

            // Opened outside any try, so an open failure after the existence check throws to the
            // caller.
            FileStream fileStream = Win32File.Open(Util.ProgramInformationFileName(SP, Version), FileMode.Open, FileAccess.Read, FileShare.Read);
            StreamReader reader = new StreamReader(fileStream, Encoding.Unicode);

            #region Read
            do
            {
                Next = reader.Read();

                if (Next != '$')
                {
                    fileStream.Close();
                    return null;
                }

                buildString.Length = 0;
                Next = reader.Read();
                do
                {
                    buildString.Append((char)Next);
                    // The digits run up to the next '$'; reaching end of stream first means the
                    // file is truncated.
                    Next = reader.Read();
                } while (Next != '$' && Next != -1);

                if (Next == -1)
                {
                    fileStream.Close();
                    return null;
                }
                try
                {
                    length = Convert.ToInt32(buildString.ToString());
                }
                catch (Exception e)
                {
                    fileStream.Close();
                    return null;
                }
                buildString.Length = 0;
                // Keys and values are length-counted, so they may themselves contain '$'.
                for (int i = 0; i < length; i++)
                {
                    buildString.Append((char)reader.Read());
                }
                string key = buildString.ToString();

                Next = reader.Read();

                if (Next != '$')
                {
                    fileStream.Close();
                    return null;
                }

                buildString.Length = 0;
                Next = reader.Read();
                do
                {
                    buildString.Append((char)Next);
                    Next = reader.Read();
                } while (Next != '$' && Next != -1);

                if (Next == -1)
                {
                    fileStream.Close();
                    return null;
                }
                try
                {
                    length = Convert.ToInt32(buildString.ToString());
                }
                catch (Exception e)
                {
                    fileStream.Close();
                    return null;
                }
                buildString.Length = 0;
                for (int i = 0; i < length; i++)
                {
                    buildString.Append((char)reader.Read());
                }
                // A repeated key keeps its last value.
                dict[key] = buildString.ToString();

                // Peek decides whether another pair follows without consuming its '$', which the
                // next pass reads and checks.
                Next = reader.Peek();
            } while (Next != -1);
            #endregion
            fileStream.Close();
            return dict;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string readFreeTextForVersion(StoreParameters SP, string version)
        {
            // Free text is kept in a separate file for each version; the result is null when that
            // file does not exist.
            if (ZlpIOHelper.FileExists(VersionInfo.FreeTextFile(SP, version)))
                return Util.ReadFile(VersionInfo.FreeTextFile(SP, version));

            return null;
        }

        #endregion
    }

}
