/*
 * Wraps Unity PlayerPrefs with typed getters and setters, optional logging and a shared "N/A"
 * marker for missing values, and uses them to cache user and node data as JSON for offline
 * loading. Nodes and the user entity are stored under their own id as key. The user's files and
 * workspace ids are stored under the user id plus "_data". Readers treat the "N/A" result as
 * nothing stored.
 */
using Newtonsoft.Json;
using RestIntegration;
using System.Collections.Generic;
using UnityEngine;

namespace Bubbles
{
    public class Prefs
    {
        public const string CompetitionPrefKey = "NORMETO_DefaultMenuIndex";
        /// <summary>
        /// GetStringPref returns this for a missing key, so a stored value of "N/A" reads the same
        /// as no value.
        /// </summary>
        public static string Default
        {
            get { return "N/A"; }
        }

        public static void SetStringPref(string key, string value, bool log = false)
        {
            if( log )
            {
                Debug.Log("SetStringPref Key: " + key + " Value: " + value);
            }
            PlayerPrefs.SetString(key, value);
        }

        public static string GetStringPref(string key, bool log = false)
        {
            string value = PlayerPrefs.GetString(key, Default);
            if( log )
            {
                Debug.Log("GetStringPref Key: " + key + " Value: " + value);
            }
            return value;
        }

        public static void SetBoolPref(string key, bool value, bool log = false)
        {
            if (log)
            {
                Debug.LogFormat("SetBoolPref Key: {0} Value: {1}", key, value);
            }
            // Booleans are stored as strings, and bool.ToString writes "True" or "False".
            PlayerPrefs.SetString(key, value.ToString());
        }

        public static bool GetBoolPref(string key, bool log = false)
        {
            bool value = false;
            string strValue = PlayerPrefs.GetString(key, "N/A");
            // A missing key gives false. Any other stored text goes to bool.Parse, which accepts
            // "True" or "False" in any case and throws on anything else.
            if (string.Compare(strValue, Default) != 0) { value = bool.Parse(strValue); }
            if (log)
            {
                Debug.LogFormat("GetBoolPref Key: {0} Value: {1}", key, value);
            }
            return value;
        }

        public static void SetIntPref( string key, int value )
        {
            PlayerPrefs.SetInt( key, value );
        }

        public static void SetIntPref( string key, int value, bool log )
        {
            if (log)
            {
                Debug.LogFormat("SetIntPref Key: {0} Value: {1}", key, value);
            }
            PlayerPrefs.SetInt( key, value );
        }

        /// <summary>
        /// A missing key reads as 0 here but as -1 in the logging overload below.
        /// </summary>
        public static int GetIntPref( string key )
        {
            return PlayerPrefs.GetInt( key, 0 );
        }

        public static int GetIntPref(string key, bool log)
        {
            int value = PlayerPrefs.GetInt(key, -1);
            if (log)
            {
                Debug.LogFormat("GetIntPref Key: {0} Value: {1}", key, value);
            }
            return value;
        }

        public static void DeletePref( string key )
        {
            Debug.Log( "DeletePref " + key );
            PlayerPrefs.DeleteKey( key );
        }

        public static void DeleteAllPrefs()
        {
            Debug.Log("DeleteAllPrefs");
            PlayerPrefs.DeleteAll();
        }

        /// <summary>
        /// Stores only the user id and given name, under the bare user id as key, so it shares a
        /// key space with nodes stored by uuid.
        /// </summary>
        public static void SaveUserEntity()
        {
            // User Entity is stored in prefs for offline loading as custom format not UserNode Format
            UserEntityCompact compact = new UserEntityCompact();
            compact.UUId = UserData.User.id;
            compact.UserName = UserData.User.given_name;
            string userCompact = JsonConvert.SerializeObject(compact);

            SetStringPref(compact.UUId, userCompact);
        }

        public static void SaveUserData()
        {
            // User Data is stored in prefs for offline loading
            // has to be separated into 2 parts as too large json object stores
            // nodes data seperately in Nodes with UUId as Key.  
            UserDataCompact compact = new UserDataCompact();
            compact.Files = UserData.Files;
            compact.WorkspaceUuIds = UserData.WorkspaceUuIds;

            string userData = JsonConvert.SerializeObject(compact);
            // The "_data" suffix keeps this entry separate from the user entity, which uses the
            // bare id.
            SetStringPref(UserData.User.id + "_data", userData);
        }

        public static void ReadUserEntity(string uuId)
        {
        }

        /// <summary>
        /// If no entry exists, UserData.Files and UserData.WorkspaceUuIds are left unchanged.
        /// </summary>
        public static void ReadUserData(string uuId)
        {
            string user = GetStringPref(uuId + "_data");
            if (user != Default)
            {
                UserDataCompact data = JsonConvert.DeserializeObject<UserDataCompact>(user);
                UserData.Files = data.Files;
                UserData.WorkspaceUuIds = data.WorkspaceUuIds;
            }
        }

        /// <summary>
        /// Looks the node up in UserData by type and uuid, then stores its JSON under that uuid.
        /// </summary>
        public static void SaveNode(NodeType type, string uuid)
        {
            NodeModel node = UserData.GetNode(type, uuid);
            string jsonObject = JsonConvert.SerializeObject(node);
            SetStringPref(uuid, jsonObject);
        }

        public static void SaveNode(NodeModel node) //For Project, Sketch Ids, etc
        {
            string jsonObject = JsonConvert.SerializeObject(node);
            SetStringPref(node.UuId, jsonObject);
        }

        /// <summary>
        /// Returns null when nothing is stored under the uuid.
        /// </summary>
        public static NodeModel LoadNode(string uuid)
        {
            string node = GetStringPref(uuid);
            if (node != Default)
            {
                return JsonConvert.DeserializeObject<NodeModel>(node);
            }
            return null;
        }

        /// <summary>
        /// Goes through DeletePref, so every deletion is logged.
        /// </summary>
        public static void DeleteNode(string uuid)
        {
            DeletePref(uuid);
        }

        class UserDataCompact
        {
            public Dictionary<string, FileModel> Files { get; set; }
            public List<string> WorkspaceUuIds { get; set; }
        }

        class UserEntityCompact
        {
            public string UId { get; set; }
            public string UUId { get; set; }
            public string UserName { get; set; }
        }
    }

}
