/*
 * Registers its serialized surface data with StackingControls on Awake.
 */
using UnityEngine;
public class SurfaceDataMono : MonoBehaviour
{
    [SerializeField] SurfaceData data;
    void Awake() => StackingControls.Init(data);

}
