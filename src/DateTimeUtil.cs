/*
 * Reports the current UTC time as microseconds since the Unix epoch, optionally shifted by an NTP
 * offset in milliseconds, plus a local timestamp string.
 */
using UnityEngine;
using System;

public class DateTimeUtil {
	
	private static long UNIX_EPOCH_TICKS = new DateTime(1970, 1, 1).Ticks;

	public static long CurrentTimeMicros {
		get {
			long ticks = DateTime.UtcNow.Ticks - UNIX_EPOCH_TICKS;
			long micros = ticks / 10;
			return micros;
		}
	}

	public static int NtpOffset { get; set; }
	public static long CurrentTimeMicrosNTP { 
		get {
			// 1000L turns milliseconds into microseconds in long arithmetic.
			return CurrentTimeMicros - NtpOffset * 1000L;
		}
	}

	//for filename auto backup
	public static string CurrentTimeString() {
		return DateTime.Now.ToString ("yyyy-MM-dd_HHmmss");
	}

}
