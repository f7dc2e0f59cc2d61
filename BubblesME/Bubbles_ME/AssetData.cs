/*
 * Unity component holding an asset type id and default name.
 */
using UnityEngine;
namespace Bubbles_ME
{
	public class AssetData : MonoBehaviour
	{
		public string AssetTypeId;
		public string DefaultName;
	}
}
