/*
 * Serialisable bundle of GuiInfoMGProperties entries, a list of filter strings and a
 * FilterChangeOb, sent under the names "proper", "filterList" and "filtCh".
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CalvaRa;
using CalvaRa.ExclusionRules;

namespace CalvaRa.Types
{
    [Serializable]

    [ DataContract(Namespace="http://localhost:8080/CalvaRa")]
    public class Options
    {
        [DataMember(Name = "proper")]
        public List<GuiInfoMGProperties> proper;
        [DataMember(Name = "filterList")]
        public List<String> filterList;
        [DataMember(Name="filtCh")]
        public FilterChangeOb filtCh;
    }

}
