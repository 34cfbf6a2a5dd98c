/*
 * Declares a static health-data import method taking a user and date range.
 */
using System;
using Newtonsoft.Json;
using SevenDays.Models;





namespace SevenDays.Helpers
{
	public static class AppleHealthHelper
	{
		public static void ImportHealthData(long userID, DateTime start, DateTime end)
		{
		}
	}
}
