// Stand-in for the outside config library EvnoRex.ConfigurationManager, which can't be had here:
// it reads the running program's appSettings.
using System;
using System.Configuration;

namespace EvnoRex.ConfigurationManager
{
	public class ConfigReader
	{
		/// <summary>
		/// The appSettings value for key, or defaultValue when the program's config has none.
		/// </summary>
		public static String GetValue(String key, String defaultValue)
		{
			// Read from the program's config file on each call: under Mono, the first web service
			// call replaces the configuration that ConfigurationManager.AppSettings reads.
			KeyValueConfigurationElement setting = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings[key];
			return setting == null ? defaultValue : setting.Value;
		}
	}
}
