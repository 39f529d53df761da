using System;
using System.IO;
using System.Collections.Generic;

namespace ValraNo
{
	/// <summary>
	/// Plain INI text file. Every Get reads the file as it is on disk and every Set writes it at
	/// once, so two processes sharing one file see each other's changes. Section and key names
	/// match whatever their case; a missing file reads as empty.
	/// </summary>
	public class TIniFile
	{
		public string path = "";

		public void OpenFile(string cPath)
		{
			path = cPath;
		}

		private string[] ReadLines()
		{
			try
			{
				return File.ReadAllLines(path);
			}
			catch (Exception)
			{
				return new string[0];
			}
		}

		private static string SectionName(string line)
		{
			line = line.Trim();
			if (line.StartsWith("[") && line.EndsWith("]"))
				return line.Substring(1, line.Length - 2).Trim();
			return null;
		}

		/// <summary>
		/// Returns the index of the key's line in the section, -1 when absent; iEnd is set to the
		/// line after the section's last entry, or -1 when the section is missing.
		/// </summary>
		private static int FindKey(string[] lines, string section, string key, out int iEnd)
		{
			bool inSection = false;
			iEnd = -1;
			for (int i = 0; i < lines.Length; i++)
			{
				string name = SectionName(lines[i]);
				if (name != null)
				{
					if (inSection)
						return -1;
					inSection = String.Compare(name, section, StringComparison.OrdinalIgnoreCase) == 0;
					if (inSection)
						iEnd = i + 1;
					continue;
				}
				if (!inSection)
					continue;
				if (lines[i].Trim() != "")
					iEnd = i + 1;
				int p = lines[i].IndexOf('=');
				if (p > 0 && String.Compare(lines[i].Substring(0, p).Trim(), key, StringComparison.OrdinalIgnoreCase) == 0)
					return i;
			}
			return -1;
		}

		public string[] GetSections()
		{
			List<string> sections = new List<string>();
			foreach (string line in ReadLines())
			{
				string name = SectionName(line);
				if (name != null)
					sections.Add(name);
			}
			return sections.ToArray();
		}

		public string GetINIString(string section, string key, string cDefault)
		{
			string[] lines = ReadLines();
			int iEnd;
			int i = FindKey(lines, section, key, out iEnd);
			if (i < 0)
				return cDefault;
			return lines[i].Substring(lines[i].IndexOf('=') + 1).Trim();
		}

		public string GetINIString(string section, string key)
		{
			return GetINIString(section, key, "");
		}

		public long GetINILong(string section, string key, long lDefault)
		{
			long l;
			if (long.TryParse(GetINIString(section, key, ""), out l))
				return l;
			return lDefault;
		}

		public long GetINILong(string section, string key)
		{
			return GetINILong(section, key, 0);
		}

		public int GetINIInt(string section, string key, int iDefault)
		{
			return (int)GetINILong(section, key, iDefault);
		}

		public int GetINIInt(string section, string key)
		{
			return GetINIInt(section, key, 0);
		}

		public bool GetINIBool(string section, string key, bool bDefault)
		{
			string s = GetINIString(section, key, "");
			long l;
			bool b;
			if (long.TryParse(s, out l))
				return l != 0;
			if (bool.TryParse(s, out b))
				return b;
			return bDefault;
		}

		public void SetINIString(string section, string key, string value)
		{
			List<string> lines = new List<string>(ReadLines());
			int iEnd;
			int i = FindKey(lines.ToArray(), section, key, out iEnd);
			if (i >= 0)
				lines[i] = key + "=" + value;
			else if (iEnd >= 0)
				lines.Insert(iEnd, key + "=" + value);
			else
			{
				lines.Add("[" + section + "]");
				lines.Add(key + "=" + value);
			}
			File.WriteAllLines(path, lines.ToArray());
		}

		public void SetINILong(string section, string key, long value)
		{
			SetINIString(section, key, value.ToString());
		}

		public void SetINIInt(string section, string key, int value)
		{
			SetINIString(section, key, value.ToString());
		}
	}
}
