/*
 * Saves key=value settings to settings.properties under the common application-data folder and
 * reads them back. ReadSettings starts from defaults that matching file lines override through
 * AddToDict, which SignalHound.ReadIni also uses for presets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Bridge_signalhound.utils;

class Save
{
    public static void WriteSettings(Dictionary<string, string> dict)
    {
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Solmevik");
        Directory.CreateDirectory(folder);
        string pluginFolder = Path.Combine(folder, "Bridge_signalhound");
        Directory.CreateDirectory(pluginFolder);
        // File.Create replaces any existing file, so it then holds only the given pairs as ASCII
        // lines. A null value is written as empty, and ReadSettings skips empty values, keeping
        // its default.
        FileStream fs = File.Create(Path.Combine(pluginFolder, "settings.properties"));

        if (dict != null)
        {
            foreach (var pair in dict)
            {
                fs.Write(Encoding.ASCII.GetBytes(pair.Key + "=" + pair.Value + "\n"));
            }
        }
        fs.Close();
    }

    /// <summary>
    /// Matches a line that starts with the key followed directly by '=', ignoring case, and keeps
    /// the trimmed text between the first '=' and any '#'. Key RBW with line 'rbw=250000 # x'
    /// stores 250000, while 'RBW = 1' does not match. It returns true for a matching line even when
    /// the value is empty and not stored.
    /// </summary>
    public static Boolean AddToDict(string key, string line, ref Dictionary<string, string> dict)
    {
        if (line.ToLower().StartsWith(key.ToLower() + "="))
        {
            String[] line_value = line.Split("=");
            if (line_value.Length > 1)
            {
                var value = line_value[1].Trim();
                line_value = value.Split("#");
                value = line_value[0].Trim(); //this is to remove the comment section
                if (value.Length > 0)
                    dict[key] = value;
                return true;
            }
        }
        return false;
    }

    public static Dictionary<string, string> ReadSettings()
    {
        var executableFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";
        Dictionary<string, string> dict = new Dictionary<string, string> { ["ini_path"] = executableFolder };
        var fname = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Solmevik"), "Bridge_signalhound"), "settings.properties");

        if (File.Exists(fname))
        {
            foreach (var line in File.ReadAllLines(fname))
            {
                foreach (string key in dict.Keys)
                    if (AddToDict(key, line, ref dict)) break;
            }
        }

        return dict;
    }
}
