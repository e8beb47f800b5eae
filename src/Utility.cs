using System;
using System.Text;
using System.IO;
using UnityEngine;
using Cross;
using Android = Cross.Android;

/// <summary>
/// Utility.
/// </summary>
public class Utility : Singleton <Utility>
{
    /// <summary>
    /// Gets a value indicating whether this <see cref="Utility"/> is Japanese.
    /// </summary>
    /// <value><c>true</c> if Japanese; otherwise, <c>false</c>.</value>
	public static bool Japanese
	{
		get
		{
			// CountryCode is empty when unavailable, so the result is false in that case.
			return CountryCode.ToLower() == "jp";
		}
	}
    /// <summary>
    /// Gets 広告Id
    /// </summary>
    /// <value>広告Id</value>
    public static string AdvertisingId
    {
        get
        {
            return Android.UserData.AdvertisingId;
        }
    }
    /// <summary>
    /// GenerateId.txtに保存するId
    /// </summary>
    private static string generateId = string.Empty;
	/// <summary>
	/// GenerateIdの保存先ファイル
	/// </summary>
	private const string GenerateIdFile = "GenerateId.txt";
	/// <summary>
	/// Generateid用の保存ファイルを設定、取得
	/// </summary>
	/// <value>Generateid.</value>
	public static string GenerateId
	{
		get
		{
			// No separator is inserted, so SaveStorageDirectory must end with one for the file to
			// land inside it.
			var path = SaveStorageDirectory + GenerateIdFile;
			Debug.Log ("GenerateId Read : " + path);
			if (File.Exists (path)) 
			{
				using (var sr = new StreamReader (path)) 
				{
					// The whole file content is returned as is and also kept in the static field.
					generateId = sr.ReadToEnd ();
					sr.Close ();
				}
			}
			else
			{
				// Null means the file does not exist. An existing empty file returns an empty
				// string instead.
				return null;
			}
			return generateId;
		}
		set
		{
			// Null is saved as an empty file, which reads back as an empty string, not null.
			if (value == null) value = string.Empty;
			
			var path = SaveStorageDirectory + GenerateIdFile;
			Debug.Log ("GenerateId Write : " + path);
			// The file is created or truncated first. The writer below then overwrites it from the
			// start.
			using (var fs = File.Create (path)) 
			{
				fs.Close ();
			}
			using (var sw = new StreamWriter (path, false)) 
			{
				// No newline is added, so reading the file back gives exactly the stored
				// characters.
				for (int i = 0; i < value.Length; i++) 
				{
					sw.Write (value [i]);
				}
				sw.Close ();
			}
		}
	}

    /// <summary>
    /// The device id key. PlayerPrefsに保存するDeviceIdのキー
    /// </summary>
    private const string DeviceIdKey = "Utility.DeviceIdKey";

    /// <summary>
    /// Gets or sets the device id.
    /// </summary>
    /// <value>The device id.</value>
    public static string DeviceId
    {
        get
        {
            var result = string.Empty;
            
            // 端末Idでみる
            result = Android.UserData.DeviceId;
			// The order is platform device id first, then MAC address, then the value stored in
			// preferences.
			if ( ! string.IsNullOrEmpty (result)) return result;
            
            // MACアドレス
            result = Android.UserData.MacAddress;
            if (!string.IsNullOrEmpty (result)) return result;
                        
            // A value saved through the setter is returned only when both platform ids come back
            // empty.
            result = PlayerPrefs.GetString(DeviceIdKey, string.Empty);
            return result;
        }
        set
        {
            PlayerPrefs.SetString(DeviceIdKey, value);
            // Saving right away writes the value to disk instead of waiting for the application to
            // quit.
            PlayerPrefs.Save();
        }
    }
    /// <summary>
    /// Gets 端末名
    /// </summary>
    /// <value>端末名</value>
    public static string DeviceModel
    {
        get
        {
            return Android.UserData.DeviceModel;
        }
    }
    /// <summary>
    /// Gets 国選択
    /// </summary>
    /// <value>国選択</value>
    public static string CountryCode
    {
        get
        {
            return Android.UserData.CountryCode;
        }
    }
    /// <summary>
    /// シムの国情報
    /// </summary>
    public static string CountryCodeSim
    {
        get
        {
            return Android.UserData.CountryCodeSim;
        }
    }
    /// <summary>
    /// 国情報をシムから取得し、取得できなかったら言語から
    /// </summary>
    /// <value>国情報をシムから取得し、取得できなかったら言語から</value>
    public static string CountryCodeSimOrLanguage
    {
        get
        {
            return Android.UserData.CountryCodeSimOrLanguage;
        }
    }
    /// <summary>
    /// Gets バージョンコード
    /// </summary>
    /// <value>バージョンコード</value>
    public static int VersionCode
    {
        get
        {
            // Passes through -1 when the version cannot be read.
            return Android.UserData.VersionCode;
        }
    }
    /// <summary>
    /// Gets バージョンネーム
    /// </summary>
    /// <value>バージョンネーム</value>
    public static string VersionName
    {
        get
        {
            return Android.UserData.VersionName;
        }
    }
    /// <summary>
    /// The save storage directory.
    /// </summary>
    /// <value>The save storage directory.</value>
    public static string SaveStorageDirectory
    {
        get
        {
            return Android.UserData.SaveStorageDirectory;
        }
    }
}
