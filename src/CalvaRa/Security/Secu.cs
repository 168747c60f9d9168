/*
 * Ties a license to the machine by building strings from WMI data on the baseboard, BIOS and
 * processor, and by keeping the accepted license in a file. SetP must be called first, since every
 * file operation joins the static path with the FilLicNa name. SetLicense decodes the license with
 * DeCode and accepts it only when the result equals ProgramNumber, then writes IntProgNaum
 * followed by the license to that file. CheckLicense tests whether that file is present, and Rot
 * reads it back. ProgramNumber, FilLicNa and IntProgNaum each compute once and cache in static
 * fields, so hardware is queried once per process for each of them.
 */
using System;
using System.Management;
using System.Security.Cryptography;

using System.IO;
using ZetaLongPaths;
using System.Runtime.CompilerServices;

namespace CalvaRa.Security
{
    partial class Secu
    {
        string ExtprogramNumber;
        string programNumber;


        /// <summary>
        /// Cache for IntProgNaum; null until first read. Locals of the same name in other methods
        /// hide it and leave it untouched.
        /// </summary>
        static string stringNum;
        /// <summary>
        /// Cache for FilLicNa; null until first read. ProgramNumber declares a local of the same
        /// name, which does not touch this field.
        /// </summary>
        static string stringNum2;
        /// <summary>
        /// Directory prefix set by SetP and joined directly to FilLicNa, with no separator inserted
        /// between them.
        /// </summary>
        static string path;

        /// <summary>
        /// Cache for Rot; -1 means not yet found, and Rot does not cache -1, so it rescans on every
        /// read until it succeeds.
        /// </summary>
        public static int _Rot = -1;
        /// <summary>
        /// Cache for ProgramNumber; null until its first call.
        /// </summary>
        static string _progNum = null;

        /// <summary>
        /// Set to true by SetLicense when the decoded license matches; no shown code sets it back
        /// to false.
        /// </summary>
        public static bool valid = false;

     
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetP(string p)
        {
            // Callers join path and FilLicNa by plain concatenation, so p needs a trailing
            // directory separator for the license file to land inside that directory.
            path = p;
        }
        

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SetLicense(string lic)
        {
            // DeCode returns null on malformed input, which the null check below turns into a
            // rejection.
            string s = DeCode(lic);
            if (s != null && s.Equals(ProgramNumber()))
            {
                valid = true;
            }
            else
            {
                // On a mismatch nothing is written and valid keeps its previous value.
                return false;
            }

            // Makes sure the parent folder of the license file exists before writing.
            string path_dir = ZlpPathHelper.GetDirectoryNameFromFilePath(path + FilLicNa);

            ZlpIOHelper.CreateDirectory(path_dir);

            // Any existing license file is removed first, so the new content fully replaces it.
            if (ZlpIOHelper.FileExists(path + FilLicNa))
            {
                ZlpIOHelper.DeleteFile(path + FilLicNa);
            }

            // Stores the machine prefix ahead of the raw license; Rot later accepts the file only
            // if its text starts with IntProgNaum.
            File.WriteAllText(path + FilLicNa, IntProgNaum + lic);

            return true;

        }

        /// <summary>
        /// Reports whether the license file exists by listing the files in path and comparing full
        /// names.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckLicense()
        {
            ZlpFileInfo[] files;

            // Returns false when the directory is missing, without creating it.
            if (ZlpIOHelper.DirectoryExists(path))
            {

                files = ZlpIOHelper.GetFiles(path);

                string[] finFiles = new String[files.Length];


                for (int i = 0; i < files.Length; i++)
                {
                    finFiles[i] = files[i].FullName;

                    if (finFiles[i] != null)
                    {
                        finFiles[i] = finFiles[i] + "";
                    }
                }
               

                foreach (string f in finFiles)
                {
                    string g = path + FilLicNa;
                    // Prefix test: true when the full license path starts with a listed file's
                    // full path, which covers the case where that file is the license file itself.
                    if ((path + FilLicNa).Trim().StartsWith(f))
                    {

                        return true;
                    }

                }
            }

            return false;
        }
        

        /// <summary>
        /// Builds a machine code shaped as three characters, a hyphen, two, a hyphen and one. It
        /// takes the digits 1–9 of baseId, biosId and cpuId in turn, padding from CharBase when an
        /// identifier runs out. One cont counter runs through all three parts, so skipped
        /// characters in one part shift the padding used by the next. Example: baseId "AB12" skips
        /// A and B (cont 2), takes 1 and 2, then runs out and appends CharBase[2].
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ProgramNumber()
        {

            // Cached after the first call, so later calls return the same code without querying
            // WMI.
            if (_progNum != null) return _progNum;

            // Local that hides the static stringNum field.
            string stringNum;

            string identifier = baseId();
            stringNum = "";

            string CharBase = "fdneurf7h4359vn934mfvmksdp34erlndf93ndfddsfgkl9431poimznxc1250k23";
            int cont = 0;

            if (identifier != null)
            {
                // Stops once three characters are collected; zeros and non-digits are skipped but
                // each one bumps cont.
                for (int a = 0; stringNum.Length < 3; a++)
                {

                    if (a >= identifier.Length)
                    {

                        stringNum += CharBase[cont++];
                    }
                    else if (!char.IsDigit(identifier[a]) || identifier[a] == '0')
                    {
                        cont++;
                    }
                    else
                    {
                        stringNum += identifier[a];
                    }

                }

            }

            identifier = biosId();
            string stringNum1 = "";
            // Advances cont once between parts, so the BIOS padding starts one position further
            // on.
            cont++;

            if (identifier != null)
            {
                // Unlike the baseboard loop, here skipped characters leave cont alone and each
                // taken digit advances it.
                for (int a = 0; stringNum1.Length < 2; a++)
                {

                    if (a >= identifier.Length)
                    {

                        stringNum1 += CharBase[cont++];
                    }
                    else if (!char.IsDigit(identifier[a]) || identifier[a] == '0')
                    {

                    }
                    else
                    {
                        cont++;
                        stringNum1 += identifier[a];
                    }

                }
            }

            identifier = cpuId();
            string stringNum2 = "";
            
            if (identifier != null)
            {
                // Takes a single character, with the same skip rule as the baseboard loop.
                for (int a = 0; stringNum2.Length < 1; a++)
                {

                    if (a >= identifier.Length)
                    {



                        stringNum2 += CharBase[cont++];
                    }
                    else if (!char.IsDigit(identifier[a]) || identifier[a] == '0')
                    {
                        cont++;
                    }
                    else
                    {
                        stringNum2 += identifier[a];
                    }

                }
            }

            _progNum = stringNum + "-" + stringNum1 + "-" + stringNum2;

            return _progNum;
        }

        /// <summary>
        /// Builds the license file name, 27 characters in all: seven from baseId, two CharBase
        /// characters, eight from biosId, three more CharBase characters and seven from cpuId. When
        /// an identifier's length is a multiple of three, each digit it would contribute is
        /// replaced by CharBase at the current cont, so that part then comes from CharBase only. A
        /// single cont runs through all three parts.
        /// </summary>
        public static string FilLicNa
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (stringNum2 != null) return stringNum2;

                string stringNum;

                string identifier = baseId();
                stringNum = "";

                string CharBase = "Z~s$T^u@I#P)oQ(a &Tr%LSw#-sd_RTY]uI[oP{} 'hJ=`,.;kY  F a7PLK ^%$$Y  @.,.,.,. .,.$&WEO#!$()[];';;'";
                int cont = 0;

                if (identifier != null)
                {
                    for (int a = 0; stringNum.Length < 7; a++)
                    {

                        if (a >= identifier.Length)
                        {
                            stringNum += CharBase[cont++];
                        }
                        else if (!char.IsDigit(identifier[a]) || identifier[a] == '0')
                        {
                            cont++;
                        }
                        else if (identifier.Length % 3 == 0)
                        {
                            // cont is not advanced here, so consecutive digits repeat the same
                            // CharBase character.
                            stringNum += CharBase[cont];
                        }
                        else
                        {
                            stringNum += identifier[a];
                        }

                    }
                }

                // Appends CharBase[cont] and then the character three positions later, passing
                // over the two in between.
                stringNum += CharBase[cont++];
                cont++;
                cont++;
                stringNum += CharBase[cont];

                identifier = biosId();

                string stringNum1 = "";
                cont++;

                if (identifier != null)
                {
                    for (int a = 0; stringNum1.Length < 8; a++)
                    {

                        if (a >= identifier.Length)
                        {

                            stringNum1 += CharBase[cont++];
                        }
                        else if (!char.IsDigit(identifier[a]) || identifier[a] == '0')
                        {

                        }
                        else
                        {
                            // In the BIOS part cont advances before indexing, so the
                            // multiple-of-three case reads one past the position it had.
                            cont++;
                            if (identifier.Length % 3 == 0)
                            {
                                stringNum1 += CharBase[cont];
                            }
                            else
                            {
                                stringNum1 += identifier[a];
                            }
                        }

                    }
                }

                // Three fixed CharBase characters separate the BIOS part from the CPU part.
                stringNum1 += CharBase[cont++];
                stringNum1 += CharBase[cont++];
                stringNum1 += CharBase[cont++];


                identifier = cpuId();

                string stringNum3 = "";

               

                if (identifier != null)
                {
                    for (int a = 0; stringNum3.Length < 7; a++)
                    {

                        if (a >= identifier.Length)
                        {
                            stringNum3 += CharBase[cont++];
                        }
                        else if (!char.IsDigit(identifier[a]) || identifier[a] == '0')
                        {
                            cont++;
                        }
                        else if (identifier.Length % 3 == 0)
                        {
                            stringNum3 += CharBase[cont];
                        }
                        else
                        {
                            stringNum3 += identifier[a];
                        }

                    }
                }


                stringNum2 = stringNum + stringNum1 + stringNum3;

                return stringNum2;
            }

        }

        /// <summary>
        /// Builds an eight-character machine prefix: four characters from baseId, two from biosId
        /// and two from cpuId. It uses the same CharBase and the same digit-taking and padding
        /// rules as ProgramNumber, so its first three characters match the first part of
        /// ProgramNumber.
        /// </summary>
        public static string IntProgNaum
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (stringNum != null) return stringNum;

                string identifier = baseId();
                string baseNum = "";

                string CharBase = "fdneurf7h4359vn934mfvmksdp34erlndf93ndfddsfgkl9431poimznxc1250k23";
                int cont = 0;

                if (identifier != null)
                {
                    for (int a = 0; baseNum.Length < 4; a++)
                    {

                        if (a >= identifier.Length)
                        {

                            baseNum += CharBase[cont++];
                        }
                        else if (!char.IsDigit(identifier[a]) || identifier[a] == '0')
                        {
                            cont++;
                        }
                        else
                        {
                            baseNum += identifier[a];
                        }

                    }

                }

                identifier = biosId();
                string stringNum1 = "";
                // Same one-step advance between parts as in ProgramNumber.
                cont++;

                if (identifier != null)
                {
                    for (int a = 0; stringNum1.Length < 2; a++)
                    {
                        
                        if (a >= identifier.Length)
                        {
                            
                            stringNum1 += CharBase[cont++];
                        }
                        else if (!char.IsDigit(identifier[a]) || identifier[a] == '0')
                        {
                            
                        }
                        else
                        {
                            cont++;
                            stringNum1 += identifier[a];
                        }

                    }
                }

                identifier = cpuId();
                string stringNum2 = "";

                if (identifier != null)
                {
                    // Two CPU characters here, where ProgramNumber takes one.
                    for (int a = 0; stringNum2.Length < 2; a++)
                    {

                        if (a >= identifier.Length)
                        {
                            
                            

                            stringNum2 += CharBase[cont++];
                        }
                        else if (!char.IsDigit(identifier[a]) || identifier[a] == '0')
                        {
                            cont++;

                        }
                        else
                        {
                            stringNum2 += identifier[a];
                        }

                    }
                }

                stringNum = baseNum + stringNum1 + stringNum2;

                return stringNum;
            }

        }

        /// <summary>
        /// Returns a value 0–9 derived from the length of the license file's text, or -1. For each
        /// file in path it removes the license path from that file's full path. Only the license
        /// file itself leaves an empty string, and dividing 4598 by that zero length throws
        /// DivideByZeroException. Any exception in the loop lands in the catch, which reads path2
        /// and, if the text starts with IntProgNaum, stores its length modulo 10. Example: an
        /// 8-character prefix plus a 15-character license gives 23, so Rot is 3.
        /// </summary>
        public static int Rot
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (_Rot != -1) return _Rot;

                string[] files = null;

                if (ZlpIOHelper.DirectoryExists(path))
                {

                    ZlpFileInfo[] filesz = ZlpIOHelper.GetFiles(path);
                    files = new string[filesz.Length];

                    for (int i = 0; i < filesz.Length; i++)
                    {
                        files[i] = filesz[i].FullName;
                    }
                }
                string path2 = null;

                try
                {
                    if (files != null && files.Length > 0)
                    {

                        foreach (string f in files)
                        {
                            path2 = f;
                            
                            string st = f.Trim();

                            // When the license path ends with a period, it is first cut to the
                            // current file path's length before being removed.
                            string var = st.Replace((path + FilLicNa).Trim().EndsWith(".")? (path + FilLicNa).Trim().Substring(0, f.Length)  :(path + FilLicNa).Trim()
                                , "");
                            var = Convert.ToString(4598 / var.Length);

                        }
                    }
                }
                catch (Exception)
                {
                    // path2 still holds the file being examined when the exception was thrown.
                    string var = File.ReadAllText(path2);
                    if (var.StartsWith(IntProgNaum))
                    {
                        // Files whose text does not start with IntProgNaum leave _Rot at -1.
                        _Rot = var.Length % 10;
                    }
                }
                return _Rot;
            }
        }
        
        /// <summary>
        /// Joins four baseboard properties in a fixed order. A missing property contributes an
        /// empty string, so the result is never null, and the derived strings depend on this order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string baseId()
        {
            return identifier("Win32_BaseBoard", "Model")
            + identifier("Win32_BaseBoard", "Manufacturer")
            + identifier("Win32_BaseBoard", "Name")
            + identifier("Win32_BaseBoard", "SerialNumber");
        }

        /// <summary>
        /// Joins six BIOS properties in a fixed order, with the same empty-string rule as baseId.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string biosId()
        {
            return identifier("Win32_BIOS", "Manufacturer")
            + identifier("Win32_BIOS", "SMBIOSBIOSVersion")
            + identifier("Win32_BIOS", "IdentificationCode")
            + identifier("Win32_BIOS", "SerialNumber")
            + identifier("Win32_BIOS", "ReleaseDate")
            + identifier("Win32_BIOS", "Version");
        }

        /// <summary>
        /// Returns UniqueId or ProcessorId unchanged when present; only the later fallbacks get
        /// MaxClockSpeed appended.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string cpuId()
        {
            //Uses first CPU identifier available in order of preference

            string retVal = identifier("Win32_Processor", "UniqueId");
            if (retVal == "") //If no UniqueID, use ProcessorID
            {
                retVal = identifier("Win32_Processor", "ProcessorId");
                if (retVal == "") //If no ProcessorId, use Name
                {
                    retVal = identifier("Win32_Processor", "Name");
                    if (retVal == "") //If no Name, use Manufacturer
                    {
                        retVal = identifier("Win32_Processor", "Manufacturer");
                    }
                    //Add clock speed for extra security
                    retVal += identifier("Win32_Processor", "MaxClockSpeed");
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads one WMI property from the first instance that yields it without throwing. A null
        /// value ends the search with an empty string, and a class with no instances also gives an
        /// empty string. An exception while reading a property is swallowed and the next instance
        /// is tried, but exceptions from creating the class or listing its instances are not caught
        /// here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string identifier(string wmiClass, string wmiProperty)
        {
            //Return a hardware identifier
            string result = "";
            ManagementClass mc = new ManagementClass(wmiClass);
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if (result == "")
                {
                    try
                    {
                        var some = mo[wmiProperty];

                        if (some != null)
                        {
                            result = some.ToString();
                            break;
                        }
                        else
                        {

                                break;
                        }


                    }
                    catch
                    {
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads code in a permuted order: for step pn it takes the character at GetPosition(pn,
        /// largo) and maps it with CharU(pn, ...). The decoded text is expected to begin with a
        /// number T, '/', a number K, '/'. The loop then passes over T−1 positions, drops the next
        /// decoded character and returns the K characters after it. Example: with T = 3 and K = 5,
        /// two positions are passed over, one is dropped and five are returned. A number
        /// Convert.ToInt32 rejects, including an empty one, gives null, as does input too short to
        /// reach K characters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string DeCode(string code)
        {

            int total = -1;
            int key = -1;

            bool start = true;

            int largo = code.Length;
            int pn = 0;

            string stringNum = "";


            for (int i = 0; i < largo; i++)
            {
                // Skip phase: active once key is set and before the payload starts, which -2 in
                // total marks.
                if (key != -1 && total != -2)
                {
                    total--;
                    pn++;
                    if (total == 0)
                    {
                        // Undoes the last increment so the character at this position is read
                        // below.
                        pn--;
                    }
                    else
                    {
                        continue;
                    }
                }

                int ch = GetPosition(pn, largo);
                char c;
                c = CharU(pn, code[ch]);
                pn++;

                if (c == '/')
                {
                    try
                    {
                        if (start)
                        {
                            total = Convert.ToInt32(stringNum);
                            start = false;

                        }
                        else
                        {
                            key = Convert.ToInt32(stringNum);
                        }
                    }
                    catch (Exception)
                    {

                        return null;
                    }

                    stringNum = "";
                }
                else
                {
                    // In the payload phase key counts down once per character, and reaching zero
                    // ends decoding.
                    if (total == -2)
                    {
                        key--;
                    }


                    stringNum += c;
                    // The first character after the skip phase is discarded, and the payload phase
                    // begins.
                    if (total == 0)
                    {
                        stringNum = "";
                        total = -2;
                    }
                    else if (key == 0)
                    {

                        string str = stringNum;

                        return str;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Maps an encoded character to a decoded one for position chN. It searches the 93 values
        /// from 93·(chN+1) downward for the first whose GenLetTu equals the character code minus
        /// 33, then returns the character 126 − (match mod 93), which lies in 34–126. If none
        /// matches, NewI stays -1, and since C# remainder keeps the sign the result is character
        /// 127. Example: chN = 0 searches 93 down to 1, and a match at 93 gives '~'.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static char CharU(int chN ,char c)
        {
            
            int ASCII = Convert.ToInt32(c);

            ASCII -= 33;

            int i = 93 * (chN + 1);
            int NewI = -1;

            for (int k = 93; k > 0; k--)
            {


                if (GenLetTu(i - (93 - k)) == ASCII)
                {
                    NewI = (i - (93 - k));

                    break;
                }

            }


            char result = Convert.ToChar(126 - NewI % 93);

            return result;
        }

        /// <summary>
        /// Subtracts (length − 1 − chN) from the triangular number length·(length+1)/2 and passes
        /// the result to PositionI. For chN from 0 to length−1 this gives consecutive values ending
        /// at the triangular number; with length 10, chN 0 gives 46 and chN 9 gives 55.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetPosition(int chN, int length)
        {


            int sum = ((length * length + length) / 2) - (length - 1 - chN);

            return PositionI(sum);
        }
    }
}
