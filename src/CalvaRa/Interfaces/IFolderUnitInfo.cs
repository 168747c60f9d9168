using System;
using System.Collections.Generic;
using CalvaRa.Types;

namespace CalvaRa
{
    // The current files and folders of a monitor group, as Namer and Util read them.
    public interface IFolderUnitInfo
    {
        FolderUnitList CurrentVersionInfo { get; }
        IList<string> getVersions(ulong id, string curVers);
    }
}
