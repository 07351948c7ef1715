// Stand-in for the outside config library EvnoRex.ConfigurationManager, which can't be had here:
// it reads the running program's appSettings.
using System;

namespace EvnoRex.ConfigurationManager
{
	public class ConfigReader
	{
		/// <summary>
		/// The appSettings value for key, or defaultValue when the program's config has none.
		/// </summary>
		public static String GetValue(String key, String defaultValue)
		{
			String value = System.Configuration.ConfigurationManager.AppSettings[key];
			return value == null ? defaultValue : value;
		}
	}
}
