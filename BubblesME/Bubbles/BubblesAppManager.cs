using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using Bubbles_ME;
using Bubbles_ME_Data;
using Bubbles.Helpers;
using FendaTo.Framework;
using Logger;
using Newtonsoft.Json.Linq;
using DraraVel.Context;
using DraraVel.Eventing;
using RestIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Utilities;

namespace Bubbles
{
	/// <summary>
	/// Engine will inherit here first
	/// </summary>
	public class BubblesAppManager : MyMonoBehaviour
	{
		/// <summary>
		/// Singleton pattern is used as opposed to static class since inherited from MonoBehaviour
		/// </summary>
		public static BubblesAppManager Instance;
		
		public static bool RoomPlanRequested = false;

		public static bool performBurnInOnMELoad = false;

		public static float WorldScale = 1f;

		[Header("Subclass Fields")]
		public string VersionNumber;
		public bool ShowCloudBuildNumber;
		public string CloudBuildNumber;
		public TextMeshProUGUI VersionNumberText;
		
		public GameObject LoggerRecording;
		
		public static OrientationLock NavLock;
		public static OrientationLock MELock;

		private static bool LocalIsMEActive = false;
		
		private static string InstalledVersion = "1.0.0.1";

		public static bool NeedsUpdate = false;
		
		public static bool ShowBubbles = false;
		
		private static bool OverrideLock = false;
		
		private static bool LockUIOrientation = false;

		public static string SkipVersionNotify;

		public List<string> Scenes;
		public int CurrentScene;
		public bool FromAR;
		public bool devFeaturesEnabled;
		public bool DeleteSavedProjects;
		public string Projects_PrefsSaveString;

		public static RoomAssigner AppRoomAssigner = new RoomAssigner();

		private static Dictionary<string, GameObject> RibbonTools = new Dictionary<string, GameObject>();
		
		public BubblesAppManager()
		{
			// Registered in the constructor rather than Awake, so ribbon tools announced before
			// Awake runs are still captured.
			aja.AddMessageListener(OnRegisterRibbonTool, "RegisterRibbonTool");
		} // end of constructor

		public override void Awake()
		{
			base.Awake();
			
			// Instance is only set here; the static IsMEActive setter dereferences it, so it must
			// not be written before this Awake has run.
			Instance = this;
			VersionNumber = "";
			VersionNumberText.text = "";
			BaseUrl.text = "dev";
			SetOrientationLock(); // default to the nav lock orientation
			
			DraraVel.Context.BasicContext.AddMessageListener(ShowPopup, "ShowPopup");
			DraraVel.Context.BasicContext.AddMessageListener(HidePopup, "HidePopup");
			DraraVel.Context.BasicContext.AddMessageListener(OnEnterME, "FloorEditME");
			DraraVel.Context.BasicContext.AddMessageListener(SetOrientationLockOverride, "ORIENTATION_OVERRIDE");
			DraraVel.Context.BasicContext.AddMessageListener(OnAppUpdate, "START_APP_UPDATE");
			DraraVel.Context.BasicContext.AddMessageListener(CloseAR, "UI_CLOSE_AR");
			DraraVel.Context.BasicContext.AddMessageListener(ARDone, "AR_DONE");
			DraraVel.Context.BasicContext.AddMessageListener(OnMELoadedAndReady, "MELoadedAndReady");
			DraraVel.Context.BasicContext.AddMessageListener(OnToggleBubbleMarkers, "ToggleShowBubbles");
			DraraVel.Context.BasicContext.AddMessageListener(OnSmartIconCreated, "SmartIconCreated");
			DraraVel.Context.BasicContext.AddMessageListener(OnNodeDeleted, "NodeDeleted");
			DraraVel.Context.BasicContext.AddMessageListener(OnSetWorldScale, "SetWorldScale");
			DraraVel.Context.BasicContext.AddMessageListener(OnSetWallHeight, "SetWallHeight");
			DraraVel.Context.BasicContext.AddMessageListener(CloseMEOnDisconnect, "CloseMEOnDisconnect");
			DraraVel.Context.BasicContext.AddMessageListener(AppManagerActivate, "AppManagerActivate");
		} // end of Awake()


        private void OnSmartIconCreated(string eventFilter, params object[] p)
        {
        } // end of OnSmartIconCreated()

	
		private void OnRegisterRibbonTool(string eventFilter, params object[] p)
		{
			// The tool name travels in the event type part of the filter, not in the parameters;
			// the GameObject is parameter 0.
			string tool_name = aja.ParseEventType(eventFilter);
			GameObject ribbon_tool = aja.ParseParam<GameObject>(p, 0);
			if (ribbon_tool != null)
			{
				// A later registration under the same name replaces the earlier one; a null object
				// is ignored and leaves any existing entry.
				RibbonTools[tool_name] = ribbon_tool;
			} // end of if()
			
		} // end of OnRegisterRibbonTool()

		public static GameObject GetRibbonTool(string toolName)
		{
			GameObject tool = null;
            // An unknown name gives null instead of throwing.
            if(RibbonTools.ContainsKey(toolName))
				tool = RibbonTools[toolName];
            return tool;
		} // end of GetRibbonTool()

		
		#region MonoBehaviors

		void Start()
		{
			Debug.LogWarning( $"Platform: {Application.platform}" );
			string OS = SystemInfo.operatingSystem;
			Debug.LogWarning( "OS: " + OS );
			int p = (int)Environment.OSVersion.Platform;
			Debug.LogWarning( $"P: {p}" );

			if (DeviceHelper.IsDeviceTablet())
			{
				Debug.LogWarning("Device orientation type: Tablet");
			} // end of if()
			else
			{
				Debug.LogWarning("Device orientation type: Phone");
			} // end of else()

			// BuildData.GetEnvironment is case sensitive to current values (local, dev, prod)
			string version = BuildData.GetEnvironment;
			VersionNumber = BuildData.GetVersion;
			
			if (string.IsNullOrEmpty(VersionNumber))
			{
				VersionNumber = "0.0.0";
			} // end of if()
			
			string BuildNum = string.IsNullOrEmpty(BuildData.GetBuildNumber) ? "0" : BuildData.GetBuildNumber;
			VersionNumber = VersionNumber + "." + BuildNum;

			QualitySettings.vSyncCount = 1;
			Application.targetFrameRate = 60;
			Application.runInBackground = true;

			// Loaded additively, so the scene holding this manager stays loaded alongside it.
			LoadSceneAsync(Scenes[CurrentScene]);
			// settings is absolutely discombobulated, this is an easy fix for another weird issue where settings would reload the scene....
			DontDestroyOnLoad(GameObject.Find("Main"));
			VersionNumberText.text = VersionNumber + " (" + version + ")";
			LoggerRecording.SetActive(false);

			DraraVel.Context.BasicContext.AddMessageListener(ShowVersionNumber, "ShowVersionNumber");
			DraraVel.Context.BasicContext.AddMessageListener(ShowVersionNumber, "ToggleShowVersionNumber");
			DraraVel.Context.BasicContext.AddMessageListener(LoadingCameraOff, "LoadingCameraOff");

            ShowVersionNumberByEnvironment(version);
			SetBaseURLText(BuildData.GetEnvironment);

			InstalledAppVersion = VersionNumber;
			GetAppVersion();
			
			// Seed the cached orientation first, so the loop only reacts to later changes.
			CurrentOrientation = ScreenHelper.GetCurrentAppOrientation();
            StartCoroutine(OrientationLoop());
            
			SkipOrientation = false;
			// deactivate the manager until after login is complete
			gameObject.SetActive(false);

			DebugUtil.LogConsoleMessage( (long)Time.timeAsDouble + "DEBUGTIME " + "LOAD"+ " " + "w_BubblesAppManager|||Start|||");
			// These listeners are added after the manager is deactivated, so they are in place
			// while it waits for AppManagerActivate.
			DraraVel.Context.BasicContext.AddMessageListener(LoadMEScene, "LoadMEScene");
			DraraVel.Context.BasicContext.AddMessageListener(LoadScene_AR, "LoadScene_AR");
			DraraVel.Context.BasicContext.AddMessageListener(SceneActive, "SceneActive");
			DraraVel.Context.BasicContext.AddMessageListener(CloseME, "CloseMe");
			DraraVel.Context.BasicContext.AddMessageListener(GarbageCollection, "GarbageCollection");
			DraraVel.Context.BasicContext.AddMessageListener(SetVersionNumberColor, "SetVersionNumberColor");
		} // end of Start()


		private void OnEnable()
		{
			// Deactivating the manager stops its coroutines, so the loop starts again on each activation.
			StartCoroutine(OrientationLoop());
		} // end of OnEnable()

		
		private void Update()
		{
			frames++;
			dTime += Time.deltaTime;

			// Averages over the TimeRange window, e.g. 301 frames in 5.02 s rounds to 60. Nothing
			// is shown until TMPFPS is assigned.
			if (dTime > TimeRange && TMPFPS != null)
			{
				FPS = Mathf.RoundToInt(frames / dTime);
				TMPFPS.text = FPS.ToString();
				dTime = 0f;
				frames = 0;
			} // end of if()
		} // end of Update()


		protected override void OnDestroy()
		{
			aja.Destroy();

			StopCoroutine(OrientationLoop());
			base.OnDestroy();

			// Send this anytime we close the project
			SetOrientationLock(false);
		} // end of OnDestroy()
		#endregion


		/// <summary>
		/// Do we need to perform Burn In Operation? Meaning should we sample the floor needs to render into the program's buffer.
		/// </summary>
		/// <returns></returns>
		public static bool ShouldDoBurnIn()
		{
			// One-shot flag: the first caller consumes it, so only one load performs the burn-in
			// per request.
			if(performBurnInOnMELoad)
			{
				Debug.Log("Burn in requested");
				performBurnInOnMELoad = false;
				return true;
			}
			return false;
		} // end of ShouldDoBurnIn()
		
		
		public static bool AppIs3D { get; set; } = false;
		
		public static bool IsMEActive
		{
			get
			{
				return LocalIsMEActive;
			}
			set
			{
				LocalIsMEActive = value;
				// Every change to the ME state refreshes the orientation lock through Instance.
				Instance.SetOrientationLock();
			}
		}

		public static void Set3DMode(bool is3D = true)
		{
			AppIs3D = is3D;
			Instance?.aja?.SendMessageImmediate("3DModeSet", AppIs3D);
		} // end of Set3DMode()

		public static string InstalledAppVersion
		{
			get
			{
				return InstalledVersion;
			}
			set
			{
				InstalledVersion = value;
			}
		}

		public static int InstalledAppMajorVersion
		{
			get
			{
				// Throws if the version has fewer parts than the index read or a part is not an
				// integer.
				return int.Parse(InstalledVersion.Split('.')[0]);
			}
		}
		
		public static int InstalledAppMinorVersion
		{
			get
			{
				return int.Parse(InstalledVersion.Split('.')[1]);
			}
		}
		
		public static int InstalledAppRevision
		{
			get
			{
				return int.Parse(InstalledVersion.Split('.')[2]);
			}
		}
		
		public static int InstalledAppBuild
		{
			get
			{
				return int.Parse(InstalledVersion.Split('.')[3]);
			}
		}

		public static string LatestAppVersion { get; set; }

		private void OnSetWallHeight(string eventFilter, params object[] p)
		{
			string id = aja.ParseEventType(eventFilter);
			float height = aja.ParseParam<float>(p, 0);
			// The wall id comes from the event type; the height scales only the Y axis.
			aja.SendMessageImmediate("ScaleUpdated", id, height, new Vector3(0, 1, 0));
			aja.SendMessageImmediate("ScaleUpdateComplete");
		} // end of OnSetWallHeight()
		
		private void OnSetWorldScale(string eventFilter, params object[] p)
		{
			WorldScale = aja.ParseParam<float>(p, 0);
			// Sends the old factor before it is overwritten, so listeners receive both the
			// previous and the new scale.
			aja.SendMessageImmediate("WorldScaleUpdated", UserData.CurrentFloorNode.MEScaleFactor, WorldScale);
			aja.SendMessageImmediate("ScaleUpdateComplete");
			UserData.CurrentFloorNode.MEScaleFactor = WorldScale;
			// Synced nodes push their own update; otherwise the floor is patched via a REST
			// message whose result arrives as PatchFloorResult.
			if (UserData.CurrentFloorNode.NodeSync != null)
			{
				UserData.CurrentFloorNode.NodeSync.UpdateNodeData();
			} // end of if()
			else
			{
				aja.SendMessage("PatchFloor", "", "", UserData.CurrentFloorNode, "PatchFloorResult");
			} // end of else()
		} // end of OnSetWorldScale()
		
		/// <summary>
		/// Falls back to 1 when there is no current floor.
		/// </summary>
		public static float CurrentWorldScale => UserData.CurrentFloorNode?.MEScaleFactor ?? 1f;

		private void OnNodeDeleted(string eventFilter, params object[] p)
		{
			aja.SendMessage("UpdateJustTheBubbleCount");
		} // end of OnNodeDeleted()
		
		private void OnToggleBubbleMarkers(string eventFilter, params object[] p)
		{
			ShowBubbles = aja.ParseParam<bool>(p, 0);
		} // end of OnToggleBubbleMarkers()

		private void OnAppUpdate(string eventFilter, object[] eventParams)
		{
			Application.OpenURL("https://app-downloads.example/downloads");
		} // end of OnAppUpdate()
		

		private void OnEnterME(string eventFilter, object[] eventParams)
		{
			BaseNodeController.Alpha = 1f;
			IsMEActive = true;
		} // end of OnEnterME()


		private void OnMELoadedAndReady(string eventFilter, params object[] p)
		{
			// The network room is keyed by the floor's id and joined only once the ME scene
			// reports ready.
			BasicContext.ConnectToNetwork(UserData.CurrentFloorNode.UuId, UserData.User.id);
			Layers.Layer.InitializeLayers();
			
		} // end of OnMELoadedAndReady()


		public void CloseMEOnDisconnect(string filter, params object[] p)
		{
			// Unlike DoClose, this unloads without waiting for pending REST tasks or for the
			// unload to finish.
			SceneManager.UnloadSceneAsync(Scenes[1]);
			UserData.ClearMENodes();
			MEData.ResetMEData();
			IsMEActive = false;
			BasicContext.DisConnectFromNetwork();
			ShowBubbles = false;
		}


		/// <summary>
		/// Assigns necessary values to the InputField for proper keyboard functionality.
		/// </summary>
		/// <param name="inputField">The InputField to initialize.</param>
		public static void InitTextInputField(TMP_InputField inputField)
		{
			inputField.caretBlinkRate = 1f;
			inputField.caretWidth = 5;
			inputField.onFocusSelectAll = false;
			inputField.resetOnDeActivation = true;
			inputField.restoreOriginalTextOnEscape = true;
			inputField.shouldHideMobileInput = false;
			// Passing true also finds an Image on an inactive parent; with no Image the field gets
			// no colour transition.
			inputField.targetGraphic = inputField.gameObject.GetComponentInParent<Image>(true);
			if (inputField.targetGraphic != null)
			{
				inputField.transition = Selectable.Transition.ColorTint;
				ColorBlock cb = inputField.colors;
				cb.highlightedColor = Color.white;
				cb.pressedColor = Color.white;
				cb.selectedColor = Color.white;
				cb.disabledColor = Color.gray;
				inputField.colors = cb;
			} // end of if()
			else
			{
				inputField.transition = Selectable.Transition.None;
			} // end of else()
		} // end of InitTextInputField()


		/// <summary>
		/// Performs initialization on all passed InputFields for proper keyboard functionality.
		/// </summary>
		/// <param name="inputFields">A list of InputFields to perform the initialization on.</param>
		public static void InitAllTextInputFields(TMP_InputField[] inputFields)
		{
			foreach (TMP_InputField inputField in inputFields)
			{
				InitTextInputField(inputField);
			} // end of foreach
		} // end of InitAllTextInputFields()


		#region UI Orientation

		public List<GameObject> Popups = new List<GameObject>();


		private Transform UICanvas;
		
		// this is the header of the app, really just a logo
		public GameObject Header;

		public RectTransform VersionNumberRect;
		public Vector2 rightSide;

		public Vector2 leftSide;
		
		protected Transform GetUICanvas()
		{
			if (UICanvas == null)
			{
				UICanvas = GameObject.Find("Canvas_Bubbles_UI")?.transform;
			} // end of if
			return UICanvas;
		} // end of GetUICanvas()

		public static int GetOrientationIndex()
		{
			// Index 0 means either portrait, 1 every other orientation.
			if (CurrentOrientation == ScreenOrientation.Portrait
			    || CurrentOrientation == ScreenOrientation.PortraitUpsideDown)
			{
				return 0;
			} // end of if

			return 1;
		} // end of GetOrientationIndex()

		public static ScreenOrientation CurrentOrientation { get; private set; }

		private bool WantOrientationChange()
		{
			return !(CurrentOrientation == ScreenHelper.GetCurrentAppOrientation());
		} // end of WantOrientationChange()

		/// <summary>
		/// Debounce: a change must still be present after a one-second pause before the UI is
		/// reoriented, so brief tilts are ignored.
		/// </summary>
		IEnumerator OrientationLoop()
		{
			float pauseTimeSec = 1f;
            while (true)
            {
                if(WantOrientationChange())
                {
                    yield return new WaitForSeconds(pauseTimeSec);
					if (WantOrientationChange())
                    {
                        UpdateOrientation();
                    } // end of if()
                } // end of if()
				
                yield return new WaitForSeconds(pauseTimeSec);
            } // end of while
        } // end of OrientationLoop()

		public void UpdateOrientation()
		{
			ScreenOrientation cachedOrientation = ScreenHelper.GetCurrentAppOrientation();
			// While LockUIOrientation is set, the cached orientation keeps its old value and no
			// change is broadcast.
			if (WantOrientationChange() && !LockUIOrientation)
			{
				CurrentOrientation = cachedOrientation;
				aja?.SendMessage("ORIENTATION_CHANGE", (int)CurrentOrientation, this);
            } // end of if()
			
			// The status bar check runs even without an orientation change, except once the app is
			// quitting.
			if(aja != null && !SkipOrientation)
			{
				aja.SendMessage("CheckStatusBar");
			}
		} // end of UpdateOrientation()

		public void SetOrientationLockOverride(string eventFilter, params object[] eventParams)
		{
		} // end of SetOrientationLockOverride()
		
		

		public void SetOrientationLock(bool lockOrientation = true)
		{
        } // end of SetOrientationLock()

		public static OrientationLock GetOrientationLock()
		{
			// The override wins over both locks; otherwise the ME lock applies while ME is active
			// and the nav lock elsewhere.
			if (OverrideLock)
			{
				ScreenHelper.CurrentOrientationLock = OrientationLock.None;
			} // end of if()
			else
			{
				ScreenHelper.CurrentOrientationLock = IsMEActive ? MELock : NavLock;
			} // end of else()
			return ScreenHelper.CurrentOrientationLock;
		} // end of GetOrientationLock()

		#endregion
		

		#region SCENE LOADING

		public void LoadSceneAsync( string sceneName)
        {
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

            // Subscribing right after starting the load is early enough, since completion is
            // reported on a later frame.
            asyncLoad.completed += (
						asyncOp => { aja.SendMessage("SCENEMANAGER_SCENELOADED", sceneName); });

        } // end of LoadSceneAsync()

        public IEnumerator LoadSceneAsync2(string sceneName)
		{
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            asyncLoad.allowSceneActivation = true;
			// The scene can only be made active once it has fully loaded; SetActiveScene fails on
			// a scene still loading.
			while (!asyncLoad.isDone)
			{
				yield return null;
			}
			SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));

            asyncLoad.completed += (
                        asyncOp => { aja.SendMessage("SCENEMANAGER_SCENELOADED", sceneName); });
            // The manager deactivates itself after the ME scene becomes active.
            gameObject.SetActive(false);

			Debug.Log("<color=red>Scene Loaded</color>");
        } // end of LoadSceneAsync2()

		public static bool RoomPlanEnabled
		{
			get
			{
				return false;
			} // end of Get
		} // end of RoomPlanEnabled


		public void UnLoadScene_AR()
		{
			// Scene names carry a "T" (tablet) or "P" (phone) prefix; the name built here must
			// match the scene loaded by LoadScene_AR.
			string tabletOrChef = DeviceHelper.IsDeviceTablet() ? "T" : "P";
			if(ExperienceHandler.LiDarMode)
			{
				if(RoomPlanRequested)
				{
					SceneManager.UnloadSceneAsync(tabletOrChef + "Bubbles_L_iOS16");
				} // end of if()
				else
				{
					SceneManager.UnloadSceneAsync(tabletOrChef + "Bubbles_L");
				} // end of else()
			} // end of if()
			else
			{
				SceneManager.UnloadSceneAsync(tabletOrChef + "Bubbles_AR");
			}
		} // end of UnLoadScene_AR()

		#endregion


		public void ToggleDebug(bool force = false)
		{
			// Non-prod builds always open the log; force opens it in prod too. Both operands are
			// evaluated.
			if(BuildData.GetEnvironment != "prod" | force)
			{
				aja.SendMessage("ShowPopup", "Log");
			}
		} // end of ToggleDebug()

		#region UI Buttons
		public void Settings()
		{
			
			aja.SendMessage("ShowPopup", "Settings");
		}

		public void EnableHMD(bool value)
		{
			HeadMountedDisplay.isVREnabled = value;
		} // end of EnableHMD()

		public void EnableDevFeatures(bool value)
		{
			if (value)
			{
				Debug.Log("Dev features enabled");
			}
		} // end of EnableDevFeatures()

		#endregion

		#region General Utility

		public void ShowPopup()
		{
			PopupManager.ShowPopup(CallbackObject.PassThruData);
		} // end of ShowPopup()


		[SerializeField]
		private PopupView LoginPopup;

		private void ShowPopup(string filter, params object[] p)
		{
			// The id comes in parameter 0, or in the event type when sent as SendMessage("ShowPopup", id, ...),
			// where the popup reads its parameters after the id. Popup requests without an id are ignored.
			string type = aja.ParseEventType(filter);
			if (p != null && p.Length != 0 && PopupManager.GetPopup(type) != null)
			{
				p = new object[] { type }.Concat(p).ToArray();
			} // end of if()
			string popup_id = p != null && p.Length != 0 ? (string)p[0] : type;
			if (string.IsNullOrEmpty(popup_id))
			{
				return;
			} // end of if()

			// Login uses the serialized view instead of passing the raw parameters on.
			if (popup_id == "Login")
			{
				PopupManager.ShowPopup("Login", LoginPopup);
			} // end of if()
			else
			{
				PopupManager.ShowPopup(popup_id, p);
			} // end of else()
		} // end of ShowPopup();
				

		public void HidePopup()
		{
			PopupManager.HidePopup(CallbackObject.PassThruData);
			
		} // end of HidePopup()

		private void HidePopup(string filter, params object[] p)
		{
			string popup_id = aja.ParseEventType(filter);
			
			// A non-empty id in parameter 0 takes precedence over the id in the event type.
			if (p != null && p.Length != 0)
			{
				string altId = (string)p[0];
				if (!string.IsNullOrEmpty(altId))
				{
					popup_id = altId;
				} // end of if()
			} // end of if()
			
			PopupManager.HidePopup(popup_id);
		} // end of HidePopup()

		
		/// <summary>
		/// Call this to update the BaseUrl text to the current base url endpoint
		/// </summary>
		/// <param name="url"></param>
		public void SetBaseURLText(string url)
		{
			BaseUrl.text = url;
		} // end of SetBaseURL()

		public TextMeshProUGUI TMPFPS;
		public int FPS = 0;
		public float dTime = 0f;
		public float TimeRange = 5f;
		protected int frames = 0;

		protected string CommingSoonImageName;

		
		public float timingStart;
		public float timingEnd;
		public float timingDiff;

		/// <summary>
		/// Call this to set the color to red for build testing
		/// </summary>
		public void SetVersionNumberColor()
		{
			VersionNumberText.color = CallbackObject.Value == 0 ? Color.black : Color.red;
		} // end of SetVersionNumberColor()

        public bool DeviceIsTablet;

        
        public TextMeshProUGUI BaseUrl;

		public GameObject[] VersionNumbers;
		private bool CanShowLog = false;

		/// <summary>
		/// Shows the version number for all environments not prod
		/// </summary>
		/// <param name="env">build.JSON "Environment"</param>
		private void ShowVersionNumberByEnvironment(string env)
		{
			// Only the exact lowercase "prod" hides the version label here.
			CanShowLog = env != "prod";
			ShowVersionNumber(CanShowLog);
		} // end of ShowVersionNumberByEnvironment()

		
		private void ShowVersionNumber(string filter, params object[] p)
		{
			if(aja.ParseEventName(filter) == "ToggleShowVersionNumber")
			{
				CanShowLog = !CanShowLog;
			}

			string environment = BuildData.GetData("Environment");
			// This check reads the Environment entry and accepts "Prod" and "PROD" as production;
			// other spellings count as non-prod.
			if (environment != "Prod" && environment != "PROD" && p != null && p.Length > 0)
			{
				bool show = aja.ParseParam<bool>(p, 0);
				ShowVersionNumber(show);
			} // end of if()
		} // end of ShowVersionNumber()
		
		private void ShowVersionNumber(bool show)
		{
			// Showing is allowed only while CanShowLog is true; otherwise the label is always
			// hidden.
			if (CanShowLog)
			{
                VersionNumbers[0].SetActive(show);
            } // end of if()
            else
			{
				VersionNumbers[0].SetActive(false);
			} // end of else()
		} // end of ShowVersionNumber()


		public async Task GetAppVersion()
		{
			string version = await DesignWithBubblesService.Instance.ServerAPIRequest_GetAppVersion();
			if (!string.IsNullOrEmpty(version))
			{
				// The server string needs four integer parts, or parsing throws.
				string[] versions = version.Split('.');
				int major = int.Parse(versions[0]);
				int minor = int.Parse(versions[1]);
				int revision = int.Parse(versions[2]);
				int build = int.Parse(versions[3]);
				int majorCompare = major > InstalledAppMajorVersion ? 1 :
					major < InstalledAppMajorVersion ? -1 : 0;
				int minCompare = minor > InstalledAppMinorVersion ? 1 :
					minor < InstalledAppMinorVersion ? -1 : 0;
				int revisionCompare = revision > InstalledAppRevision ? 1 :
					revision < InstalledAppRevision ? -1 : 0;
				
				if (majorCompare > 0)
				{
					NeedsUpdate = true;
				}
				else if (majorCompare == 0)
				{
					if (minCompare > 0)
					{
						NeedsUpdate = true;
					}
					else if (minCompare == 0)
					{
						if (revisionCompare > 0)
						{
							NeedsUpdate = true;
						}
						else if (revisionCompare == 0 && build > InstalledAppBuild)
						{
							NeedsUpdate = true;
						}
					}
				}

				LatestAppVersion = version;
			} // end of if()
		} // end of GetAppVersion()

		public async Task CloseAR()
		{
			// Unload first, then tell listeners that AR was exited.
			UnLoadScene_AR();
			aja.SendMessage("ExitedAR", UserData.CurrentProjectNode);
			aja.SendMessage("CloseAR");
			
		} // end of CloseAR()

		private void CloseAR(string eventName, object[] eventParams)
		{
			CloseAR();
		} // end of CloseAR()


		/// <summary>
		/// This Function will close and ar controller and tell project's is ready
		/// </summary>
		public void ARDone(string eventName, object[] p)
		{
			// Needs at least two parameters: the wall data string and the floor plan texture.
			// Anything shorter is ignored.
			if(p != null)
			{
				if(p.Length > 1)
				{
					string wallData = (string)p[0];
					Texture2D mainFloorPlan = (Texture2D)p[1];
					ARDone(wallData, mainFloorPlan);
				}
			}			
		}
		
		private async void ARDone(string wallData, Texture2D floorPlan)
		{
			// Set before the messages go out so the ME scene loaded afterwards performs the
			// burn-in.
			performBurnInOnMELoad = true;

			// start fade ins at the presentation scene
			aja.SendMessage("ARDone", UserData.CurrentProjectNode);
			// The two empty strings fill the leading parameter slots ahead of the wall data and
			// floor plan.
			aja.SendMessage("ARScanComplete", "", "", wallData, floorPlan);
			UnLoadScene_AR();
		} // end of ARDone()
		
		
		
		public void AR_Done()
		{
			
		} // end of AR_Done()

		

		#endregion
		
		
		[SerializeField]
		private GameObject LoadingCamera;

		public void LoadingCameraOff(string filter, params object[] p)
		{
			LoadingCamera.SetActive(false);
		} // end of LoadingCameraOff()
		
		private bool SkipOrientation = false;
		
		public void OnApplicationQuit()
		{
			SkipOrientation = true;
		} // end of OnApplicationQuit()

		public void AppManagerActivate(string filter, params object[] p)
		{
			bool active = aja.ParseParam<bool>(p, 0);
			gameObject.SetActive(active);
			TMPFPS.gameObject.transform.parent.gameObject.SetActive(active);
		} // end of AppManagerActivate()

		public void LoadMEScene(string filter, params object[] p)
		{
			// Scenes index 1 is the ME scene, 2 the AR scene and 3 the LiDAR scene, as also used
			// by CloseME and LoadScene_AR.
			CurrentScene = 1;
			if (CurrentScene == 1)
			{
				// The manager has to be active to start the loading coroutine.
				gameObject.SetActive(true);
			}
			StartCoroutine(LoadSceneAsync2(Scenes[CurrentScene]));
            
		} // end of LoadMEScene()
		
		public void LoadScene_AR(string filter, params object[] p)
		{
            if (ExperienceHandler.LiDarMode)
            {
                LoadSceneAsync(Scenes[3]);
            } // end of if()
            else
            {
                LoadSceneAsync(Scenes[2]);
            } // end of else()

			aja.SendMessage("CardFactoryLoadScene_AR");
		} // end of LoadScene_AR()

		public void SceneActive(string filter, params object[] p)
		{
			if(UserData.CurrentFloorNode != null)
			{
				// A floor with no ME nodes yet is treated as new, otherwise it is opened for
				// editing.
				if(UserData.MENodes == null || UserData.MENodes.Count == 0)
				{
					aja.SendMessage("FloorManagerNewFloor");
				}
				else
				{
                    aja.SendMessage("FloorManagerEditFloor");
				}
				
			} // end of if()
			else
			{
				Debug.LogError("NO Current Floor");
			} //end of else
		} // end of SceneActive()


        public void CloseME(string filter, params object[] p)
        {
			// Sent synchronously so listeners react before the scene starts unloading.
			DraraVel.Context.BasicContext.SendMessageImmediate("MEClosing");
			BaseNodeController.Alpha = 1f;
			DoClose();
        } // end of CloseME()

        private async void DoClose()
        {
			ShowPopup("", "ProgressBar");
			// Pending REST calls must finish before the ME scene, whose data they may use, is
			// unloaded.
			await REST.TasksPending();

            var task = SceneManager.UnloadSceneAsync(Scenes[1]);

            // ME data and network state are cleared only after the unload completes, and MEClosed
            // is sent last.
            while (!task.isDone)
			{
				await Awaitable.NextFrameAsync();
			}
			
			HidePopup("", "ProgressBar");
			DraraVel.Context.BasicContext.SendMessage("SearchShow", true);
			DraraVel.Context.BasicContext.SendMessage("ExitedME", UserData.CurrentProjectNode);
			UserData.ClearMENodes();
			MEData.ResetMEData();
            IsMEActive = false;
            BasicContext.DisConnectFromNetwork();
			ShowBubbles = false;
			DraraVel.Context.BasicContext.SendMessageImmediate("MEClosed");
        } // end of DoClose()

		public void GarbageCollection(string filter, params object[] p)
        {
			// A forced full collection, then the app returns to the home screen.
			System.GC.Collect();
			aja.SendMessage("AppManagerHome");
        }

		
		public void SetVersionNumberColor(string filter, params object[] p)
		{
			bool color = aja.ParseParam<bool>(p, 0);
			VersionNumberText.color = color ? Color.red : Color.black;
		} // end of SetVersionNumberColor()
		
	 
	} // end of class

} // end of namespace
