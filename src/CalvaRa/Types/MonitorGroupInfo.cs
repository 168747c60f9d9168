/*
 * Data contract that describes one monitor group: its name, a list of location strings, and flags
 * for whether monitoring is on and whether an error was raised. The serialised names are given in
 * the attributes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace CalvaRa.Types
{
    [Serializable]

    [DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    public class MonitorGroupInfo
    {
        [DataMember(Name = "name")]
        public string name;
        [DataMember(Name = "Loca")]
        public IList<string> Loca;
        [DataMember(Name = "monitoring")]
        public bool monitoring;
        [DataMember(Name = "error")]
        public bool error;

        public MonitorGroupInfo() { }

    }
}
