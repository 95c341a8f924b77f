using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

internal sealed partial class RegistrySettings
{

	/// <summary>
	/// Path under HKEY_CURRENT_USER that every read and write of a setting goes to; SetValue
	/// creates it when absent.
	/// </summary>
	public string SubKeyPath;
	public int ProfileIndex;

	/// <summary>
	/// Indexed by the SettingKey value cast to int, so the order here must match the order of the
	/// enum members.
	/// </summary>
	public static string[] ValueNames = new string[] { StringTable.Get(-1526462672), StringTable.Get(-1526462699), StringTable.Get(-1526462718), StringTable.Get(-1526462484), StringTable.Get(-1526462496), StringTable.Get(-1526462508), StringTable.Get(-1526462528), StringTable.Get(-1526462552), StringTable.Get(-1526462572), StringTable.Get(-1526462592), StringTable.Get(-1526462867), StringTable.Get(-1526462890), StringTable.Get(-1526462916), StringTable.Get(-1526462930), StringTable.Get(-1526462946), StringTable.Get(-1526462970), StringTable.Get(-1526462734), StringTable.Get(-1526462754), StringTable.Get(-1526462780), StringTable.Get(-1526462802), StringTable.Get(-1526462828), StringTable.Get(-1526462841), StringTable.Get(-1526463114), StringTable.Get(-1526463131), StringTable.Get(-1526463147), StringTable.Get(-1526463167), StringTable.Get(-1526463182), StringTable.Get(-1526463208), StringTable.Get(-1526463232), StringTable.Get(-1526463004), StringTable.Get(-1526463030), StringTable.Get(-1526463051), StringTable.Get(-1526463077), StringTable.Get(-1526463368), StringTable.Get(-1526463399) };

	// Метод возвращает объект реестра для записи/чтения данных
	private RegistryKey GetRootKey()
	{
		return Registry.CurrentUser;
	}
	// Метод проверяет существование ключа в реестре, возвращает
	// true, если ключ есть, false, если ключа нет
	public bool SubKeyExists( string keyPath )
	{
		RegistryKey root = this.GetRootKey();
		// A null result means the key is missing or cannot be opened; either way it is reported as
		// absent.
		using( RegistryKey subKey = root.OpenSubKey( keyPath ) )
		{
			return subKey != null;
		}
	}

	// Метод удаляет подключ и все его значения, возвращает true
	public bool DeleteSubKey( string keyPath )
	{
		RegistryKey root = this.GetRootKey();
		// Throws if the key does not exist, so the method never returns false.
		root.DeleteSubKeyTree( keyPath );
		root = null;
		return true;
	}

	// Метод записывает в реестр значение для параметра
	public void SetValue( RegistrySettings.SettingKey key, string value )
	{
		string valueName = RegistrySettings.ValueNames[ (int)key ];
		RegistryKey root = this.GetRootKey();
		// Opened writable because SetValue on a key opened read-only throws.
		RegistryKey subKey = root.OpenSubKey( this.SubKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree );
		if( subKey == null )
		{
			subKey = root.CreateSubKey( this.SubKeyPath );
		}
		// The profile name is stored once per profile, under the same name GetValue reads.
		if( key == RegistrySettings.SettingKey.ProfileName )
		{
			valueName += this.ProfileIndex;
		}
		subKey.SetValue( valueName, value );
		subKey.Close();
		root = null;
		subKey = null;
	}

	// Метод возвращает значение параметра из реестра.
	// Если ничего не найдено, то возвращает пустую строку
	public string GetValue( RegistrySettings.SettingKey key )
	{
		RegistryKey root = this.GetRootKey();
		RegistryKey subKey = root.OpenSubKey( this.SubKeyPath );
		string result = string.Empty;
		if( subKey != null )
		{
			string valueName = RegistrySettings.ValueNames[ (int)key ];
			if( key == RegistrySettings.SettingKey.ProfileName )
			{
				// The profile name is stored once per profile, e.g. index 2 reads the name with
				// "2" appended.
				valueName += this.ProfileIndex;
			}
			if( subKey.GetValue( valueName ) != null )
			{
				result = Convert.ToString( subKey.GetValue( valueName ) );
			}
			subKey.Close();
		}
		root = null;
		subKey = null;
		// An empty stored value and a missing value both count as empty here, so Port and Timeout
		// get the default either way.
		if( result == string.Empty )
		{
			if( key == RegistrySettings.SettingKey.Port || key == RegistrySettings.SettingKey.Timeout )
			{
				result = StringTable.Get(-1526456478);
			}
		}
		return result;
	}
}
