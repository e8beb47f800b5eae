/*
 * Android user and device queries are exposed as static members, each calling one named Java
 * method through the base class's CallStatic. Each native-backed member first checks
 * ExistAndroidJavaObject and Skip, and returns a fallback when either rules out the call. The
 * fallback is an empty string, -1 or false depending on the return type. Any exception from the
 * call is caught and turned into that same fallback, so failures never reach the caller.
 * CountryCodeSimOrLanguage and IsJapanese make no native call of their own; they combine the
 * country properties defined here.
 */
using UnityEngine;
using System;

namespace Cross
{
namespace Android
{
    /// <summary>
    /// User data.
    /// </summary>
    public class UserData : AndroidBase <UserData>
    {
        /// <summary>
        /// AndroidのJavaObjectのクラス名を返す
        /// </summary>
        protected override string ClassName
        {
            // Supplies the base class with a fixed, fully qualified Java class name for these
            // calls.
            get
            {
                return "com.obveza.utility.UserData";
            }
        }
        
        
        
        //==============================================================
        #region ■ Get系 ■
        /// <summary>
        /// Gets広告Id
        /// </summary>
        /// <value>広告Id</value>
        public static string AdvertisingId
        {
            get
            {
                // No native call is made when ExistAndroidJavaObject is false or Skip is true; the
                // same guard opens every native-backed member below, with only the fallback value
                // changing by return type.
                if ( ! ExistAndroidJavaObject || Skip) return string.Empty;
                
                // Every exception from the call is caught and not rethrown, so an empty string
                // stands for both a skipped and a failed lookup and callers cannot tell the two
                // apart.
                try
                {
                    return CallStatic<string>("getAdvertisingId");
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// Gets端末Id
        /// </summary>
        /// <value>端末Id</value>
        public static string DeviceId
        {
            get
            {
                if ( ! ExistAndroidJavaObject || Skip) return string.Empty;
                
                try
                {
                    // The Java result is passed through without a null check, so callers should
                    // test it with string.IsNullOrEmpty rather than comparing it with
                    // string.Empty.
                    return CallStatic<string>("getDeviceId");
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// Gets端末名
        /// </summary>
        /// <value>端末名</value>
        public static string DeviceModel
        {
            get
            {
                if ( ! ExistAndroidJavaObject || Skip) return string.Empty;
                
                try
                {
                    return CallStatic<string>("getDeviceModel");
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// Gets Mac address.
        /// </summary>
        /// <value>Mac address.</value>
        public static string MacAddress
        {
            get
            {
                // Follows the same guard-and-catch pattern as DeviceId, so an empty string here
                // means unavailable.
                if ( ! ExistAndroidJavaObject || Skip) return string.Empty;
                
                try
                {
                    return CallStatic<string>("getMacAddress");
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// Gets パッケージ名
        /// </summary>
        /// <value>パッケージ名</value>
        public static string PackageName
        {
            get
            {
                if ( ! ExistAndroidJavaObject || Skip) return string.Empty;
                
                try
                {
                    // Package name as reported by the Java side, or empty on a skipped or failed
                    // call.
                    return CallStatic<string>("getPackageName");
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// Country code from the Java side; IsJapanese and CountryCodeSimOrLanguage both build on
        /// it.
        /// </summary>
        public static string CountryCode
        {
            get
            {
                if ( ! ExistAndroidJavaObject || Skip) return string.Empty;
                
                try
                {
                    return CallStatic<string>("getCountryCode");
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// シムの国情報
        /// </summary>
        public static string CountryCodeSim
        {
            get
            {
                if ( ! ExistAndroidJavaObject || Skip) return string.Empty;
                
                try
                {
                    // SIM country from the Java side; it is empty when the call is skipped or
                    // throws, which makes CountryCodeSimOrLanguage use its fallback.
                    return CallStatic<string>("getCountryCodeSim");
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// シムの国情報か言語選択
        /// </summary>
        public static string CountryCodeSimOrLanguage
        {
            get
            {
                // Prefers the SIM country and falls back to CountryCode when that is null or
                // empty. For example, a SIM value of "" and a CountryCode of "us" give "us". If
                // both calls are guarded out, the result is empty.
                var result = CountryCodeSim;
                return string.IsNullOrEmpty(result) ? CountryCode : result;
            }
        }
        
        #endregion ■ ~Get系 ■
        //==============================================================
        
        //==============================================================
        #region ■ バージョン系 ■
        
        /// <summary>
        /// Gets バージョンコード
        /// </summary>
        /// <value>バージョンコード</value>
        public static int VersionCode
        {
            get
            {
                // -1 is returned for a skipped or failed call, so callers comparing version codes
                // should treat a negative value as unknown.
                if ( ! ExistAndroidJavaObject || Skip) return -1;
                
                try
                {
                    return CallStatic<int>("getVersionCode");
                }
                catch
                {
                    return -1;
                }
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
                if ( ! ExistAndroidJavaObject || Skip) return string.Empty;
                
                try
                {
                    // Version name string, or empty when the guard or the catch applies.
                    return CallStatic<string>("getVersionName");
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
        
        #endregion ■ ~バージョン系 ■
        //==============================================================
        
        
        //==============================================================
        #region ■ その他 ■
        
        /// <summary>
        /// Gets a value indicating whether this instance is japanese.
        /// </summary>
        /// <value><c>true</c> if this instance is japanese; otherwise, <c>false</c>.</value>
        public static bool IsJapanese
        {
            get
            {
                var countryCode = CountryCode;
                // A null or empty code gives false before any lowercasing. After that the
                // comparison ignores case: "JP" and "jp" both give true, and "JPN" gives false.
                if (string.IsNullOrEmpty(countryCode)) return false;
                return CountryCode.ToLower() == "jp";
            }
        }
        
        /// <summary>
        /// アプリケーションがインストールされているかアプリケーション名から
        /// </summary>
        /// <returns><c>true</c> if an application with the specified applicationName is installed; otherwise, <c>false</c>.</returns>
        /// <param name="applicationName">Application name.</param>
        public static bool IsExistApplicationFromApplicationName(string applicationName)
        {
            // False is returned both when the app is not found and when the lookup is skipped or
            // throws, so false does not prove the app is absent.
            if ( ! ExistAndroidJavaObject || Skip) return false;
            
            try
            {
                // applicationName is passed on as given, null included; nothing is checked on this
                // side.
                return CallStatic<bool>("isExistApplicationFromApplicationName", applicationName);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// アプリケーションがインストールされているかパッケージ名から
        /// </summary>
        /// <returns><c>true</c> if this instance is exist application from package name the specified packageName; otherwise, <c>false</c>.</returns>
        /// <param name="packageName">Package name.</param>
        public static bool IsExistApplicationFromPackageName(string packageName)
        {
            if ( ! ExistAndroidJavaObject || Skip) return false;
            
            try
            {
                // Same rules as the application-name lookup, but keyed by package name.
                return CallStatic<bool>("isExistApplicationFromPackageName", packageName);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 保存用ストレージのディレクトリ。Environment.Directory.SDCard + PackageName
        /// </summary>
        /// <value>保存用ストレージのディレクトリ</value>
        public static string SaveStorageDirectory
        {
            get
            {
                if ( ! ExistAndroidJavaObject || Skip) return string.Empty;
                
                try
                {
                    // An empty result from a skipped or failed call reaches callers unchanged.
                    return CallStatic<string>("getSaveStorageDirectory");
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
        
        #endregion ■ ~その他 ■
        //==============================================================
    }
}
}
