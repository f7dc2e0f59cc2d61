/*
 * A MonoBehaviour holding a serialized reference to an arrow object.
 */
using UnityEngine;

public class WallHeightArrow : MyMonoBehaviour
{
    [SerializeField]
    private GameObject Arrow;

    public override void Awake()
    {
        base.Awake();

    }

    public void ShowArrow()
    {
    }
}
