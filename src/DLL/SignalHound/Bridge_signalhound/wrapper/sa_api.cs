/*
 * P/Invoke bindings to the native sa_api library, loaded through the relative path
 * libs/sa_api.dll, plus integer constants for detector, scale and mode arguments. Each function
 * returns an int status; SignalHound.Init passes SA_MIN_MAX, SA_LOG_SCALE and SA_SWEEPING.
 */
using System;
using System.Runtime.InteropServices;

namespace Bridge_signalhound.wrapper;

class sa_api
{
	public const int SA_MIN_MAX = 0x0;
	public const int SA_AVERAGE = 0x1;

	public const int SA_LOG_SCALE = 0x0;
	public const int SA_LIN_SCALE = 0x1;
	public const int SA_LOG_FULL_SCALE = 0x2;
	public const int SA_LIN_FULL_SCALE = 0x3;

	public const int SA_IDLE = -1;
	public const int SA_SWEEPING = 0;
	public const int SA_REAL_TIME = 1;
	public const int SA_IQ = 2;
	public const int SA_AUDIO = 3;
	public const int SA_TG_SWEEP = 4;

	/// <summary>
	/// The new handle comes back through the ref argument, which SignalHound.Connect checks instead
	/// of the status.
	/// </summary>
	[DllImport("libs/sa_api.dll")]
    public static extern int saOpenDevice(ref int device);

	[DllImport("libs/sa_api.dll")]
	public static extern int saCloseDevice(int device);

	[DllImport("libs/sa_api.dll")]
	public static extern int saGetSerialNumber(int device, out int serialNumber);

	[DllImport("libs/sa_api.dll")]
	public static extern int saGetSerialNumberList(int[] serialNumbers, ref int deviceCount);

	[DllImport("libs/sa_api.dll")]
	public static extern int saQuerySweepInfo(int device, out int sweepLength, out double startFreq, out double binSize);

	/// <summary>
	/// [In, Out] copies the caller-allocated arrays back after the call; SignalHound sizes them to
	/// the sweepLength reported by saQuerySweepInfo.
	/// </summary>
	[DllImport("libs/sa_api.dll")]
	public static extern int saGetSweep_32f(int device, [In, Out] float[] min, [In, Out] float[] max);

	[DllImport("libs/sa_api.dll")]
	public static extern int saConfigLevel(int device, double refv);

	[DllImport("libs/sa_api.dll")]
	public static extern int saInitiate(int device, int mode, uint flag);

	[DllImport("libs/sa_api.dll")]
	public static extern int saConfigAcquisition(int device, int detector, int scale);

	[DllImport("libs/sa_api.dll")]
	public static extern int saConfigCenterSpan(int device, double center, double span);

    [DllImport("libs/sa_api.dll")]
	public static extern int saConfigSweepCoupling(int device, double rbw, double vbw, Boolean reject);
}
