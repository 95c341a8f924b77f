using System;
using System.Configuration;

/// <summary>
/// Settings of the service manager that hosts these dialogs, read from the host program's
/// appSettings (its App.config).
/// </summary>
internal static class AppConfig
{
	/// <summary>
	/// Name of the converter service that ServiceSettingsForm configures.
	/// </summary>
	public static string DcService
	{
		get { return ConfigurationManager.AppSettings["DcService"]; }
	}

	public static bool MultiConvEnabled
	{
		get { return Convert.ToBoolean(ConfigurationManager.AppSettings["MultiConvEnabled"]); }
	}

	public static int NumOfConverterInstance
	{
		get { return Convert.ToInt32(ConfigurationManager.AppSettings["NumOfConverterInstance"]); }
	}
}
