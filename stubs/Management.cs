// Stand-in for System.Management (WMI): ManagementClass("Win32_...").GetInstances() gives the
// one instance of this machine, its properties read from Linux's /sys/class/dmi/id and
// /proc/cpuinfo. Only the classes and property names the sources ask for; a value this
// machine does not have (or cannot be read) is "".
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        // Like WMI, property names are not case sensitive; an unknown name gives null.
        public object this[string propertyName]
        {
            get
            {
                object value;
                // Returns null for an unknown name, unlike System.Management, whose indexer throws
                // a ManagementException.
                return properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> properties)
            : base(properties)
        {
        }
    }

    /// <summary>
    /// Only enumeration is offered; the System.Management class also has Count, CopyTo and Dispose,
    /// so code using them, or a using block around the collection, will not compile against this
    /// stub.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> instances;

        internal ManagementObjectCollection(List<ManagementObject> instances)
        {
            this.instances = instances;
        }

        public IEnumerator GetEnumerator()
        {
            return instances.GetEnumerator();
        }
    }

    public class ManagementClass
    {
        private const string DmiFolder = "/sys/class/dmi/id/";

        private readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        // This machine's instance of the class; none for a class not known here.
        public ManagementObjectCollection GetInstances()
        {
            List<ManagementObject> instances = new List<ManagementObject>();
            Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            if (string.Equals(className, "Win32_BaseBoard", StringComparison.OrdinalIgnoreCase))
            {
                properties["Manufacturer"] = ReadDmi("board_vendor");
                properties["Model"] = ReadDmi("board_name");
                properties["Name"] = ReadDmi("board_name");
                properties["SerialNumber"] = ReadDmi("board_serial");
                instances.Add(new ManagementObject(properties));
            }
            else if (string.Equals(className, "Win32_BIOS", StringComparison.OrdinalIgnoreCase))
            {
                properties["Manufacturer"] = ReadDmi("bios_vendor");
                properties["SMBIOSBIOSVersion"] = ReadDmi("bios_version");
                properties["Version"] = ReadDmi("bios_version");
                properties["IdentificationCode"] = "";
                properties["SerialNumber"] = ReadDmi("product_serial");
                properties["ReleaseDate"] = ToCimDate(ReadDmi("bios_date"));
                instances.Add(new ManagementObject(properties));
            }
            else if (string.Equals(className, "Win32_Processor", StringComparison.OrdinalIgnoreCase))
            {
                Dictionary<string, string> cpu = ReadFirstCpu();
                properties["UniqueId"] = "";
                properties["ProcessorId"] = ProcessorId(cpu);
                properties["Name"] = CpuValue(cpu, "model name");
                properties["Manufacturer"] = CpuValue(cpu, "vendor_id");
                // Stored as a string here, whereas WMI gives MaxClockSpeed as a boxed UInt32, so a
                // direct cast to uint fails on this stub.
                properties["MaxClockSpeed"] = MaxClockSpeed(cpu);
                instances.Add(new ManagementObject(properties));
            }

            return new ManagementObjectCollection(instances);
        }

        private static string ReadDmi(string name)
        {
            return ReadText(DmiFolder + name);
        }

        private static string ReadText(string path)
        {
            try
            {
                return File.ReadAllText(path).Trim();
            }
            catch (Exception)
            {
                return "";
            }
        }

        // The DMI date "MM/dd/yyyy" as WMI's CIM datetime "yyyyMMdd000000.000000+000".
        private static string ToCimDate(string dmiDate)
        {
            DateTime date;
            if (DateTime.TryParseExact(dmiDate, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "000000.000000+000";
            }
            return dmiDate;
        }

        // The "key : value" lines of the first processor in /proc/cpuinfo.
        private static Dictionary<string, string> ReadFirstCpu()
        {
            Dictionary<string, string> cpu = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string[] lines;
            try
            {
                lines = File.ReadAllLines("/proc/cpuinfo");
            }
            catch (Exception)
            {
                return cpu;
            }

            foreach (string line in lines)
            {
                if (line.Trim().Length == 0)
                {
                    if (cpu.Count > 0)
                    {
                        break;
                    }
                    continue;
                }
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    string key = line.Substring(0, colon).Trim();
                    if (!cpu.ContainsKey(key))
                    {
                        cpu[key] = line.Substring(colon + 1).Trim();
                    }
                }
            }
            return cpu;
        }

        private static string CpuValue(Dictionary<string, string> cpu, string key)
        {
            string value;
            return cpu.TryGetValue(key, out value) ? value : "";
        }

        // Linux's names for the CPUID(1) EDX feature bits, by bit number.
        private static readonly string[] EdxFlags =
        {
            "fpu", "vme", "de", "pse", "tsc", "msr", "pae", "mce",
            "cx8", "apic", "", "sep", "mtrr", "pge", "mca", "cmov",
            "pat", "pse36", "pn", "clflush", "", "dts", "acpi", "mmx",
            "fxsr", "sse", "sse2", "ss", "ht", "tm", "ia64", "pbe"
        };

        // x86: as WMI, CPUID(1) EDX then EAX in hex, rebuilt from the flags and the
        // family/model/stepping. ARM: the MIDR register rebuilt from the CPU implementer,
        // variant, part and revision.
        private static string ProcessorId(Dictionary<string, string> cpu)
        {
            try
            {
                if (cpu.ContainsKey("cpu family") && cpu.ContainsKey("model") && cpu.ContainsKey("stepping"))
                {
                    uint family = uint.Parse(cpu["cpu family"], CultureInfo.InvariantCulture);
                    uint model = uint.Parse(cpu["model"], CultureInfo.InvariantCulture);
                    uint stepping = uint.Parse(cpu["stepping"], CultureInfo.InvariantCulture);

                    uint eax = stepping | ((model & 0xF) << 4) | (Math.Min(family, 15u) << 8);
                    if (family == 6 || family >= 15)
                    {
                        eax |= (model >> 4) << 16;
                    }
                    if (family >= 15)
                    {
                        eax |= (family - 15) << 20;
                    }

                    uint edx = 0;
                    List<string> flags = new List<string>(CpuValue(cpu, "flags").Split(' '));
                    for (int bit = 0; bit < EdxFlags.Length; bit++)
                    {
                        if (EdxFlags[bit].Length > 0 && flags.Contains(EdxFlags[bit]))
                        {
                            edx |= 1u << bit;
                        }
                    }
                    return edx.ToString("X8") + eax.ToString("X8");
                }

                if (cpu.ContainsKey("CPU implementer") && cpu.ContainsKey("CPU variant")
                    && cpu.ContainsKey("CPU part") && cpu.ContainsKey("CPU revision"))
                {
                    uint implementer = Convert.ToUInt32(cpu["CPU implementer"], 16);
                    uint variant = Convert.ToUInt32(cpu["CPU variant"], 16);
                    uint part = Convert.ToUInt32(cpu["CPU part"], 16);
                    uint revision = uint.Parse(cpu["CPU revision"], CultureInfo.InvariantCulture);
                    uint midr = (implementer << 24) | (variant << 20) | (0xFu << 16) | (part << 4) | revision;
                    return midr.ToString("X8");
                }
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            return "";
        }

        // In MHz, as WMI: the cpufreq maximum if the kernel gives one, else /proc/cpuinfo's "cpu MHz".
        private static string MaxClockSpeed(Dictionary<string, string> cpu)
        {
            long kHz;
            if (long.TryParse(ReadText("/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq"), out kHz) && kHz > 0)
            {
                return (kHz / 1000).ToString(CultureInfo.InvariantCulture);
            }
            double mHz;
            if (double.TryParse(CpuValue(cpu, "cpu MHz"), NumberStyles.Float, CultureInfo.InvariantCulture, out mHz) && mHz > 0)
            {
                return Math.Round(mHz).ToString(CultureInfo.InvariantCulture);
            }
            return "";
        }
    }
}
