/*
 * Keeps a set of FolderUnit items indexed two ways: by numeric id and by external location string.
 * Add and the Remove overloads keep both dictionaries in step. Count, CopyTo, GetFolderUnit and
 * enumeration all read the id dictionary, so a unit reachable only by location is not counted or
 * enumerated. UpdateWithExistingFolderUnit matches a batch of incoming units to stored ones by id,
 * removes or adds entries, and rebuilds one unit's location from stored path parts. It returns the
 * changes it found as ChangeInstruction items. The two dictionaries are created lazily by the
 * private pFolderUnit… properties, so members go through those properties rather than the fields.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using CalvaRa.ExclusionRules;


namespace CalvaRa.Types
{
    [Serializable]
    public class FolderUnitList : ICollection<FolderUnit>
    {

        /// <summary>
        /// Backing fields stay null until the matching lazy property first runs, including after
        /// deserialisation when no dictionary was stored.
        /// </summary>
        private Dictionary<ulong, FolderUnit> m_FolderUnitFromID;
        private Dictionary<String, FolderUnit> m_FolderUnitFromExLocation;

        public FolderUnitList()
        {
        }


        /// <summary>
        /// Builds a new list whose two dictionaries hold the same FolderUnit references as this
        /// one, so the units are shared rather than cloned. Their holdingList is left pointing at
        /// whichever list last added them.
        /// </summary>
        public FolderUnitList GetCopy() {
            FolderUnitList fl = new FolderUnitList();
            fl.m_FolderUnitFromExLocation = new Dictionary<string, FolderUnit>();
            foreach (var KeyValuePair in this.pFolderUnitFromExLocation)
            {
                fl.m_FolderUnitFromExLocation[KeyValuePair.Key] = KeyValuePair.Value;
            }

            fl.m_FolderUnitFromID = new Dictionary<ulong, FolderUnit>();
            foreach (var KeyValuePair in this.pFolderUnitFromID)
            {
                fl.m_FolderUnitFromID[KeyValuePair.Key] = KeyValuePair.Value;
            }

            return fl;
        }
        
        /// <summary>
        /// Re-keys one unit in the location index only: the entry under OldString is dropped and
        /// the unit is added under its current externalLocation. The id index is untouched.
        /// Dictionary.Add throws if another unit already holds the new location.
        /// </summary>
        public void updateExternalLocation(String OldString, FolderUnit UpDatStrFlrUnt) {
            
            pFolderUnitFromExLocation.Remove(OldString);
            pFolderUnitFromExLocation.Add(UpDatStrFlrUnt.externalLocation, UpDatStrFlrUnt);

        }

        /// <summary>
        /// foundList remembers the last unit seen for each location while walking the id index.
        /// When a unit shares a location already seen, the unit registered for that location in the
        /// location index decides the outcome: the one that is not registered there is returned,
        /// unless it is already in allreadyFound. Example: A (id 1) and B (id 2) both have location
        /// "x", and the index holds A; when B is reached, Old is A, A's id differs from B's, so B
        /// is returned. The method returns null when nothing new is found or the location has no
        /// index entry.
        /// </summary>
        public FolderUnit FindDuplicateLocation(List<FolderUnit> allreadyFound) {

            Dictionary<String, FolderUnit> foundList=new Dictionary<string,FolderUnit>();

            foreach (FolderUnit f in pFolderUnitFromID.Values)
            {
                if (foundList.ContainsKey(f.externalLocation))
                {

                    FolderUnit Old;
                    if (this.m_FolderUnitFromExLocation.TryGetValue(f.externalLocation, out Old)) {
                        if (Old.id != f.id)
                        {
                            if (allreadyFound == null || !allreadyFound.Contains(f))
                                return f;
                        }
                        else if (Old.id != foundList[f.externalLocation].id)
                        {
                            if (allreadyFound == null || !allreadyFound.Contains(foundList[f.externalLocation]))
                                return foundList[f.externalLocation];
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }

                }
                foundList[f.externalLocation] = f;


                

            }

            return null;
        }
        /// <summary>
        /// Returns null when the id is not present.
        /// </summary>
        public FolderUnit FolderUnitFromID(UInt64 ID)
        {
            FolderUnit f;

            pFolderUnitFromID.TryGetValue(ID, out f);

            return f;
        }

        /// <summary>
        /// Returns null when no unit has this location; a null argument makes TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public FolderUnit FolderUnitFromExLocation(String ExLocation)
        {
            FolderUnit f;

            pFolderUnitFromExLocation.TryGetValue(ExLocation, out f);
            return f;
        }

        /// <summary>
        /// If another unit with a different id already has this location, only a "Duplicate" line
        /// is printed and the location entry is overwritten. The earlier unit then stays in the id
        /// index but can no longer be found by location. Every added unit gets this list as its
        /// holdingList.
        /// </summary>
        public void Add(FolderUnit addFolderUnit)
        {

            if (pFolderUnitFromExLocation.ContainsKey(addFolderUnit.externalLocation))
            {
                FolderUnit f = pFolderUnitFromExLocation[addFolderUnit.externalLocation];
                if (f.id != addFolderUnit.id)
                {
                    System.Console.WriteLine("Duplicate " + addFolderUnit.externalLocation);
                }
            }
            pFolderUnitFromID[addFolderUnit.id] = addFolderUnit;
            pFolderUnitFromExLocation[addFolderUnit.externalLocation] = addFolderUnit;
            addFolderUnit.holdingList = this;
        }

        /// <summary>
        /// Splits FileF's location into parts, then checks each unit in fuList against the stored
        /// unit with the same id (the surrogate). A unit with no surrogate is reported as Add, and
        /// if it is a folder it is also stored. A file whose surrogate has the same name but a
        /// different internalLocation replaces the surrogate and is reported as Change. A file
        /// whose name differs is reported as Delete then Add. Finally the parts are joined back
        /// into FileF's location and FileF is stored.
        /// </summary>
        public List<ChangeInstruction> UpdateWithExistingFolderUnit(List<FolderUnit> fuList, FolderUnit FileF) {

            String ExtLoc = FileF.externalLocation;
            String[] pathParts = ExtLoc.Split(Path.DirectorySeparatorChar);
            
            List<ChangeInstruction> ChangesList = new List<ChangeInstruction>();

            String[] surrogateParts; 

            foreach (FolderUnit f in  fuList)
            {
                FolderUnit Surrogate = FolderUnitFromID(f.id);
                
                if (Surrogate != null) { 
                    if (!f.externalLocation.Equals(Surrogate.externalLocation)) { 
                        surrogateParts= Surrogate.externalLocation.Split(Path.DirectorySeparatorChar);
                        // A surrogate whose stored location differs from the incoming one
                        // overwrites the leading path parts, and the array only grows. Example
                        // with '\' as separator: FileF "a\b\c.txt" gives [a,b,c.txt]; surrogate
                        // "a\d" overwrites the first two, giving [a,d,c.txt], which becomes
                        // "a\d\c.txt". Later surrogates overwrite earlier ones.
                        if (surrogateParts.Length > pathParts.Length) Array.Resize(ref pathParts, surrogateParts.Length);
                        for (int i = 0; i < surrogateParts.Length; i++)
                        {
                            pathParts[i]=surrogateParts[i];
                        }
                    }
                }

                if (Surrogate == null)
                {
                    ChangesList.Add(new ChangeInstruction(f, ChangeType.Add));
                    if (f.type == FolderUnit.IS_A_FOLDER)
                    {
                        Add(f); 
                    }
                }
                else if (f.type == FolderUnit.IS_A_FILE)
                {
                    String SurregateName = ZetaLongPaths.ZlpPathHelper.GetFileNameFromFilePath(Surrogate.externalLocation);
                    String FileFName = ZetaLongPaths.ZlpPathHelper.GetFileNameFromFilePath(f.externalLocation);
                    if (SurregateName.Equals(FileFName) && (!Surrogate.internalLocation.Equals(f.internalLocation)))
                    {
                        // The surrogate leaves both indexes here; FileF replaces it through the
                        // Add at the end.
                        Remove(Surrogate);
                        ChangesList.Add(new ChangeInstruction(FileF, ChangeType.Change));
                        
                    }
                    else if ((!SurregateName.Equals(FileFName)))
                    {
                        ChangesList.Add(new ChangeInstruction(Surrogate, ChangeType.Delete));
                        // The old location is recorded from the surrogate before Remove drops it
                        // from the indexes.
                        FileF.oldLocation = Surrogate.externalLocation;
                        Remove(Surrogate);
                        ChangesList.Add(new ChangeInstruction(FileF, ChangeType.Add));
                    }
                } 
            }

            
            // Split always yields at least one part, so the first part is the start and each
            // further part is appended after a separator.
            String newLocation="";
            for (int i = 0; i < pathParts.Length; i++){
                if (i == 0){
                    newLocation = pathParts[i];
                }else {
                    newLocation = newLocation + Path.DirectorySeparatorChar + pathParts[i];
                }
            }
            FileF.externalLocation = newLocation;
           

            Add(FileF);

            return ChangesList;
            
        
        }



        /// <summary>
        /// Empties both indexes; units keep their holdingList reference.
        /// </summary>
        public void Clear()
        {
            pFolderUnitFromID.Clear();
            pFolderUnitFromExLocation.Clear();
        }

        /// <summary>
        /// ContainsValue scans every value using FolderUnit's equality, so the cost grows with the
        /// list size.
        /// </summary>
        public bool Contains(FolderUnit item)
        {
            return pFolderUnitFromID.ContainsValue(item);
        }

        public bool Contains(UInt64 ID)
        {
            return pFolderUnitFromID.ContainsKey(ID);
        }

        public bool Contains(String ExternalLocation)
        {
            return pFolderUnitFromExLocation.ContainsKey(ExternalLocation);
        }

        /// <summary>
        /// Copies only the units held in the id index.
        /// </summary>
        public void CopyTo(FolderUnit[] array, int arrayIndex)
        {
            pFolderUnitFromID.Values.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return pFolderUnitFromID.Count; }
        }

        public bool IsReadOnly
        {
            // Reading this property always throws.
            get { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Removes only when the unit's id and location are both present or both absent. If only
        /// one is present, nothing is removed and false is returned. It returns true only when both
        /// removals succeed.
        /// </summary>
        public bool Remove(FolderUnit removeFolderUnit)
        {
            bool r1 = pFolderUnitFromID.ContainsKey(removeFolderUnit.id);
            bool r2 = pFolderUnitFromExLocation.ContainsKey(removeFolderUnit.externalLocation);

            if (r1 == r2)
            {
                // Do seperatly
                // i.e. in case someone put the FolderUnit in the list twice.
                r1 = pFolderUnitFromID.Remove(removeFolderUnit.id);
                r2 = pFolderUnitFromExLocation.Remove(removeFolderUnit.externalLocation);

                if (r1 == r2)
                {
                    return r1;
                }
                return false;
            }
            return false;  // doens't have the FolderUnit

        }

        /// <summary>
        /// Removes both index entries using the stored unit's own id and location, not those of any
        /// other object.
        /// </summary>
        public bool Remove(UInt64 id)
        {
            FolderUnit f;

            pFolderUnitFromID.TryGetValue(id, out f);

            if (f != null)
            {
                pFolderUnitFromID.Remove(f.id);
                pFolderUnitFromExLocation.Remove(f.externalLocation);
                return true;
            }
            return false;
        }

            /// <summary>
        /// This will remove the object only by the ID 
        /// It may be usefull if one uses two different objecting having same ExternalLocation
        /// </summary>
        /// <param name="id">this will only Remove the object from the ID Dictionary</param>
        public bool RemoveByIdOn(UInt64 id) {
            // The location index keeps its entry, so the unit can still be found by location while
            // Count and enumeration no longer include it.
            return pFolderUnitFromID.Remove(id);
        }
            

         

        /// <summary>
        /// Returns a snapshot array, so later changes to the list do not affect it.
        /// </summary>
        public FolderUnit[] GetFolderUnit()
        {
            FolderUnit[] fo = new FolderUnit[pFolderUnitFromID.Values.Count];
            
            pFolderUnitFromID.Values.CopyTo(fo,0);

            return fo;
        }

        /// <summary>
        /// Mirrors Remove(UInt64) but starts the lookup from the location index.
        /// </summary>
        public bool  Remove(String ExternalLocation)
        {
            FolderUnit f;

            pFolderUnitFromExLocation.TryGetValue(ExternalLocation, out f);

            if (f != null)
            {
                pFolderUnitFromID.Remove(f.id);
                pFolderUnitFromExLocation.Remove(f.externalLocation);
                return true;
            }

            return false;
        }

        Dictionary<String, FolderUnit> pFolderUnitFromExLocation
        {
            get
            {
                if (m_FolderUnitFromExLocation == null)
                {
                    m_FolderUnitFromExLocation = new Dictionary<String, FolderUnit>();
                }
                return m_FolderUnitFromExLocation;
            }
        }

        Dictionary<UInt64, FolderUnit> pFolderUnitFromID
        {
            get
            {
                if (m_FolderUnitFromID == null)
                {
                    m_FolderUnitFromID = new Dictionary<ulong, FolderUnit>();
                }
                return m_FolderUnitFromID;
            }
        }

        /// <summary>
        /// Returns the live key collection of the id dictionary; changing the list while
        /// enumerating it makes the enumerator throw.
        /// </summary>
        public System.Collections.Generic.ICollection<UInt64> IDs
        {
            get {
                return pFolderUnitFromID.Keys;
            }
        }

        public System.Collections.Generic.ICollection<String> ExternalLocations
        {
            get {
                return pFolderUnitFromExLocation.Keys;
            }
        }


        /// <summary>
        /// Enumerates the id index, so units held only by location are skipped.
        /// </summary>
        public IEnumerator<FolderUnit> GetEnumerator()
        {
            return pFolderUnitFromID.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return pFolderUnitFromID.Values.GetEnumerator();
        }
    }
}
