/*
 * At startup, renames a desktop right-click menu entry to match the user's locale and then
 * reapplies saved display color settings through a native library, with an INI file as the store
 * between runs. Main first sets the MUIVerb value under the desktop background shell key from an
 * XML language table found beside the StartUri app setting, falling back to a fixed label when no
 * locale matches. It then opens the native color object, records the device ID and panel vendor
 * code in the INI file, and passes the stored enhance, temperature and blue values to the library.
 * Last, it installs an ICC profile chosen by vendor and enhance mode. Read and Write wrap the
 * kernel32 profile-string calls and do nothing when the INI file is absent.
 */
using System;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using System.Configuration;
using System.Runtime.InteropServices;
using System.IO;


namespace MonitorManageStart
{
    class Program
    {
        /// <summary>
        /// Kernel32 INI helpers, used in this class only through Read and Write below.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern long GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// Cdecl entry points of the native color library; SetColorDll places every other call from
        /// it between EnterColorObject and ExitColorObject.
        /// </summary>
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void EnterColorObject();
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ExitColorObject();
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 GetDeviceID();
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetSharping(int iSharpness);
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetColor_Adjust(UInt32 uColorTemp, UInt32 uColorBlue);
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetColor_Enhance(bool bEnhance);
        [DllImport("SetColorDll.dll", EntryPoint = "GetPanelVendor", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetPanelVendorProc();
        /// <summary>
        /// Takes a pointer to a null-terminated UTF-16 path, which is why the caller marshals the
        /// string with StringToHGlobalUni.
        /// </summary>
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int InstallProfile(char *cIcmFilePath);
        
        static void Main(string[] args)
        {
            // Menu renaming runs before the color work and does not depend on it; both use the
            // StartUri app setting as their base folder.
            SetMouseRightMenuName setMouseRightMenuName = new SetMouseRightMenuName();
            setMouseRightMenuName.ModifyMouseRightMenuName();  // 修改鼠标右键菜单项名称
            SetColorDll();
        }

        /**
         * setColorDll.dll 调整屏幕
         * */
        private static unsafe void SetColorDll()
        {
            // The color object is entered before the INI check, so the early return must call
            // ExitColorObject to keep the pair balanced.
            EnterColorObject();
            string iniFile = @"C:\Program Files\HwLcdEnhancement\SetColor.ini";
            if (!File.Exists(iniFile))
            {
                ExitColorObject();
                return;
            }
            
            // The device ID is written back on every run that finds the INI file.
            UInt32 currentID = GetDeviceID();
            Write("DEVICEINFO", "DeviceID", currentID.ToString(), iniFile);

            // Missing keys default to "0", which parses to 0 and means enhance off with zero
            // temperature and blue values; a stored negative such as -1 is cast unchecked to
            // 4294967295.
            int IsColorEnhance = int.Parse(Read("COLORENHANCE", "IsColorEnhance", "0", iniFile));
            UInt32 CurrentTemperature = (UInt32)int.Parse(Read("TEMPERATURE", "CurrentTemperature", "0", iniFile));
            UInt32 CurrentBlueProtect = (UInt32)int.Parse(Read("BLUEPROTECT", "CurrentBlueProtect", "0", iniFile));

            bool bEnhance = false;
            // Only the exact value 1 turns enhancement on; 2 or any other number counts as off,
            // which also selects the _sRGB profile below.
            if (IsColorEnhance == 1)
                bEnhance = true;
            SetColor_Enhance(bEnhance);
            SetColor_Adjust(CurrentTemperature, CurrentBlueProtect);

            int iPanelVendorProc = GetPanelVendorProc();
            // The vendor code is stored for reference and is not read back in this class.
            Write("COLORENHANCE", "PanelVendorProc ", iPanelVendorProc.ToString(), iniFile);//记录vendor供应商

            string sKeyName = "";
            string cPath = "";

            // Vendor codes 1 to 3 each choose their own INI key naming the ICC base file; any
            // other code, such as 0 or 4, falls back to the first key.
            switch (iPanelVendorProc)
            {
                case 1:
                    sKeyName = "DefaultICCFileName1";
                    break;
                case 2:
                    sKeyName = "DefaultICCFileName2";
                    break;
                case 3:
                    sKeyName = "DefaultICCFileName3";
                    break;
                default:
                    sKeyName = "DefaultICCFileName1";
                    break;
            }

            // sKeyName now holds the base file name from the INI, or empty if the key is absent,
            // in which case no profile is installed.
            sKeyName = Read("COLORENHANCE", sKeyName, "", iniFile);
            if (!string.IsNullOrEmpty(sKeyName))
            {
                // For example, a base name panelA with enhance on gives
                // StartUri\icc\panelA_EN.icm, and with enhance off StartUri\icc\panelA_sRGB.icm.
                if (bEnhance)
                    cPath = ConfigurationManager.AppSettings["StartUri"] + @"\icc\" + sKeyName + @"_EN.icm";
                else
                    cPath = ConfigurationManager.AppSettings["StartUri"] + @"\icc\" + sKeyName + @"_sRGB.icm";

                //16 bits;
                char* cIcmFilePath = (char*)Marshal.StringToHGlobalUni(cPath).ToPointer();
                // The path is marshaled either way, but InstallProfile is called only when that
                // file exists on disk.
                if (File.Exists(cPath))
                    InstallProfile(cIcmFilePath);
            }

            ExitColorObject();
        }

        /// <summary>
        /// Nested helper that sets the localized label of the desktop right-click menu entry from
        /// Language.xml.
        /// </summary>
        public class SetMouseRightMenuName
        {
            /// <summary>
            /// Each child of root is read as a locale name in its first child and a menu label in
            /// its last; the first child whose locale equals the user's LocaleName wins.
            /// </summary>
            public void ModifyMouseRightMenuName()  
            {
                string configPath = ConfigurationManager.AppSettings["StartUri"] + @"\Language.xml";
                // Without the language file nothing is changed, not even the default label.
                if (!File.Exists(configPath))
                    return;
                string currentLanguage = GetCurrentLanguage();
                XmlDocument myXml = new XmlDocument();
                myXml.Load(configPath);
                bool hasCurrentLanguage = false;
                XmlNode node = myXml.SelectSingleNode("root");
                XmlNodeList list = node.ChildNodes;//得到所有节点；

                foreach (XmlNode xn in list)
                {
                    if (currentLanguage.Equals(xn.FirstChild.InnerText))
                    {
                        // If a locale matched but the shell entry is absent, the method returns
                        // without writing the fallback label either.
                        if (!IsRegeditItemExist())
                            return;
                        RegistryKey Hkcr = Registry.ClassesRoot;
                        RegistryKey regKey = Hkcr.OpenSubKey("DesktopBackground\\Shell\\HwLcdEnhancement", true);
                        regKey.SetValue("MUIVerb", xn.LastChild.InnerText);    // 与display属性对应桌面属性
                        Hkcr.Close();
                        regKey.Close();
                        hasCurrentLanguage = true;
                        break;
                    }
                }

                // Reached when no locale matched; the fixed label MonitorManage is written only if
                // the menu key can be opened.
                if (!hasCurrentLanguage)   // 设置默认值
                {
                    RegistryKey Hkcr = Registry.ClassesRoot;
                    RegistryKey regKey = Hkcr.OpenSubKey("DesktopBackground\\Shell\\HwLcdEnhancement", true);
                    if (regKey != null)
                        regKey.SetValue("MUIVerb", "MonitorManage");    // 与display属性对应桌面属性
                    Hkcr.Close();
                    if (regKey != null)
                        regKey.Close();
                }
            }

            /// <summary>
            /// Returns the LocaleName value under the current user's international settings, in a
            /// form such as en-US, or an empty string if that key cannot be opened.
            /// </summary>
            private string GetCurrentLanguage()
            {
                string currentLanguage = "";
                RegistryKey Hkcu = Registry.CurrentUser;
                RegistryKey regKey = Hkcu.OpenSubKey("Control Panel\\International", true);
                if (regKey != null)
                {
                    currentLanguage = regKey.GetValue("LocaleName").ToString();
                    regKey.Close();
                }
                Hkcu.Close();
                return currentLanguage;
            }

            /// <summary>
            /// Compares subkey names of the desktop background shell key without regard to letter
            /// case; returns false when the shell key itself is missing.
            /// </summary>
            private bool IsRegeditItemExist()
            {
                bool hasItem = false;
                RegistryKey Hkcr = Registry.ClassesRoot;
                RegistryKey regKey = Hkcr.OpenSubKey("DesktopBackground\\Shell");
                if (regKey != null)
                {
                    string[] subKeys = regKey.GetSubKeyNames();      //取得该项下所有子项的名称的序列，并传递给预定的数组  
                    foreach (string keyName in subKeys)
                    {
                        if (string.Equals(keyName, "HwLcdEnhancement", StringComparison.OrdinalIgnoreCase))
                        {
                            hasItem = true;
                        }
                    }
                    regKey.Close();
                }
                Hkcr.Close();
                return hasItem;
            }

        }

       

        #region - Ini操作方法 -

        /// <summary>
        /// 读取Ini文件允许的最大字数...以下是*.ini文件的结构示例:
        /// [DefaultValue]                //Section 区段名（可用于区分不同的数据组）
        /// ScreenX=1024                  //Kye 键名=值   （ScreenY,X即为Kye          1024即为值）
        /// ScreenY=768
        /// </summary>
        /// <param name="Section">写入Ini文件的Section区段名参数 可根据不同的数据分类(如果文件不存在,将自动新建文件,并新建[Section]</param>
        /// <param name="Key"> 写入Ini文件的Key键名参数</param>
        /// <param name="NoText">当对应的参数为空或者没有发现有效的值时,将返回NoText这个参数对应的值</param>
        /// <param name="iniFilePath">将要读取的Ini文件的物理路径</param>
        /// <returns>返回读取的字符串</returns>
        public static string Read(string Section, string Key, string NoText, string iniFilePath)
        {
            // When the file is missing, an empty string is returned rather than NoText; the
            // 1024-character buffer cuts longer values to fit.
            if (File.Exists(iniFilePath))
            {
                StringBuilder temp = new StringBuilder(1024);
                GetPrivateProfileString(Section, Key, NoText, temp, 1024, iniFilePath);
                return temp.ToString();
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// 写入Ini文件
        /// </summary>
        /// <param name="Section">写入Ini文件的Section区段名参数 可根据不同的数据分类(如果文件不存在,将自动新建文件,并新建[Section]</param>
        /// <param name="Key">写入Ini文件的Key键名参数 可根据不同的数据分类(如果文件不存在,将自动新建文件,并新建[Section]</param>
        /// <param name="Value">写入Ini文件的Value键值参数 可根据不同的数据分类(如果文件不存在,将自动新建文件,并新建[Section]</param>
        /// <param name="iniFilePath">将要写入的Ini文件的物理路径,如果不存在 将自动新建文件</param>
        /// <returns>返回是否写入成功</returns>
        public static bool Write(string Section, string Key, string Value, string iniFilePath)
        {
            if (File.Exists(iniFilePath))
            {
                // WritePrivateProfileString returns zero on failure, mapped here to false; Write
                // never creates the file, since it returns false when the file is absent.
                long OpStatus = WritePrivateProfileString(Section, Key, Value, iniFilePath);
                if (OpStatus == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
