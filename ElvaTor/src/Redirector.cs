using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace ElvaTor
{
    /// <summary>
    /// Maps the paths an index stores (on the internal drive) back to a real location: the default drive, or a
    /// custom folder for a mapped branch. A path rooted at '/' has no drive letter and keeps its root.
    /// </summary>
    [Serializable]
    public class Redirector
    {
        private char m_DefaultDrive;
        private readonly SortedDictionary<string, string> m_Mappings = new SortedDictionary<string, string>(StringComparer.Ordinal);

        public Redirector(char drive)
        {
            m_DefaultDrive = drive;
        }

        public char DefaultDrive
        {
            get { return m_DefaultDrive; }
            set { m_DefaultDrive = value; }
        }

        private static string key(string path)
        {
            string sep = Path.DirectorySeparatorChar.ToString();
            if (!path.EndsWith(sep, StringComparison.Ordinal))
                path += sep;
            return path.StartsWith("/", StringComparison.Ordinal) ? path : path.Substring(1).ToUpperInvariant();
        }

        public void AddMapping(string from, string to)
        {
            m_Mappings[key(from)] = to;
        }

        public void RemoveMapping(string from, bool isFolder)
        {
            m_Mappings.Remove(key(from));
        }

        /// <summary>
        /// Only the drive is changed to the default drive; custom mappings are not applied.
        /// </summary>
        public string MapDriveOnly(string path, bool isFile)
        {
            return PathUtils.SetDriveLetter(path, m_DefaultDrive);
        }

        /// <summary>
        /// The longest mapped branch that holds the path gives its new root, else the default drive.
        /// </summary>
        public string Map(string path)
        {
            string match = null;
            string pathKey = key(path);
            foreach (string from in m_Mappings.Keys)
            {
                if (pathKey.StartsWith(from, StringComparison.Ordinal) && (match == null || from.Length > match.Length))
                    match = from;
            }
            if (match == null)
                return MapDriveOnly(path, false);
            int dropped = path.StartsWith("/", StringComparison.Ordinal) ? 0 : 1;
            string mapped = Path.Combine(m_Mappings[match], path.Substring(Math.Min(path.Length, match.Length + dropped)));
            if (path.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) && !mapped.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                mapped += Path.DirectorySeparatorChar;
            return mapped;
        }

        public string MapFile(string pathAndFilename)
        {
            return Path.Combine(Map(Path.GetDirectoryName(pathAndFilename)), Path.GetFileName(pathAndFilename));
        }

        public void Save(string filename)
        {
            using (XmlTextWriter xml = new XmlTextWriter(filename, System.Text.Encoding.UTF8))
            {
                xml.WriteStartElement("Redirector");
                xml.WriteElementString("DefaultDrive", m_DefaultDrive.ToString(CultureInfo.InvariantCulture));
                foreach (KeyValuePair<string, string> mapping in m_Mappings)
                {
                    xml.WriteStartElement("Mapping");
                    xml.WriteAttributeString("from", mapping.Key);
                    xml.WriteAttributeString("to", mapping.Value);
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }
        }

        public void Load(string filename)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            m_DefaultDrive = doc.DocumentElement["DefaultDrive"].InnerText[0];
            m_Mappings.Clear();
            foreach (XmlElement mapping in doc.DocumentElement.GetElementsByTagName("Mapping"))
                m_Mappings[mapping.GetAttribute("from")] = mapping.GetAttribute("to");
        }
    }
}
