/*
 * Formats a frequency in hertz: GetPowerUnit adds 3 for each division by 1000 the value allows,
 * and that power picks the suffix. For example, 2.5e9 gives power 9 and the text 2.5GHz.
 */
using System;

namespace Bridge_signalhound.utils;

class Utils
{
    public static string GetTransformedValue(double value)
    {
        int powerUnit = GetPowerUnit(value);
        return (value / Math.Pow(10, powerUnit)) + GetFrequencyUnit(powerUnit);
    }

	public static string GetFrequencyUnit(int index)
	{
		switch (index)
		{
			case 3: return "kHz";
			case 6: return "MHz";
			case 9: return "GHz";
			case 12: return "tHz";
			case 15: return "pHz";
			case 18: return "eHz";
			case 21: return "zHz";
			default: return "Hz";
		}
	}

	public static int GetPowerUnit(double value)
	{
		int powerUnit = 0;
		while (value >= 1000.0)
		{
			value /= 1000.0;
			powerUnit += 3;
		}
		return powerUnit;
	}
}
