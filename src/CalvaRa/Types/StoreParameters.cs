/*
 * Plain holder of public fields passed between code that stores a monitor group. It holds path
 * strings for the header, version, status, filter, index, properties and temporary files, open
 * version FileStreams, the pending change list, and the last full FolderUnitList. It also holds a
 * callback, a search indexer and flags. It has no behaviour and no serialisation attributes.
 */
using System;
using System.Collections.Generic;
using CalvaRa.WCFContracts;
using System.IO;

namespace CalvaRa.Types
{
    public class StoreParameters {
        public string nameOfMonitorGroup;
        public string LocationOfHeaderFile;
        public string LocationToStoreFiles;
        public string LocationOfVersionFile;
        public string LocationOfVersionList;
        public string LocationOfFileVersionFiles;
        public string LocationOfCurrentStatusFile;
        public string LocationOfTmp;
        public String FreeTextFldrLocation;
        public String FreeTextExtention;
        public string LocationOfUserVersionFile;
        public string LocationOfFilterFile;
        public string LocationOfCtmp;
        /// <summary>
        /// Defaults to 0, and no range is enforced here.
        /// </summary>
        public int MaxAmountOfFilesPerFolder;

        public IList<String> MonitorLocations;

        public IList<ChangeInstruction> Changes;
        public FolderUnitList LastFullWrite;

        public ExteroirRequest monitorGroup;

        public String LocationOfProgramInfo;
        public String ProgramInfoExtention;

        public FileStream versionFileStream;

        public FileStream VersionListFileStream;

        public CalvaRaCallBack callBa;

        public string LocationOfIndex;

        public SearchIndexer SearchI;

        public bool DontMonitor;

        public Dictionary<String, String> ReanameMoni;

        public CalvaRa FolderTr;

        public String LocationOfMGPropertiesFile;

        public bool Error;
    }
}
