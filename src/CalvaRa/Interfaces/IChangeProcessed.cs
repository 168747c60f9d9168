namespace CalvaRa
{
    // What FolderUnitOperations tells the watcher of a monitor group while it changes files.
    public interface IChangeProcessed
    {
        /// <summary>
        /// MonitorGroupChanges skips locations its info already contains.
        /// </summary>
        void addFolderToIgnore(string location);
    }
}
