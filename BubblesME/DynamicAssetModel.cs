/*
 * Holds an asset's name, id, type and node. == and != compare by id, while Equals and GetHashCode
 * keep reference identity.
 */
using FendaTo.Framework;
using UnityEngine;


public class DynamicAssetModel
{
	public string name = "";
	public string id = "";
	public string AssetType = "";
	public BaseNodeController node;

	public virtual T GetModel<T>() where T : DynamicAssetModel
	{
		return this as T;
	}

	public static bool operator ==(DynamicAssetModel a, DynamicAssetModel b)
	{
		// Two nulls are equal and one null is not, so distinct instances with the same id are ==
		// but not Equals.
		if (ReferenceEquals(a, null) && ReferenceEquals(b, null)) return true;
		if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
		return a.id == b.id;
	}

	public static bool operator !=(DynamicAssetModel a, DynamicAssetModel b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return ReferenceEquals(this, obj);
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}
}
