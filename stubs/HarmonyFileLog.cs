/*
 * Stand-in for HarmonyX's HarmonyLib.Tools.HarmonyFileLog, which Lib.Harmony lacks. Enabling it
 * turns on Lib.Harmony's own debug log, written to harmony.log.txt in the working directory.
 */
using System.IO;

namespace HarmonyLib.Tools
{
	public static class HarmonyFileLog
	{
		public static bool Enabled
		{
			get { return Harmony.DEBUG; }
			set
			{
				if (value && FileLog.LogWriter == null)
				{
					FileLog.LogWriter = new StreamWriter("harmony.log.txt") { AutoFlush = true };
				}
				Harmony.DEBUG = value;
			}
		}
	}
}
