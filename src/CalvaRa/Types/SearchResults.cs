/*
 * Data contract that carries a version string and a list of file strings, serialised as "version"
 * and "FileList".
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CalvaRa.Types
{
    [Serializable]
    [DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    public class SearchResults
    {

        [DataMember(Name="version")]
        public string version;
        [DataMember(Name = "FileList")]
        public List<string> FileList;

    }
}
