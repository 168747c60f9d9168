using System;
using System.Collections.Generic;
using CalvaRa;
using CalvaRa.ExclusionRules;
using System.Runtime.Serialization;

namespace CalvaRa.Types
{
    /// <summary>
    /// Holds the exclusion rules checked against each file. AddAll registers every rule in both
    /// Rules and RList.
    /// </summary>
    [DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    [Serializable]
    public class MGProperties
    {
        /// <summary>
        /// Next ID to hand out in AddProperty. It counts up from 0 in registration order.
        /// </summary>
        int ID;

        [DataMember(Name = "Rules")]
        public Dictionary<GuiInfoMGProperties, ExclusionRule> Rules;
        List<GuiInfoMGProperties> RList;

        [DataMember(Name = "Word")]
        public ExclusionRule Word;
        [DataMember(Name = "Excel")]
        public ExclusionRule Excel;
        [DataMember(Name = "PowerPoint")]
        public MicrosoftPowerPoint PowerPoint;
        [DataMember(Name = "Publisher")]
        public MicrosoftPublisher Publisher;
        [DataMember(Name = "HiddenFiles")]
        public HiddenFiles HiddenFiles;
        [DataMember(Name = "Ad Photo El")]
        public AdobePhotoshopElements PhotoshopE;

        public MGProperties() {
            Rules = new Dictionary<GuiInfoMGProperties, ExclusionRule>();
            ID = 0;
            RList = new List<GuiInfoMGProperties>();
            Word = new MicrosoftWord();
            Excel = new MicrosoftExcel();
            PowerPoint = new MicrosoftPowerPoint();
            Publisher = new MicrosoftPublisher();
            PhotoshopE = new AdobePhotoshopElements();
            HiddenFiles = new HiddenFiles();


            
            // Registers the six rules, giving Word ID 0 through HiddenFiles ID 5.
            AddAll();
        }

        /// <summary>
        /// Any null rule field is filled with a new default before it is registered. Rules already
        /// registered are skipped, so calling this again adds nothing.
        /// </summary>
        public void AddAll() {

            if (Word == null)
            {
                Word = new MicrosoftWord();
            }
            AddProperty(Word);

            if (Excel == null)
            {
                Excel = new MicrosoftExcel();
            }
            AddProperty(Excel);

            
            if (PowerPoint == null)
            {
                PowerPoint = new MicrosoftPowerPoint();
            }
            AddProperty(PowerPoint);

            if (Publisher == null)
            {
                Publisher = new MicrosoftPublisher();
            }
            AddProperty(Publisher);

            if (PhotoshopE == null)
            {
                PhotoshopE = new AdobePhotoshopElements();
            }
            AddProperty(PhotoshopE);


            if (HiddenFiles == null)
            {
                HiddenFiles = new HiddenFiles();
            }
            AddProperty(HiddenFiles);



        }

        /// <summary>
        /// A rule already among the values of Rules is left alone, keeping its ID and using up
        /// none. A new rule gets the next ID and starts active.
        /// </summary>
        void AddProperty(ExclusionRule ex) {
            GuiInfoMGProperties guiInfo = ex.GetGuiInfo();
            if (!Rules.ContainsValue(ex))
            {
                guiInfo.ID = ID;
                guiInfo.active = true;
                ID++;
                Rules.Add(guiInfo, ex);
                RList.Add(guiInfo);
            }
        }

        /// <summary>
        /// Only the active flag is copied, and only for entries whose key is found in Rules.
        /// Unmatched entries are ignored, and a null list changes nothing.
        /// </summary>
        public void SetOptions(List<GuiInfoMGProperties> list) {
            if (list == null) {
                return;
            }

            ExclusionRule ex;
            foreach (GuiInfoMGProperties guiInfo in list) {
                if (Rules.TryGetValue(guiInfo, out ex)) {
                    ex.GetGuiInfo().active = guiInfo.active;
                }
            }

        }

        /// <summary>
        /// Returns true as soon as any active rule excludes the file. Inactive rules are never
        /// asked, and with no active rules the answer is false.
        /// </summary>
        public bool isExcluded(String fileName, FolderUnit f)
        {

            foreach (KeyValuePair<GuiInfoMGProperties, ExclusionRule> KeyValue in Rules) {

                if (KeyValue.Value.GetGuiInfo().active)
                {

                    if (KeyValue.Value.isExcluded(fileName, f))
                    {
                        return true;
                    }
                }
            
            }

            return false;
        }

        /// <summary>
        /// Returns the live list in registration order, not a copy.
        /// </summary>
        public List<GuiInfoMGProperties> GetGuiProp() {
            return RList;
        }
        
    }
}
