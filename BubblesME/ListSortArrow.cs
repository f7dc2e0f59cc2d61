using RestIntegration;
using UnityEngine;
using static DraraVel.Eventing.ODD_EventManager;

/// <summary>
/// Rotates the arrow graphic for one sort column whenever a SortTypeSet message names that column.
/// </summary>
public class ListSortArrow : MyMonoBehaviour
{
  [SerializeField] private GameObject graphic;
  [SerializeField] private ComparisionInfo.Types type;

  private void Start()
  {
    aja.AddMessageListener(SortTypeSet, "SortTypeSet");
  }

  private void SortTypeSet(string eventFilter, object[] p)
  {
    // The first parameter must be a ComparisionInfo, or the cast throws.
    ComparisionInfo info = (ComparisionInfo)p[0];
    if (info.type == type)
    {
      Vector3 q = graphic.transform.eulerAngles;
      if (info.isAsc)
      {
        // These values are Euler degrees about the z axis, so the result is a simple 180 or 0
        // degree turn.
        q.z = 180;
      }
      else
      {
        q.z = 0;
      }
      graphic.transform.eulerAngles = q;
    }
  }
}
