/*
 * Writes a preset file with three sections and reads it. The values are checked in their formatted
 * form, and Start also in its raw Hz form. It then reads from a path that does not exist.
 */
using System.IO;
using Bridge_signalhound.wrapper;
using Xunit;

namespace Bridge_signalhound.Tests;

public class SignalHoundTests
{
    [Fact]
    public void ReadIni_TakesTheSweepSectionOnly_AndKeepsValuesWhenThePresetIsMissing()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "preset.ini");
        // General and Trace also set Start or Center, and RBW carries a trailing comment. The
        // expected values show that only Sweep is used and the comment is dropped.
        File.WriteAllText(path, "[General]\nStart=1\n\n[Sweep]\nStart=\nStop=1.1e+08\nCenter=1.02e+08\nSpan=1.6e+07\n" +
            "RBW=30000 # a comment\nVBW=10000\nAttenuation=10\n\n[Trace]\nCenter=5\n");
        var signalHound = new SignalHound { inipath = path };

        signalHound.ReadIni();

        Assert.Equal("95MHz", signalHound.GetStart());
        // Passing true gives plain Hz digits instead of the unit-formatted text.
        Assert.Equal("95000000", signalHound.GetStart(true));
        Assert.Equal("110MHz", signalHound.GetStop());
        Assert.Equal("102MHz", signalHound.GetCenter());
        Assert.Equal("16MHz", signalHound.GetSpan());
        Assert.Equal("30kHz", signalHound.GetRBW());
        Assert.Equal("10kHz", signalHound.GetVBW());
        Assert.Equal("10", signalHound.GetAtt());

        // With the file missing, the center read earlier must remain.
        signalHound.inipath = path + ".missing";
        signalHound.ReadIni();

        Assert.Equal("102MHz", signalHound.GetCenter());
    }
}
