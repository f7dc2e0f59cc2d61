/*
 * Test component that turns captured-room JSON into Unity geometry and shows the data in an
 * on-screen console. TestJsonParse deserializes the JSON into RoomData. ManualParseJsonElements
 * then scans the raw text again and attaches each item's category and confidence by identifier,
 * which the geometry step switches on. Previously spawned objects are destroyed, and GenerateGeo
 * creates one scaled, placed and rotated prefab instance per wall, window, door, opening and
 * object. ListScans prints the scan files stored on the device.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using DraraVel.Context;
using static FendaTo.iOS.RoomPlanAPI.CapturedRoom;

namespace FendaTo.iOS.RoomPlanAPI
{
	public class MonoTester : MonoBehaviour
	{
		[SerializeField] private string _testFileName;
		[SerializeField] private GameObject _prefab;
		[SerializeField] private Material _surfaceMat;
		[SerializeField] private Material _stencilMat;
		[SerializeField] private Material _objMat;
		/// <summary>
		/// GenerateObjects indexes this array by object category, from 0 to 15, so it needs at
		/// least 16 entries; Start fills 16 white ones when the array is empty.
		/// </summary>
		[SerializeField] private Color[] _objMatColors;
		[SerializeField] private TMP_Text _buttonText;
		[SerializeField] private TMP_Text _console;
		[SerializeField] private GameObject _scansPanel;

		/// <summary>
		/// Every instance GenerateGeo creates is recorded here, so the next TestJsonParse can
		/// destroy it before building again.
		/// </summary>
		private readonly List<GameObject> _spawnedObjects = new List<GameObject>();

		public CapturedRoom RoomData;

		private enum AppState
		{
			RoomPlan,
			ProcessData
		}

		/// <summary>
		/// These names must match the JSON top-level keys exactly, because ManualParseJsonElements
		/// converts those keys with Enum.Parse, which is case-sensitive.
		/// </summary>
		private enum TopLevelCategory
		{
			windows,
			doors,
			walls,
			openings,
			objects,
			floors
		}

		private AppState _state;

        void Start()
        {
            Application.targetFrameRate = 30;
            if (_objMatColors.Length == 0)
            {
                _objMatColors = new Color[16];
                for (int i = 0; i < _objMatColors.Length; i++)
                {
                    _objMatColors[i] = Color.white;
                }
            }
        }

        public void TriggerNext()
		{
        }

		private void TestJsonParse([NotNull] string json = "")
		{
			if (json == null) throw new ArgumentNullException(nameof(json));
			if (string.IsNullOrEmpty(json)) return;
			RoomData = JsonUtility.FromJson<CapturedRoom>(json);
			// This must run before the Generate calls, because they switch on the category fields
			// that this text scan fills.
			ManualParseJsonElements(json);
			_console.text += "-------------------------------\n-------------------------------\nJSON output:\n" +
			                 JsonUtility.ToJson(RoomData, true);
			// This test will create the room mesh using the AST data width/height/depth (in meters).
			// We will see the size / structure of the room in the resulting mesh.
			int walls = _spawnedObjects.Count;
			// Removes the geometry from the previous parse so that repeated tests do not stack
			// duplicate rooms.
			if (walls > 0)
			{
				for (int i = 0; i < walls; i++)
				{
					Destroy(_spawnedObjects[i]);
				}

				_spawnedObjects.Clear();
			}

			// walls is reused as the element count of each array in turn, and an empty array is
			// skipped.
			walls = RoomData.walls.Length;
			if (walls > 0) GenerateSurfaces(walls, RoomData.walls);
			walls = RoomData.windows.Length;
			if (walls > 0) GenerateSurfaces(walls, RoomData.windows);
			walls = RoomData.doors.Length;
			if (walls > 0) GenerateSurfaces(walls, RoomData.doors);
			walls = RoomData.openings.Length;
			if (walls > 0) GenerateSurfaces(walls, RoomData.openings);
			walls = RoomData.objects.Length;
			if (walls > 0) GenerateObjects(walls, RoomData.objects);
		}

		/// <summary>
		/// Returns the text between the first and second double quote, so x "door" y gives door;
		/// input with fewer than two quotes makes Substring throw.
		/// </summary>
		public static string ExtractEnumString(string sub)
		{
			int index = sub.IndexOf("\"");
			sub = sub.Substring(index + 1, sub.Length - (index + 1));
			index = sub.IndexOf("\"");
			sub = sub.Substring(0, index);
			return sub;
		}

		// Will manually parse JSON elements since this pkg does not support enums.
		// Categories and confidences are matched to the already deserialized items by their identifier.
		private void ManualParseJsonElements(string json)
		{
			// The separator is a closing brace, a newline, two spaces and "],", so the split
			// depends on two-space indented JSON; each piece then begins just after a top-level
			// array closes.
			string[] split = json.Split("}\n  ],");
			foreach (string sub in split)
			{
				string newSub = sub;
				Debug.Log(newSub);
				// Some pieces begin with story or coreModel; the text up to and including the
				// first comma is dropped so the next key comes first.
				if (newSub.StartsWith("\n  \"story\"")) //remove story
				{
					int index = newSub.IndexOf(",") + 1;
					newSub = newSub.Substring(index, newSub.Length - (index));
					Debug.Log(newSub);
				}
				
				if (newSub.StartsWith("\n  \"coreModel\"")) //remove coreModel
				{
					int index = newSub.IndexOf(",") + 1;
					newSub = newSub.Substring(index, newSub.Length - (index));
					Debug.Log(newSub);
				}

				int firstClosingBracket = newSub.IndexOf("],");
				Debug.Log(firstClosingBracket);
				// When a "]," is found before index 50, everything up to and including it is cut
				// away, and a piece naming version is skipped entirely. A missing "]," gives -1,
				// which also passes this test, and then only the first character is removed.
				if (firstClosingBracket < 50)
				{
					// Special case for version (which is always false).
					if (newSub.IndexOf("\"version\"") >= 0) continue;
					Debug.Log(newSub);
					// remove everything up to and including the first ],
					int index = firstClosingBracket + 2;
					newSub = newSub.Substring(index, newSub.Length - (index));
					Debug.Log(newSub);
				}

				// Will convert the group type into an enum.
				int firstColon = newSub.IndexOf("\" : [");
				if (firstColon < 0) firstColon = newSub.IndexOf("\": [");
				Debug.Log(firstColon);
				string topLevelCat = newSub.Substring(0, firstColon);
				// Remove everything up to and including the first quotation mark from topLevelCat.
				int firstQuotation = topLevelCat.IndexOf("\"");
				int index2 = firstQuotation + 1;
				topLevelCat = topLevelCat.Substring(index2, topLevelCat.Length - (index2));
				// Keys with no handling are skipped here, before Enum.Parse, which would throw on
				// any name outside TopLevelCategory.
				if (topLevelCat.StartsWith("floors") || topLevelCat.StartsWith("story") || topLevelCat.StartsWith("coreModel") ||
				    topLevelCat.StartsWith("version") || topLevelCat.StartsWith("section"))
				{
					Debug.LogWarning("Skipping unhandled top-level element: " + topLevelCat);
					continue;
				}
				TopLevelCategory topLevelEnumCat =
					(TopLevelCategory) Enum.Parse(typeof(TopLevelCategory), topLevelCat);
				Debug.Log(topLevelEnumCat);
				// Items are separated by a closing brace, a comma, a newline, four spaces and an
				// opening brace, so each piece holds one array element.
				string[] individualCategories = newSub.Split("},\n    {");
				// Loop through all sub-elements.
				for (int i = 0; i < individualCategories.Length; i++)
				{
					// Get the 'category' value.
					firstColon = individualCategories[i].IndexOf("category");
					// From the word category, the code moves past the next opening brace and takes
					// the text between the following pair of quotes, so {"wall" : {} gives wall.
					string cat = individualCategories[i];
					int index = firstColon;
					string siCat = cat.Substring(index, cat.Length - (index));
					// Remove everything up to the opening brace of the category value.
					firstQuotation = siCat.IndexOf("{");
					int index1 = firstQuotation + 1;
					siCat = siCat.Substring(index1, siCat.Length - (index1));
					// Finds the enum for each category and adds it.
					firstQuotation = siCat.IndexOf("\"");
					int index3 = firstQuotation + 1;
					siCat = siCat.Substring(index3, siCat.Length - (index3));
					firstQuotation = siCat.IndexOf("\"");
					siCat = siCat.Substring(0, firstQuotation);

					// Get the 'identifier' value for this item.
					firstColon = individualCategories[i].IndexOf("\"identifier\"");
					string id = individualCategories[i];
					// Adding 16 skips the 12-character quoted key "identifier" plus 4 more
					// characters (space, colon, space, quote) and lands on the first character of
					// the id; the id runs to the next quote.
					int index4 = firstColon + 16;
					string iId = id.Substring(index4, id.Length - (index4));
					firstQuotation = iId.IndexOf("\"");
					iId = iId.Substring(0, firstQuotation);

					// Get the 'confidence' value for this item.
					firstColon = individualCategories[i].IndexOf("\"confidence\"");
					string conf = individualCategories[i];
					// Adding 12 skips the quoted key "confidence" itself; the value is the next
					// quoted string after it.
					int index5 = firstColon + 12;
					string iConf = conf.Substring(index5, conf.Length - (index5));
					firstQuotation = iConf.IndexOf("\"");
					int index6 = firstQuotation + 1;
					iConf = iConf.Substring(index6, iConf.Length - (index6));
					firstQuotation = iConf.IndexOf("\"");
					iConf = iConf.Substring(0, firstQuotation);
					// Enum.Parse throws for any value other than invalid, low, medium and high.
					Confidence confidence = (Confidence) Enum.Parse(typeof(Confidence), iConf);

					switch (topLevelEnumCat)
					{
						case TopLevelCategory.floors: break; // Not used yet.
						case TopLevelCategory.windows:
							FindMatchingIdentifier((Surface.Category) Enum.Parse(typeof(Surface.Category), siCat),
								ref RoomData.windows, iId, confidence);
							break;
						case TopLevelCategory.doors:
							FindMatchingIdentifier((Surface.Category) Enum.Parse(typeof(Surface.Category), siCat),
								ref RoomData.doors, iId, confidence);
							break;
						case TopLevelCategory.walls:
							FindMatchingIdentifier((Surface.Category) Enum.Parse(typeof(Surface.Category), siCat),
								ref RoomData.walls, iId, confidence);
							break;
						case TopLevelCategory.openings:
							FindMatchingIdentifier((Surface.Category) Enum.Parse(typeof(Surface.Category), siCat),
								ref RoomData.openings, iId, confidence);
							break;
						case TopLevelCategory.objects:
                            // Objects are matched inline rather than through
                            // FindMatchingIdentifier, which only takes surfaces; a missing match
                            // is only logged, through the found flag.
                            CapturedRoom.Object.Category objectCategoryEnum =
								(CapturedRoom.Object.Category) Enum.Parse(typeof(CapturedRoom.Object.Category), siCat);

							bool found = false;
							for (int j = 0; j < RoomData.objects.Length; j++)
							{
								if (RoomData.objects[j].identifier != iId) continue;
								RoomData.objects[j].category = objectCategoryEnum;
								RoomData.objects[j].confidence = confidence;
								found = true;
								break;
							}

							Debug.Log($"Found status: {found} || {iId}");

							break;
						default: throw new ArgumentOutOfRangeException();
					}
				}
			}
		}

		/// <summary>
		/// Stores the boxed category and confidence on the first surface with this identifier, so
		/// if two surfaces share an id, only the first is updated. When none matches, an error is
		/// logged and nothing changes.
		/// </summary>
		private static void FindMatchingIdentifier(Surface.Category surfCat,
			ref Surface[] surfaces, string identifier, Confidence confidence)
		{
			for (int i = 0; i < surfaces.Length; i++)
			{
				if (surfaces[i].identifier != identifier) continue;
				surfaces[i].category = surfCat;
				surfaces[i].confidence = confidence;
				Debug.Log($"Found surface with identifier '{identifier}'");
				return;
			}

			Debug.LogError($"Did not find surface with identifier '{identifier}'");
		}

		private void GenerateObjects(int length, CapturedRoom.Object[] objects)
		{
			for (int i = 0; i < length; i++)
			{
				CapturedRoom.Object obj = objects[i];
				int blockColor = -1;
				// obj.category holds the boxed enum set by ManualParseJsonElements; a null or
				// invalid value falls to default and throws, which stops the remaining objects
				// from being built.
				switch (obj.category)
				{
					case CapturedRoom.Object.Category.bathtub: blockColor = 0; break;
					case CapturedRoom.Object.Category.bed: blockColor = 1; break;
					case CapturedRoom.Object.Category.chair: blockColor = 2; break;
					case CapturedRoom.Object.Category.dishwasher: blockColor = 3; break;
					case CapturedRoom.Object.Category.fireplace: blockColor = 4; break;
					case CapturedRoom.Object.Category.oven: blockColor = 5; break;
					case CapturedRoom.Object.Category.refrigerator: blockColor = 6; break;
					case CapturedRoom.Object.Category.sink: blockColor = 7; break;
					case CapturedRoom.Object.Category.sofa: blockColor = 8; break;
					case CapturedRoom.Object.Category.stairs: blockColor = 9; break;
					case CapturedRoom.Object.Category.storage: blockColor = 10; break;
					case CapturedRoom.Object.Category.stove: blockColor = 11; break;
					case CapturedRoom.Object.Category.table: blockColor = 12; break;
					case CapturedRoom.Object.Category.television: blockColor = 13; break;
					case CapturedRoom.Object.Category.toilet: blockColor = 14; break;
					case CapturedRoom.Object.Category.washerDryer: blockColor = 15; break;
					default: throw new ArgumentOutOfRangeException();
				}

				GenerateGeo($"Object {i}: {obj.category}", obj.dimensions, obj.transform, _objMat,
					_objMatColors[blockColor]);
			}
		}

		private void GenerateSurfaces(int length, Surface[] surfaces)
		{
			for (int i = 0; i < length; i++)
			{
				Surface surface = surfaces[i];
				// An invalid category returns from the method, so no later surface in this array
				// is built; other unmatched values, including null, are logged and skipped.
				switch (surface.category)
				{
					case Surface.Category.invalid:
						Debug.LogError($"Invalid category for surface: {i}");
						return;
					case Surface.Category.door:
					case Surface.Category.opening:
					case Surface.Category.window:
						Debug.Log("Generating door/opening/window");
						// The true flag gives doors, windows and openings the thicker fallback
						// depth in GenerateGeo.
						GenerateGeo(
							$"Surface {i}: {surface.category}", surface.dimensions,
							surface.transform,
							_stencilMat, Color.white, true);
						break;
					case Surface.Category.wall:
						Debug.Log("Generating Wall");
						GenerateGeo($"Surface {i}: wall", surface.dimensions,
							surface.transform,
							_surfaceMat, Color.white);
						break;
					default: Debug.LogError($"Unhandled category for surface: {i} || {surface.category}");break;
				}
			}
		}

		private void GenerateGeo(string name, float[] dimensions, float[] transform, Material material,
			Color matColor,
			bool doubleDepth = false)
		{
			GameObject newObj = Instantiate(_prefab);
			newObj.name = name;
			// Setting sharedMaterial and then reading material makes Unity give this renderer its
			// own copy, so the color applies to this instance only.
			newObj.GetComponent<MeshRenderer>().sharedMaterial = material;
			newObj.GetComponent<MeshRenderer>().material.color = matColor;
			Transform trans = newObj.transform;
			// A depth of zero or less is replaced with 0.16, or with 0.32 when doubleDepth is set;
			// for example, dimensions {2, 3, 0} give a scale of (2, 3, 0.16) for a wall and (2, 3,
			// 0.32) for a door.
			trans.localScale = new Vector3(dimensions[0], dimensions[1],
				doubleDepth ? dimensions[2] <= 0 ? 0.32f : dimensions[2] : dimensions[2] <= 0 ? 0.16f : dimensions[2]);
			// In a column-major 4x4 matrix, elements 12 to 14 are the translation; x is negated
			// here and the y Euler angle is negated below, so position and heading are flipped
			// together.
			trans.position = new Vector3(-transform[12], transform[13], transform[14]);
			// quaternions should be set last. They mix the previous data when set.
			Quaternion rot = ExtractRotData(transform);
			var eulerAngles = rot.eulerAngles;
			trans.rotation = Quaternion.Euler(new Vector3(eulerAngles.x, -eulerAngles.y, eulerAngles.z));
			_spawnedObjects.Add(newObj);
		}

		/// <summary>
		/// Loads the 16 values four at a time as columns, matching their column-major order, and
		/// lets Matrix4x4.rotation derive the quaternion; the array needs at least 16 elements.
		/// </summary>
		private static Quaternion ExtractRotData(float[] matrix)
		{
			Matrix4x4 trans = new Matrix4x4();
			trans.SetColumn(0, new Vector4(matrix[0], matrix[1], matrix[2], matrix[3]));
			trans.SetColumn(1, new Vector4(matrix[4], matrix[5], matrix[6], matrix[7]));
			trans.SetColumn(2, new Vector4(matrix[8], matrix[9], matrix[10], matrix[11]));
			trans.SetColumn(3, new Vector4(matrix[12], matrix[13], matrix[14], matrix[15]));
			return trans.rotation;
		}

        public void ListScans()
        {
            // Lists every file under RoomScans, subfolders included, in the console; each
            // successful call flips the scans panel between shown and hidden.
            string tempDir = Application.persistentDataPath + "/RoomScans";
            if (!System.IO.Directory.Exists(tempDir))
            {
                _console.text = "RoomScans Directory not found";
                return;
            }

            string[] scans = System.IO.Directory.GetFiles(tempDir, "*.*", System.IO.SearchOption.AllDirectories);
            StringBuilder sb = new StringBuilder("Scans found:\n");
            foreach (string scan in scans)
            {
                sb.AppendLine(scan);
            }

            _console.text = sb.ToString();
            _scansPanel.SetActive(!_scansPanel.activeInHierarchy);
        }

        /// <summary>
        /// Button handler: the file name is taken from a TMP_Text under the currently selected UI
        /// object, and nothing happens if none is found.
        /// </summary>
        public void LoadScan()
        {
            TMP_Text fName = EventSystem.current.currentSelectedGameObject.GetComponentInChildren<TMP_Text>();
            if (fName == null)
                return;
            Debug.Log("Loading Scan: " + fName.text);
            LoadScan(fName.text);
        }

        private void LoadScan(string uuid)
        {
            string path = Application.temporaryCachePath;
            path = path.Substring(0, path.Length - 15);
            path = "private/" + path + "/tmp/room.json";
        }
    }
}
