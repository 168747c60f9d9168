using System;
using System.Collections.Generic;
using CalvaRa.Types;
using CalvaRa.Utilities;

namespace CalvaRa
{
    /// <summary>
    /// UserVersion
    /// 
    /// Named user versions over the version history of a monitor group. A user version
    /// starts at a version and holds that version and every later one made from it,
    /// until it is stopped. Kept on disk by Writer.WriterUserVersion.
    /// </summary>
    [Serializable]
    public class UserVersion
    {
        [NonSerialized]
        public StoreParameters SP;

        List<UserVersionData> m_Data;

        public UserVersion(StoreParameters SP)
        {
            this.SP = SP;
            m_Data = new List<UserVersionData>();
        }

        /// <summary>
        /// Starts the user version Name at StartVersion, stopped at StopVersion or, leaving
        /// that version out, at ExcludedStopVersion when they are given. Returns its label.
        /// </summary>
        public string Add(String StartVersion, String StopVersion, String Name, String ExcludedStopVersion)
        {
            UserVersionData data = new UserVersionData(Name, StartVersion);
            if (StopVersion != null)
            {
                data.Stops[StopVersion] = false;
            }
            if (ExcludedStopVersion != null)
            {
                data.Stops[ExcludedStopVersion] = true;
            }
            lock (m_Data)
            {
                m_Data.Add(data);
            }
            Writer.WriterUserVersion(this, SP);
            return Util.UserVersionCalc(StartVersion, StartVersion, Name);
        }

        public void StopUserVersion(String Name, String Version, bool ExcludeNow)
        {
            lock (m_Data)
            {
                foreach (UserVersionData data in m_Data)
                {
                    if (data.Name.Equals(Name) && data.Contains(Version))
                    {
                        data.Stops[Version] = ExcludeNow;
                    }
                }
            }
            Writer.WriterUserVersion(this, SP);
        }

        public void RemoveStopUserVersion(String Name, String Version)
        {
            lock (m_Data)
            {
                foreach (UserVersionData data in m_Data)
                {
                    if (data.Name.Equals(Name))
                    {
                        data.Stops.Remove(Version);
                    }
                }
            }
            Writer.WriterUserVersion(this, SP);
        }

        public List<String> UserVersionList()
        {
            List<String> names = new List<String>();
            lock (m_Data)
            {
                foreach (UserVersionData data in m_Data)
                {
                    if (!names.Contains(data.Name))
                    {
                        names.Add(data.Name);
                    }
                }
            }
            return names;
        }

        /// <summary>
        /// The labels of the user versions that hold Version, null when none does.
        /// Statuses, when given, gets the user versions that hold it.
        /// </summary>
        public List<String> GetUserVersion(String Version, List<UserVersionStatus> Statuses)
        {
            List<String> labels = new List<String>();
            lock (m_Data)
            {
                foreach (UserVersionData data in m_Data)
                {
                    if (!data.Contains(Version))
                    {
                        continue;
                    }
                    string label = Util.UserVersionCalc(data.StartVersion, Version, data.Name);
                    if (label == null)
                    {
                        continue;
                    }
                    labels.Add(label);
                    if (Statuses != null)
                    {
                        UserVersionStatus status = new UserVersionStatus();
                        status.name = data.Name;
                        status.startVersion = data.StartVersion;
                        foreach (KeyValuePair<string, bool> stop in data.Stops)
                        {
                            status.stopVersion = stop.Key;
                        }
                        Statuses.Add(status);
                    }
                }
            }
            if (labels.Count == 0)
            {
                return null;
            }
            return labels;
        }

        /// <summary>
        /// A span of versions: from StartVersion on, up to its stops
        /// (a stop that is true leaves its own version out).
        /// </summary>
        [Serializable]
        public class UserVersionData
        {
            public string Name;
            public string StartVersion;
            public Dictionary<string, bool> Stops;

            public UserVersionData(string Name, string StartVersion)
            {
                this.Name = Name;
                this.StartVersion = StartVersion;
                Stops = new Dictionary<string, bool>();
            }

            public bool Contains(string version)
            {
                bool excluded;
                for (string v = version; v != null; v = Namer.PreviousVersion(v))
                {
                    if (Stops.TryGetValue(v, out excluded) && (excluded || v != version))
                    {
                        return false;
                    }
                    if (v.Equals(StartVersion))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
