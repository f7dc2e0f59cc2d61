/*
 * Reads application settings from ODD_Settings.json next to the data folder and serves typed
 * values by key. The constructor parses that file, or a built-in default JSON when the file is
 * absent or does not parse, and keeps only its "Settings" object. GetSetting and
 * GetSettingOrDefault convert a key's node according to the requested type. The server and team
 * properties cache what they read, and in the editor the IP and password come from BasicContext
 * instead.
 */
using System;
using System.IO;
using UnityEngine;
using DraraVel.Context;
using DraraVel.JSON;
using DraraVel.Eventing;
using DraraVel.Management;

namespace DraraVel.Management
{
    public class ODD_SettingsManager : ODD_ManagerBase<I_ODD_SettingsManager>, I_ODD_SettingsManager
    {
        private string m_ServerIpAddress = "";
        private int m_ServerPort = 0;
        private string m_ServerPassword = "";
        /// <summary>
        /// Cached like the private fields above. 0 means not read yet, so writing 0 makes the next
        /// TeamNumber read go back to the settings file.
        /// </summary>
        public int m_TeamNumber = 0;

        #region Test Settings Section

        public ODD_SettingsManager()
        {
            string path = GetDefaultSettingsFilePath();
            // If the file exists but does not parse, the default JSON below is used instead of
            // leaving the settings empty.
            if (File.Exists(path))
            {
                _settingData = ODD_JSONNode.ParseFromFile(path);
            }
            if (_settingData == null)
            {
                // TeamNumber, UseSpecial, StartingChunk and HeadsetType are not among these
                // defaults.
                _settingData = ODD_JSONNode.Parse("{\"Settings\":{\"ServerIpAddress\": \"\",\"ServerPort\": 25000,\"ServerPassword\": \"\",\"EnableGroupTriggers\": true,\"UsePlayerColors\": false,\"Mode\": \"peer\",\"PlayerPrefab\": \"\",\"PositionX\": 0,\"PositionY\": 0,\"PositionZ\": 0,\"Characters\": \"\",\"Items\": \"\",\"StartingCharacter\": 0,\"StartingItem\": 0,\"Language\": \"eng\"}}");
            }

            if (_settingData != null)
            {
                // All later reads index keys directly on this object, e.g.
                // SettingData["ServerPort"], without going through "Settings" again.
                _settingData = _settingData["Settings"];
            }               
        }

        private ODD_JSONNode SettingData
        {
            get
            {
                // Tries the file again whenever _settingData is null, so a file that becomes
                // readable later is picked up on the next read.
                if (_settingData == null)
                {
                    _settingData = ODD_JSONNode.ParseFromFile(GetDefaultSettingsFilePath());
                    if (_settingData != null)
                    {
                        _settingData = _settingData["Settings"];
                    }
                }

                return _settingData;
            }
        }

        private static string GetDefaultSettingsFilePath()
        {
            // For example, with dataPath ".../Game/Game_Data" the file is
            // ".../Game/ODD_Settings.json".
            string rootDir = Path.GetFullPath(Path.Combine(Application.dataPath, "../"));
            return Path.Combine(rootDir, "ODD_Settings.json");
        }

        public T GetSetting<T>(string settingName)
        {
            object value = null;

            try
            {
                if (SettingData != null)
                {
                    // The branch is chosen by the type code of T. Types not listed leave value
                    // null.
                    switch (Type.GetTypeCode(typeof(T)))
                    {
                        case TypeCode.Boolean:
                            // The placeholder survives if reading the node throws, because the
                            // exception is swallowed below. A failed bool read returns false, an
                            // int read -1 and a string read "".
                            value = false;
                            value = (bool)SettingData[settingName].AsBool;
                            break;
                        case TypeCode.Int32:
                        case TypeCode.Int16:
                            value = (int)-1;
                            value = (int)SettingData[settingName].AsInt;
                            break;
                        case TypeCode.Double:
                            value = (float)-1;
                            value = (double)SettingData[settingName].AsDouble;
                            break;
                        case TypeCode.String:
                            value = "";
                            value = (string)SettingData[settingName].Value;
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }

            return (T)value;
        }

        /// <summary>
        /// def is returned only when reading throws. Otherwise the converted node value is returned
        /// as is, exactly as GetSetting would.
        /// </summary>
        public T GetSettingOrDefault<T>(string settingName, T def)
        {
            object value = null;

            try
            {
                if (SettingData != null)
                {
                    switch (Type.GetTypeCode(typeof(T)))
                    {
                        case TypeCode.Boolean:
                            value = false;
                            value = (bool)SettingData[settingName].AsBool;
                            break;
                        case TypeCode.Int32:
                        case TypeCode.Int16:
                            value = (int)-1;
                            value = (int)SettingData[settingName].AsInt;
                            break;
                        case TypeCode.Double:
                            value = (float)-1;
                            value = (double)SettingData[settingName].AsDouble;
                            break;
                        case TypeCode.String:
                            value = "";
                            value = (string)SettingData[settingName].Value;
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {
                return def;
            }

            return (T)value;
        }

        public override void Initialize()
        {
            Manager = this;

        }


        #endregion

        #region Properties

        /// <summary>
        /// Holds the "Settings" object, not the whole file.
        /// </summary>
        private ODD_JSONNode _settingData = null;

        public string ServerIpAddress
        {
            get
            {
                if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
                {
                    return BasicContext.EditorServerIP;
                }

                else
                {
                    // "" means not read yet. If the file's value is also empty, the setting is
                    // read again on every access.
                    if (m_ServerIpAddress == "")
                    {
                        m_ServerIpAddress = this.GetSetting<string>("ServerIpAddress");
                    }
                    return m_ServerIpAddress;
                }
            }
            //used to override ip to support remote online scenarios
            set { m_ServerIpAddress = BasicContext.ContextInstance.serverIP = value; }
        }

        public int ServerPort
        {
            get
            {
                // Port 0 counts as unread, so a configured 0 is read again on each access. A value
                // assigned through the setter is kept until it is set back to 0.
                if (m_ServerPort == 0)
                {
                    m_ServerPort = this.GetSetting<int>("ServerPort");
                }
                return m_ServerPort;
            }
            set { m_ServerPort = value; }
        }

        public string ServerPassword
        {
            get
            {
                if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
                {
                    return BasicContext.EditorPassword;
                }

                else
                {
                    if (m_ServerPassword == "")
                    {
                        m_ServerPassword = this.GetSetting<string>("ServerPassword");
                    }
                    return m_ServerPassword;
                }
            }
            //used to override password to support remote online scenarios
            set { m_ServerPassword = BasicContext.ContextInstance.password = value; }
        }

        public int TeamNumber
        {
            get
            {
                // Same caching rule as ServerPort, with 0 as the unread marker.
                if (m_TeamNumber ==0)
                {
                    m_TeamNumber = this.GetSetting<int>("TeamNumber");
                }
                return m_TeamNumber;
            }
            set { m_TeamNumber = value; }
        }

        public int UseSpecial
        {
            // Uncached: this and the properties below read the settings object on every access.
            get { return this.GetSetting<int>("UseSpecial"); }
        }

        public int StartingChunk
        {
            get { return this.GetSetting<int>("StartingChunk"); }
        }

        public int StartingCharacter
        {
            get { return this.GetSetting<int>("StartingCharacter"); }
        }

        public int StartingItem
        {
            get { return this.GetSetting<int>("StartingItem"); }
        }

        public bool EnableGroupTriggers
        {
            get { return this.GetSetting<bool>("EnableGroupTriggers"); }
        }

        public bool UsePlayerColors
        {
            get { return this.GetSetting<bool>("UsePlayerColors"); }
        }

        public string HeadsetType
        {
            get { return this.GetSetting<string>("HeadsetType"); }
        }

        #endregion

        /// <summary>
        /// Allows each manager to perform initial start post awake and post reference retrieval
        /// </summary>
        public override void InitComplete()
        {
            base.InitComplete();
        }   
    }
}
