/*
 * Decides, from a file's path, whether the file is a temporary or lock file of one of five
 * applications, or a hidden file. Each rule class passes a display name to ExclusionRule's
 * constructor, which wraps it in a GuiInfoMGProperties whose ID and active fields stay 0 and false
 * here. Callers hold rules as ExclusionRule and ask isExcluded per file. The KnownType list lets
 * the data contract serializer rebuild each subclass from a base-typed reference, so a new rule
 * class needs its own entry there.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using CalvaRa.Types;

namespace CalvaRa.ExclusionRules
{
    /// <summary>
    /// GUI-facing description of an exclusion rule (identity is the ID).
    /// </summary>
    [DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    [Serializable]
    public class GuiInfoMGProperties
    {
        /// <summary>
        /// ID is the whole identity: Equals and GetHashCode read nothing else, so two entries with
        /// the same ID but different names or active flags count as equal, for example in
        /// List.Contains or as dictionary keys.
        /// </summary>
        [DataMember(Name = "ID")]
        public int ID;
        [DataMember(Name = "active")]
        public bool active;
        [DataMember(Name = "Name")]
        public String Name;

        public GuiInfoMGProperties()
        {
        }

        public GuiInfoMGProperties(String name)
        {
            // ID and active keep their defaults, 0 and false.
            Name = name;
        }

        public override bool Equals(object obj)
        {
            GuiInfoMGProperties other = obj as GuiInfoMGProperties;
            if (other == null)
            {
                return false;
            }
            // The "as" cast also accepts subclasses, so a derived instance with the same ID is
            // equal too.
            return ID == other.ID;
        }

        public override int GetHashCode()
        {
            // Returning ID itself keeps the hash consistent with Equals.
            return ID;
        }
    }

    /// <summary>
    /// Base class of the rules that exclude files from being tracked.
    /// </summary>
    [DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    [Serializable]
    [KnownType(typeof(MicrosoftWord))]
    [KnownType(typeof(MicrosoftExcel))]
    [KnownType(typeof(MicrosoftPowerPoint))]
    [KnownType(typeof(MicrosoftPublisher))]
    [KnownType(typeof(HiddenFiles))]
    [KnownType(typeof(AdobePhotoshopElements))]
    public abstract class ExclusionRule
    {
        /// <summary>
        /// A private field is still written and read by the data contract serializer because of
        /// DataMember, and that serializer does not run constructors, so after deserialization
        /// guiInfo comes only from the stream.
        /// </summary>
        [DataMember(Name = "GuiInfo")]
        GuiInfoMGProperties guiInfo;

        protected ExclusionRule(String name)
        {
            guiInfo = new GuiInfoMGProperties(name);
        }

        /// <summary>
        /// Returns the rule's own object, not a copy, so setting ID or active through it changes
        /// the rule.
        /// </summary>
        public GuiInfoMGProperties GetGuiInfo()
        {
            return guiInfo;
        }

        public abstract bool isExcluded(String fileName, FolderUnit f);

        // The file's own name, in lower case, that the rules match on.
        protected static String NameOf(String fileName)
        {
            // A null path becomes "", so rules never see null. Example: "docs/~$Report.DOCX" gives
            // "~$report.docx", so all matching below is case-insensitive.
            return Path.GetFileName(fileName ?? "").ToLowerInvariant();
        }
    }

    [DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    [Serializable]
    public class MicrosoftWord : ExclusionRule
    {
        public MicrosoftWord() : base("Microsoft Word")
        {
        }

        public override bool isExcluded(String fileName, FolderUnit f)
        {
            String name = NameOf(fileName);
            // A "~$" name returns from this branch either way. "~$report.docx" gives true,
            // "~$notes.txt" false, and neither reaches the ~wr check.
            if (name.StartsWith("~$"))
            {
                String ext = Path.GetExtension(name);
                return ext == ".doc" || ext == ".docx" || ext == ".docm" || ext == ".dot" || ext == ".dotx" || ext == ".dotm";
            }
            // ~WRL0001.tmp, ~WRD0000.tmp, ~WRF0002.tmp, ...
            return name.StartsWith("~wr") && name.EndsWith(".tmp");
        }
    }

    [DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    [Serializable]
    public class MicrosoftExcel : ExclusionRule
    {
        public MicrosoftExcel() : base("Microsoft Excel")
        {
        }

        public override bool isExcluded(String fileName, FolderUnit f)
        {
            String name = NameOf(fileName);
            // The prefix test covers .xls, .xlsx, .xlsm and .xlsb: "~$book1.xlsx" has ".xlsx",
            // which starts with ".xls".
            if (name.StartsWith("~$") && Path.GetExtension(name).StartsWith(".xls"))
            {
                return true;
            }
            // This is broad: any "~...tmp" name, including names the Word rule matches such as
            // "~wrl0001.tmp".
            if (name.StartsWith("~") && name.EndsWith(".tmp"))
            {
                return true;
            }
            // Excel saves through temp files named by 8 hex characters, no extension
            if (name.Length != 8)
            {
                // Only names of exactly eight characters go on. "1a2b3c4d.tmp" already failed
                // above, being twelve long and not starting with "~".
                return false;
            }
            foreach (char c in name)
            {
                // Every character must be 0-9 or a-f, so any extensionless file named like
                // "12345678" or "deadbeef" is excluded too.
                if (!Uri.IsHexDigit(c))
                {
                    return false;
                }
            }
            return true;
        }
    }

    [DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    [Serializable]
    public class MicrosoftPowerPoint : ExclusionRule
    {
        public MicrosoftPowerPoint() : base("Microsoft PowerPoint")
        {
        }

        public override bool isExcluded(String fileName, FolderUnit f)
        {
            String name = NameOf(fileName);
            // Covers .ppt, .pptx and .pptm through the prefix test.
            if (name.StartsWith("~$") && Path.GetExtension(name).StartsWith(".ppt"))
            {
                return true;
            }
            return name.StartsWith("ppt") && name.EndsWith(".tmp");
        }
    }

    [DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    [Serializable]
    public class MicrosoftPublisher : ExclusionRule
    {
        public MicrosoftPublisher() : base("Microsoft Publisher")
        {
        }

        public override bool isExcluded(String fileName, FolderUnit f)
        {
            String name = NameOf(fileName);
            // Unlike the other rules, the extension must be exactly ".pub".
            if (name.StartsWith("~$") && name.EndsWith(".pub"))
            {
                return true;
            }
            // Both "pub1a.tmp" and "~pub1a.tmp" match.
            return (name.StartsWith("pub") || name.StartsWith("~pub")) && name.EndsWith(".tmp");
        }
    }

    [DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    [Serializable]
    public class AdobePhotoshopElements : ExclusionRule
    {
        public AdobePhotoshopElements() : base("Adobe Photoshop Elements")
        {
        }

        public override bool isExcluded(String fileName, FolderUnit f)
        {
            String name = NameOf(fileName);
            if (name.StartsWith("~pst") && name.EndsWith(".tmp"))
            {
                return true;
            }
            // No extension is needed: "photoshop temp123" matches.
            return name.StartsWith("photoshop temp");
        }
    }

    [DataContract(Namespace = "http://localhost:8080/CalvaRa")]
    [Serializable]
    public class HiddenFiles : ExclusionRule
    {
        public HiddenFiles() : base("Hidden Files")
        {
        }

        public override bool isExcluded(String fileName, FolderUnit f)
        {
            // Checked first, so an empty path never reaches the disk.
            if (String.IsNullOrEmpty(fileName))
            {
                return false;
            }
            // A leading dot counts as hidden without any disk access, for example ".gitignore".
            if (NameOf(fileName).StartsWith("."))
            {
                return true;
            }
            try
            {
                // The attribute read uses the path as given, not the lower-cased name, so a
                // relative path is resolved against the current directory.
                return (File.GetAttributes(fileName) & FileAttributes.Hidden) == FileAttributes.Hidden;
            }
            catch (Exception)
            {
                // A missing or unreadable file counts as not hidden rather than failing the
                // caller.
                return false;
            }
        }
    }
}
