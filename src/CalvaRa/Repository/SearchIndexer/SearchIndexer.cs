using System;
using System.Collections.Generic;
using CalvaRa.Types;
using System.Security;

namespace CalvaRa
{
    public class SearchIndexer
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void InitialMonitorGroupAdd(FolderUnit fu,String version,bool done)
        {

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UpdateIndex(FolderUnit fu, String version,bool done)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void EndDocument(FolderUnit fu, String version,bool done)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void FlushWritter()
        {
        }

        public class SearchResultData
        {
            public UserVersion.UserVersionData VersData;
            public Int64 id;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public SearchResultData(UserVersion.UserVersionData VersData, Int64 id)
            {
                this.VersData = VersData;
                this.id = id;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<SearchResultData> Search(String search)
        {
            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Int64 getIDFromStr(String idst)
        {
            return 0;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SearchIndexer(String locationOfIndex)
        {
        }
    }
}
