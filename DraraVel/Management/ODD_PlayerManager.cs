/*
 * Supplies player-start options and creates the local player. Most values come from the settings
 * manager. The character override, language and player name can instead come from command-line
 * arguments of the form -avatar=, -lang= and -playername=. On InitComplete it creates the local
 * network player and listens for "UserInitialized". When that message arrives it parses the
 * network ID, builds a PlayerInfo linking the network player, the created player object and its
 * network broker, and publishes it as the local player on BaseServerAbstractionLayer.
 */
using System;
using UnityEngine;
using DraraVel.Context;
using DraraVel.Eventing;
using DraraVel.Network;

namespace DraraVel.Management
{
    [AddComponentMenu("ODD/Managers/Player Mode Manager")]
    public class ODD_PlayerManager : ODD_ManagerBase<I_ODD_PlayerManager>, I_ODD_PlayerManager
    {
        protected ODD_Messenger Messenger = new ODD_Messenger();

        private I_ODD_SettingsManager m_SettingsManager = null;
        /// <summary>
        /// Fetched from the manager registry on first use and then kept, so the settings manager
        /// must already be registered when a setting-backed property is first read.
        /// </summary>
        private I_ODD_SettingsManager SettingsManager
        {
            get
            {
                if ( m_SettingsManager == null )
                {
                    m_SettingsManager = ODD_Manager.getManager<I_ODD_SettingsManager>();
                }

                return m_SettingsManager;
            }
        }

        private int m_StartingCharacter = 0;

        /// <summary>
        /// Distinguishes a stored index of 0 from no value stored. Without it the getter could not
        /// tell when to fall back to the settings file.
        /// </summary>
        private bool m_StartingCharacterSet = false;

        private string m_OverrideCharacter = null;

        private string m_Language = null;

        private string m_PlayerName = null;

        public PlayerMode Mode
        {
            get
            {
                // In the editor the mode always comes from BasicContext and the settings file is
                // ignored.
                if (Application.platform == RuntimePlatform.OSXEditor|| Application.platform == RuntimePlatform.WindowsEditor)
                {
                    return BasicContext.EditorPlayerMode;
                }

                else
                {
                    // Reads through the settings interface's static Manager, not through the
                    // cached SettingsManager property above.
                    string value =  ODD_ManagerBase<I_ODD_SettingsManager>.Manager.GetSetting<string>("Mode");

                    //if server calls all back empty, then no player mode is assumed
                    if (string.IsNullOrEmpty (value))
                    {
                        return BasicContext.EditorPlayerMode;
                    }else
                    {
                        // Parsing ignores case, so "Peer" and "peer" give the same value. A name
                        // that is not a PlayerMode member makes Enum.Parse throw.
                        return (PlayerMode) Enum.Parse(typeof(PlayerMode), value, true);    
                    }
                }
            }
        }

        public string PlayerPrefab
        {
            get { return BasicContext.EditorPlayerPrefab; }
        }

        public Vector3 Position
        {
            get
            {
                float posx = (float)SettingsManager.GetSetting<double>("PositionX");
                // The 0.2 lift is added on top of the configured height, e.g. PositionY 1.5 gives
                // 1.7. X and Z are used as read.
                float posy = (float)SettingsManager.GetSetting<double>("PositionY") + .2f;
                float posz = (float)SettingsManager.GetSetting<double>("PositionZ");
                
                return new Vector3(posx, posy, posz);
            }
        }

        public string Characters
        {
            get {
                // A comma-separated list of character names that StartingCharacter's setter
                // searches. When the setting is empty, the editor prefab name stands in as a
                // one-entry list.
                string chars = SettingsManager.GetSetting<string>("Characters");

                if (string.IsNullOrEmpty (chars)) {
                    chars = PlayerPrefab;
                }

                return chars;

            }
        }

        public string Items
        {
            get { return SettingsManager.GetSetting<string>("Items"); }
        }

        public int StartingCharacter
        {
            get 
            {
                // The value worked out by the setter is returned once one has been stored;
                // until then the settings file value is used.
                if (m_StartingCharacterSet)
                {
                    return m_StartingCharacter;
                }
                return SettingsManager.GetSetting<int>("StartingCharacter"); 
            }
            set 
            {
                // When an -avatar argument exists, the assigned value is ignored and the index of
                // the matching name is stored instead. For example, Characters "a,b,c" with
                // -avatar=b stores 1. If no name matches, nothing is stored and the getter keeps
                // returning the settings value.
                if (OverrideCharacter != "")
                {


                    //This is to flip character prefab index to character so that each character can launch with a launch argument
                    string[] characters = Characters.Split(',');

                    if (characters.Length > 0)
                    {
                        int i = 0;
                        foreach (string character in characters)
                        {
                            // The comparison is exact and case-sensitive with no trimming, so the
                            // entry " b" in "a, b" does not match -avatar=b.
                            if (character == m_OverrideCharacter)
                            {
                                m_StartingCharacter = i;
                                m_StartingCharacterSet = true;
                                break;
                            }

                            i++;
                        }
                    }
                }
                else
                {
                    m_StartingCharacter = value;
                    m_StartingCharacterSet = true;
                }
            }
        }

        public string OverrideCharacter
        {
            get
            {
                // An empty result is stored as "", which still counts as empty here, so the
                // arguments are scanned again on every read until an override is found.
                if (string.IsNullOrEmpty(m_OverrideCharacter))
                {
                    //Extract launch arguments from command line
                    string[] args = Environment.GetCommandLineArgs();

                    if (args.Length > 1)
                    {
                        for (int i = 0; i < args.Length; i++)
                        {
                            // Contains matches the flag anywhere in the argument. Only the text
                            // between the first and second '=' is taken, and a later matching
                            // argument replaces an earlier one.
                            if (args[i].Contains("-avatar"))
                            {
                                string[] data = args[i].Split(new char[] { '=' });
                                if (data.Length > 1)
                                {
                                    m_OverrideCharacter = data[1];
                                }
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(m_OverrideCharacter))
                    {
                        m_OverrideCharacter = "";
                    }
                }

                return m_OverrideCharacter;
            }
        }
        public int StartingItem
        {
            get; set;
           
        }

        public string Language
        {
            get 
            {
                // Only the setter consults the -lang argument; the getter returns m_Language once
                // it holds a value, otherwise the settings file value.
                if (!string.IsNullOrEmpty(m_Language))
                {
                    return m_Language;
                }
                return SettingsManager.GetSetting<string>("Language");
            }
            set
            {
				//Extract launch arguments from command line
				string[] args = Environment.GetCommandLineArgs();
				if (args.Length > 1)
				{
					for (int i = 0; i < args.Length; i++)
					{
						// Same parsing as -avatar: the text after the first '=' up to the next
						// '=', and the last match wins.
						if (args[i].Contains("-lang"))
						{
							string[] data = args[i].Split(new char[] { '=' });
							if (data.Length > 1)
							{
								m_Language = data[1];
							}
						}
					}
				}

				// The assigned value is used only when no -lang argument was found and no language
				// was stored before. Once m_Language holds a value, later assignments without a
				// -lang argument leave it unchanged.
				if (string.IsNullOrEmpty(m_Language))
				{
					m_Language = value;
                }
            }
        }

        public string PlayerName
        {
            get
            {
                // Unlike the other argument-backed properties there is no settings fallback.
                // Without a -playername argument this returns null and scans the arguments again
                // on every read.
                if (string.IsNullOrEmpty(m_PlayerName))
                {
                    //Extract launch arguments from command line
                    string[] args = Environment.GetCommandLineArgs();
                    if (args.Length > 1)
                    {
                        for (int i = 0; i < args.Length; i++)
                        {
                            if (args[i].Contains("-playername"))
                            {
                                string[] data = args[i].Split(new char[] { '=' });
                                if (data.Length > 1)
                                {
                                    m_PlayerName = data[1];
                                }
                            }
                        }
                    }
                }

                return m_PlayerName;                        
            }
            
        }        



        public BaseODDPlayer LocalPlayerBasePlayer { get; set; }

        public GameObject HmdPlayer { get; set; }

        public GameObject FpsPlayer { get; set; }

        public GameObject SpectatorPlayer { get; set; }

        public GameObject UniversalPlayerObject{ get; set;}

        public override void Initialize()
        {
            Manager = this;
        }

        /// <summary>
        /// Runs after all managers are initialized. It creates the local player with the configured
        /// mode and position, identity rotation, and the character list.
        /// </summary>
        public override void InitComplete()
        {
            //Network version
            CreateNetworkPlayer(true, Mode, Position, Quaternion.identity, Characters, 0);
        }

        public override void Teardown()
        {
            base.Teardown();
        }


        /// <summary>
        /// Creates the network player.
        /// </summary>
        /// <returns>The network player.</returns>
        public BaseODDPlayer CreateNetworkPlayer(bool isLocalPlayer, PlayerMode pMode, Vector3 pos, Quaternion rot, string characterList = "", int characterIndex = 0)
        {
            BaseODDPlayer playerObject = BaseODDPlayer.CreateOddPlayer(isLocalPlayer, pMode);

            if (playerObject != null)
            {
                if(isLocalPlayer)
                {
                    // The listener is added on each successful local player creation, so two such
                    // calls register it twice.
                    Messenger.AddMessageListener(OnUserInitialized, "UserInitialized");       
                    LocalPlayerBasePlayer = playerObject;
                }                
            }
            return playerObject;
        }


        /// <summary>
        /// Configure a NetworkClient object to fully describe a player object
        /// </summary>
        public PlayerInfo ConfigureBaseClientNode(bool isLocalClient, int playerMode, int teamNumber, ODD_NetworkPlayer clientNode, BaseODDPlayer netClient)
        {
            // clientNode must not be null. Its id becomes the broker's object ID and, for the
            // local client, the published local network ID.
            Guid newClientID = clientNode.id;
            PlayerInfo player = null;

            player = new PlayerInfo();
            player.ODD_player = clientNode;
            player.playerIP = clientNode.ipAddress;
            player.playerMode = playerMode;
            player.teamNumber = teamNumber;

            // Without a player object, the PlayerInfo carries only the network data, mode and
            // team; no broker is linked and nothing is activated.
            if (netClient != null)
            {
                player.playerBasePlayer = netClient;
                player.playerGameObject = netClient.gameObject;

                BaseNetworkBroker broker = netClient.NOB;
                if (broker != null)
                {
                    broker.SetObjectID(newClientID);
                    player.networkBroker = broker;
                }

                // PlayerInfo is assigned and the object activated before setPlayerConfig is
                // called, so that call runs on an active object that already has its finished
                // PlayerInfo.
                netClient.PlayerInfo = player;
                netClient.gameObject.SetActive(true);

                netClient.setPlayerConfig();
            }

            if (isLocalClient)
            {
                BaseServerAbstractionLayer.LocalPlayerNetworkID = newClientID;
                BaseServerAbstractionLayer.LocalPlayerInfo = player;               
            }

            return player;
        }

        private void OnUserInitialized(string eventFilter, params object[] p)
        {
            // The first message parameter must be a GUID string, because Guid.Parse throws on
            // anything else. The player is configured as local, on team 0, with the current Mode.
            string playerNworkID = Messenger.ParseParam<string>(p, 0);

            //create the network player
            ConfigureBaseClientNode(true, (int)Mode, 0, new ODD_NetworkPlayer(Guid.Parse(playerNworkID), "", 0), LocalPlayerBasePlayer);            
        }
    }
}
