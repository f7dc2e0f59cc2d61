/*
 * Keeps a static, id-keyed registry of asset models for each model type, and creates or deletes
 * assets together with their scene nodes. CreateAsset spawns an object, configures its node,
 * builds a model from it, registers it, announces it and syncs the node. DeleteAsset unregisters
 * the model before deleting its node.
 */
using FendaTo.Framework;
using DraraVel;
using System.Collections.Generic;

public class DynamicAsset<T> where T : DynamicAssetModel, new()
{
	protected DynamicAsset() { }
	~DynamicAsset() { }

	/// <summary>
	/// Static fields are separate for each closed generic type, so every T has its own registry.
	/// </summary>
	protected static Dictionary<string, T> DynamicAssets = new Dictionary<string, T>();

	public static List<T> GetAssets()
	{
		return new List<T>(DynamicAssets.Values);
	}

	public static void AddAsset(T assetModel)
	{
		// Dictionary.Add throws if the id is already registered.
		DynamicAssets.Add(assetModel.id, assetModel);
	}

	public static void RemoveAsset(T assetModel)
	{
		DynamicAssets.Remove(assetModel.id);
	}

	public static void RemoveAllAssets()
	{
		DynamicAssets.Clear();
	}

	public static T GetByID(string id)
	{
		if (DynamicAssets.ContainsKey(id))
		{
			return DynamicAssets[id];
		}

		return null;
	}

	public static void ReplaceAsset(T model)
	{
		// Only swaps the model for an id that is already registered; unknown ids are ignored.
		if (DynamicAssets.ContainsKey(model.id))
		{
			DynamicAssets.Remove(model.id);
			DynamicAssets[model.id] = model;
		}
	}

	protected static T CreateAsset(string assetName, string assetType, bool propertiesAccessable = true)
	{
		var obj = FurnishingFactory.Instance.CreateDynamicAsset("");

		if (obj.TryGetComponent(out BaseNodeController node))
		{
			node.PropertiesAccessable = propertiesAccessable;
			node.ObjectType = assetType;
			node.BaseName = assetName;

			var asset = new T { name = node.BaseName, id = node.UniqueId, AssetType = assetType, node = node };

			DynamicAssets.Add(asset.id, asset);

			Context.BasicContext.SendMessage("DynamicAssetCreated", assetType, asset);
			node.UpdateSyncData(true);
			return asset;
		}
		// Returns null, registering nothing, when the object has no BaseNodeController.
		return null;
	}

	protected static void DeleteAsset(T assetModel)
	{
		var node = assetModel.node;

		RemoveAsset(assetModel);
		node.DeleteNode();
	}
}
