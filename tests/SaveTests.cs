/*
 * Checks that reading settings with no settings file gives the assembly's folder as ini_path. It
 * then checks that a written ini_path reads back unchanged. Any settings file already in the
 * common application data folder is saved first and restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bridge_signalhound.utils;
using Xunit;

namespace Bridge_signalhound.Tests;

public class SaveTests
{
    [Fact]
    public void ReadSettings_GivesBackTheWrittenIniPath_OrTheProgramFolderWithoutSettings()
    {
        var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Solmevik", "Bridge_signalhound", "settings.properties");
        var kept = File.Exists(file) ? File.ReadAllBytes(file) : null;
        try
        {
            // The file must be absent for the default ini_path to be returned.
            if (kept != null)
                File.Delete(file);
            Assert.Equal(Path.GetDirectoryName(typeof(Save).Assembly.Location), Save.ReadSettings()["ini_path"]);

            Save.WriteSettings(new Dictionary<string, string> { ["ini_path"] = "/presets/sweep.ini" });
            Assert.Equal("/presets/sweep.ini", Save.ReadSettings()["ini_path"]);
        }
        finally
        {
            // Puts back the previous file, or removes the one this test wrote.
            if (kept != null)
                File.WriteAllBytes(file, kept);
            else
                File.Delete(file);
        }
    }
}
