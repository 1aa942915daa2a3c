/*
 * Wraps one device handle from the sa_api native library. Connect opens it, then Init applies the
 * stored center, span, RBW and VBW, starts sweeping and sizes the trace buffers. Preset values
 * reach the device only if ReadIni ran before Connect. GetTrace returns a length header, the
 * maximum trace as 4-byte floats and a trailing newline.
 */
using Bridge_signalhound.utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace Bridge_signalhound.wrapper;

public class SignalHound
{
    /// <summary>
    /// -1 means no open device; IsConnect checks for a non-negative handle, and Disconnect resets
    /// it to -1.
    /// </summary>
    private int deviceHandle = -1;

    /// <summary>
    /// Used until ReadIni overwrites them; RBW, VBW and the remaining fields start at zero.
    /// </summary>
    private double currentSpan = 10e6;
    private double currentCenter = 106.6e6;
    private double currentRbw;
    private double currentVbw;
    private double currentAttenuation;
    private double currentSweepTime;
   
    private float[] minTrace;
    private float[] maxTrace;
    private byte[]? headerTrace; 
    private byte[]? traceArray;
    private int numberOfPoints;

    private double currentStart;
    private double currentStop;
    private int status;

    public string? inipath;

    public SignalHound() 
    {
    }

    public Boolean Connect()
    {
        try
        {
            // Reset first, so an open that leaves the handle unwritten still reads as
            // disconnected; the status is only logged, and success is judged by the handle alone.
            this.deviceHandle = -1;
            this.status = sa_api.saOpenDevice(ref this.deviceHandle);
            UpdateStatus("Connect", status);
            UpdateStatus("Connect Handle", this.deviceHandle);

            if (IsConnect())
            {
                Init();
                return true;
            }
        }
        catch (Exception ex)
        {
            // Exceptions such as a native library that cannot be loaded are only logged, and the
            // method then returns false.
            Log(ex.ToString());
        }

        return false;
    }

    public void Disconnect()
    {
        if (IsConnect())
        {
            this.status = sa_api.saCloseDevice(deviceHandle);
            UpdateStatus("Disconnect", status);
            this.deviceHandle = -1;
        }
    }

    public void Init()
    {
        sa_api.saConfigLevel(deviceHandle, 0);
        sa_api.saConfigCenterSpan(deviceHandle, currentCenter, currentSpan);
        sa_api.saConfigSweepCoupling(deviceHandle, currentRbw, currentVbw, false);
        sa_api.saConfigAcquisition(deviceHandle, sa_api.SA_MIN_MAX, sa_api.SA_LOG_SCALE);
        sa_api.saInitiate(deviceHandle, sa_api.SA_SWEEPING, 0);

        int sweepLength;
        double startFreq, binSize;
        
        // Queried after saInitiate; sweepLength sizes the min and max arrays that GetTrace later
        // passes to saGetSweep_32f.
        sa_api.saQuerySweepInfo(deviceHandle, out sweepLength, out startFreq, out binSize);

        this.numberOfPoints = sweepLength;
        this.minTrace = new float[sweepLength];
        this.maxTrace = new float[sweepLength];

        // 1000 points give 4000 bytes, a 6-byte header '#44000' and a 4007-byte buffer including
        // the newline. Header and newline are written once here; GetTrace only overwrites the
        // bytes between them.
        this.headerTrace = Encoding.ASCII.GetBytes("#" + (this.numberOfPoints * 4).ToString().Length + (this.numberOfPoints * 4).ToString());
        this.traceArray = new byte[this.headerTrace.Length + 4 * this.numberOfPoints + 1];
        this.headerTrace.CopyTo(this.traceArray, 0);
        this.traceArray[this.traceArray.Length - 1] = 10; //NEWLINE CHARACTER

        MainWindow.Log(this.headerTrace.Length + " " + this.traceArray.Length + " TRACE LENGTH");
    }

    public Boolean IsConnect()
    {
        return deviceHandle >= 0;
    }

    public string GetSpan(Boolean simple=false)
    {
        // Returns the raw double as text when simple is true; otherwise Utils scales it, so 1e7
        // becomes 10MHz.
        if(simple)
            return this.currentSpan.ToString();
        return Utils.GetTransformedValue(this.currentSpan);
    }

    public string GetCenter(Boolean simple=false)
    {
        if (simple)
            return this.currentCenter.ToString();
        return Utils.GetTransformedValue(this.currentCenter);
    }

    public string GetStart(Boolean simple=false)
    {
        if (simple)
            return this.currentStart.ToString();
        return Utils.GetTransformedValue(this.currentStart);
    }

    public string GetStop(Boolean simple=false)
    {
        if (simple)
            return this.currentStop.ToString();
        return Utils.GetTransformedValue(this.currentStop);
    }


    public int GetNumberOfPoints()
    {
        return this.numberOfPoints;
    }

    public string GetRBW(Boolean simple=false)
    {
        if (simple)
            return this.currentRbw.ToString();
        return Utils.GetTransformedValue(this.currentRbw);
    }

    public string GetVBW(Boolean simple=false)
    {
        if (simple)
            return this.currentVbw.ToString();
        return Utils.GetTransformedValue(this.currentVbw);
    }

    public string GetAtt()
    {
        return this.currentAttenuation.ToString();
    }

    public byte[] GetTrace()
    {
        // Copies only the maximum trace, each float as 4 bytes in machine byte order. The buffers
        // are null until Init runs, and the same array is returned every call, so a kept reference
        // sees the next sweep.
        sa_api.saGetSweep_32f(this.deviceHandle, this.minTrace, this.maxTrace);
        for(var i = 0; i < this.maxTrace.Length; i++)
        {
            Array.Copy(BitConverter.GetBytes(this.maxTrace[i]), 0, this.traceArray!, this.headerTrace!.Length + i * 4, 4);
        }

        return this.traceArray!;
    }

    public void UpdateStatus(string functionname, int status)
    {
        this.status = status;
        this.Log(functionname + " " + status);
    }

    public void Log(string text)
    {
        MainWindow.Log(text);
    }

    public void ReadIni()
    {
        // Reads from the line starting with [Sweep] up to the next blank line; each line sets at
        // most its first matching key, and keys not in the file keep these defaults.
        if (this.inipath == null) return;
        if (!File.Exists(this.inipath)) return;

        bool sweepSection = false;
        Dictionary<string, string> content = new Dictionary<string, string>
        {
            ["Start"] = "9.5e+07",
            ["Stop"] = "1.05e+08",
            ["Center"] = "1e+08",
            ["Span"] = "1e+07",
            ["Step"] = "2e+07",
            ["RBW"] = "100000",
            ["VBW"] = "100000",
            ["Attenuation"] = "0",
            ["SweepTime"] = "0.001"
        };

        foreach (string line in File.ReadLines(this.inipath))
        {
            if (line.StartsWith("[Sweep]"))
                sweepSection = true;

            if (sweepSection && "" == line.Trim())
                break;

            if (sweepSection)
            {
                foreach (string key in content.Keys)
                    if (Save.AddToDict(key, line, ref content)) break;
            }     
        }

        // TryParse writes 0 on failure, so an unparsable value sets the field to zero rather than
        // to the default.
        Double.TryParse(content["Start"], NumberStyles.Any, CultureInfo.InvariantCulture, out this.currentStart);
        Double.TryParse(content["Stop"], NumberStyles.Any, CultureInfo.InvariantCulture, out this.currentStop);
        Double.TryParse(content["Span"], NumberStyles.Any, CultureInfo.InvariantCulture, out this.currentSpan);
        Double.TryParse(content["Center"], NumberStyles.Any, CultureInfo.InvariantCulture, out this.currentCenter);
        Double.TryParse(content["RBW"], NumberStyles.Any, CultureInfo.InvariantCulture, out this.currentRbw);
        Double.TryParse(content["VBW"], NumberStyles.Any, CultureInfo.InvariantCulture, out this.currentVbw);
        Double.TryParse(content["Attenuation"], NumberStyles.Any, CultureInfo.InvariantCulture, out this.currentAttenuation);
        Double.TryParse(content["SweepTime"], NumberStyles.Any, CultureInfo.InvariantCulture, out this.currentSweepTime);   
    }
}
