/*
 * Item layout of a furnishing set, placed by ProductSeeItNowSet.
 */
using System.Collections.Generic;
using UnityEngine;

public class FurnishingGroup : MonoBehaviour
{
	[SerializeField]
	public List<Bubbles_ME.FurnishingGroupItemModel> Items;
}
