using System;
using System.Configuration.Install;
using Microsoft.Win32;
using System.Management;
using System.ServiceProcess;


/// <summary>
/// Reads HKEY_CLASSES_ROOT and HKEY_LOCAL_MACHINE to grade installed components. No method throws:
/// any exception is turned into 0 or false.
/// </summary>
internal sealed class SystemChecker
{
	public SystemChecker ()
	{
	}
	
	/// <summary>
	/// Check if the Web matrix is installed
	/// </summary>
	/// <returns>0 - Not installed or too old, 1 - Older version, 2 - Recent version</returns>
	public short GetFirstVersionTier()
	{
		try
		{  
			using (RegistryKey regKey = Registry.ClassesRoot.OpenSubKey("WebMatrix.Server.1"))
			{
				if (regKey == null)
					return 0;

				// Reads the key's default (unnamed) value. A non-string value makes the cast
				// throw, which returns 0.
				string productVersion = (string)regKey.GetValue("");

				if (productVersion != null)
				{
					string[] productVersionSplit = productVersion.Split(new char[] { '.' });
					int major;
					if (int.TryParse(productVersionSplit[2], out major))
					{
						// The bounds are 8 and 14: below 8 gives 0, 8 to 13 gives 1, and 14 or
						// more gives 2.
						if (major < 8)
							return 0;
						else if (major < 14)
							return 1;
						else
							return 2;
					}
					else
						return 0;
				}
				else
					return 0;

			}
		} // try
		catch 
		{
			return 0;
		}
	}

	/// <summary>
	/// Check if the WebMatrix.Server.0 is installed
	/// </summary>
	/// <returns>0 - Not installed or too old, 1 - Older version, 2 - Recent version</returns>
	public short GetSecondVersionTier()
	{
		try
		{  
			using (RegistryKey regKey = Registry.ClassesRoot.OpenSubKey("WebMatrix.Server.0"))
			{
				if (regKey == null)
					return 0;

				string productVersion = (string)regKey.GetValue("");

				if (productVersion != null)
				{
					string[] productVersionSplit = productVersion.Split(new char[] { '.' });
					int major;
					// Uses the same third-part parsing and 8/14 bounds as GetFirstVersionTier.
					if (int.TryParse(productVersionSplit[2], out major))
					{
						if (major < 8)
							return 0;
						else if (major < 14)
							return 1;
						else
							return 2;
					}
					else
						return 0;
				}
				else
					return 0;

			}
		} // try
		catch 
		{
			return 0;
		}  
	}



	/// <summary>
	/// Check if the Web matrix Client is installed
	/// </summary>
	/// <returns>0 - Not installed or too old, 1 - Older version, 2 - Recent version</returns>
	public short GetThirdVersionTier()
	{
		try
		{
			string productVersion;
			using (RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(@"WebMatrix.WebsiteManager.1"))
			{
				if (regKey == null)
					return 0;

				productVersion = (string)regKey.GetValue("");

				if (productVersion != null)
				{
					string[] productVersionSplit = productVersion.Split(new char[] { '.' });
					int major;
					// Uses the same third-part parsing and 8/14 bounds as GetFirstVersionTier.
					if (int.TryParse(productVersionSplit[2], out major))
					{
						if (major < 8)
							return 0;
						else if (major < 14)
							return 1;
						else
							return 2;
					}
					else
						return 0;
				}
				else
					return 0;

			}
		} // try
		catch 
		{
			return 0;
		}
	}


	/// <summary>
	/// Check if the WebMatrix.WebsiteManager.0 is installed
	/// </summary>
	/// <returns>0 - Not installed or too old, 1 - Older version, 2 - Recent version</returns>
	public short GetFourthVersionTier()
	{
		try
		{
			string productVersion;
			using (RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(@"WebMatrix.WebsiteManager.0"))
			{
				if (regKey == null)
					return 0;

				productVersion = (string)regKey.GetValue("");

				if (productVersion != null)
				{
					string[] productVersionSplit = productVersion.Split(new char[] { '.' });
					int major;
					if (int.TryParse(productVersionSplit[2], out major))
					{
						// The upper bound here is 11, not 14, so 11 to 13 already counts as tier
						// 2.
						if (major < 8)
							return 0;
						else if (major < 11)
							return 1;
						else
							return 2;
					}
					else
						return 0;
				}
				else
					return 0;

			}
		} // try
		catch 
		{
			return 0;
		} 
	}

	/// <summary>
	/// Return true if any of the checked components is installed.
	/// </summary>
	/// <returns>false - Not installed, true - Installed</returns>
	public bool HasInstalledComponents()
	{
		try
		{
			bool vsuInstalled = false;
			bool atleMlInstalled = false;
			bool ndpSetupInstalled = false;
			bool x86Installed = false;
			bool x64Installed = false;
			bool coreInstalled = false;

            // Missing keys return null rather than throwing, so each probe is only a null test.
            // The subkeys it opens are not disposed.
            string netFrameworkRegKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
			using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(netFrameworkRegKey))
			{
				if (regKey == null)
					return false;

				// Subkeys are looked up only under an existing parent. Names are resolved relative
				// to the v4\Full key.
				if (regKey.OpenSubKey(@"Servicing") != null)
				{
					if (regKey.OpenSubKey(@"Servicing\Visual_Studio_Low_Impact_Update") != null)
					{
						vsuInstalled = true;
					}
					if (regKey.OpenSubKey(@"Servicing\ATLeast_MediumImpact_Update") != null)
					{
						atleMlInstalled = true;
					}
					if (regKey.OpenSubKey(@"Servicing\NDP_Setup") != null)
					{
						ndpSetupInstalled = true;
					}
				}
				if (regKey.OpenSubKey(@"Setup") != null)
				{
					if (regKey.OpenSubKey(@"Setup\Microsoft .NET Framework 4.5(x86 and x64) ENU-x86-x64 DVD CD (Core)") != null)
					{
						x86Installed = true;
					}
					if (regKey.OpenSubKey(@"Setup\Microsoft .NET Framework 4.5(x86 and x64) ENU-x86-x64 DVD CD (Core)") != null)
					{
						x64Installed = true;
					}
					if (regKey.OpenSubKey(@"Setup\Core") != null)
					{
						coreInstalled = true;
					}
				}
				// Returns true if any single subkey exists; none of them is required on its own.
				return vsuInstalled || atleMlInstalled || ndpSetupInstalled || x86Installed || x64Installed || coreInstalled;
			}

		} // try
		catch
		{
			return false;
		}

	}

    /// <summary>
    /// Check if the Visual Studio SDK registry key is present
    /// </summary>
    /// <returns>false - Not present, true - Present</returns>
    public bool IsKeyPresent()
    {
        try
        {
            // Only the key's existence is tested; its values are never read.
            using (RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(@"VSSDK110Instance.asm\shell\Open\command"))
            {
                if (regKey == null)
                    return false;

                return true;
            }
        } // try
        catch
        {
            return false;
        }
    }
} // end SystemChecker
