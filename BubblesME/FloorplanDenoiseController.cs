/*
 * Applies a broadcast floorplan denoise value to this renderer's material as an auto-level
 * strength. While the component is enabled, a message listener reads the first message parameter
 * as a float and passes it to SetAutoLevelStrength, which clamps it to 0–1 and writes it to the
 * material instance taken in Start.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class FloorplanDenoiseController : MyMonoBehaviour
{
    [SerializeField]
    private Renderer _renderer;
    
    private static readonly int AUTO_LEVEL_STRENGTH_ID = Shader.PropertyToID("_AutoLevelStrength");
    private const string AUTO_LEVEL_PROPERTY = "_AutoLevelStrength";
    private Material _materialInstance;
    private const string MESSAGE_LISTENER_EVENT = "AssetFloorplanDenoiseChanged";
    
    private void Start()
    {
        // Renderer.material gives this renderer its own material copy, so later changes do not
        // reach other renderers that use the shared asset.
        _materialInstance = _renderer.material;
    }
    
    private void OnEnable()
    {
        aja.AddMessageListener(OnFloorplanDenoiseValueChanged, MESSAGE_LISTENER_EVENT);
    }
    
    private void OnDisable()
    {
        aja.RemoveMessageListener(OnFloorplanDenoiseValueChanged, MESSAGE_LISTENER_EVENT);
    }
    
    private void OnFloorplanDenoiseValueChanged(string eventFilter, object[] p)
    {
        float value = aja.ParseParam<float>(p, 0);
        SetAutoLevelStrength(value);
    }

    public void SetAutoLevelStrength(float value)
    {
        // Values are clamped to the 0–1 range, so 1.4 becomes 1 and -0.2 becomes 0.
        float clampedValue = Mathf.Clamp01(value);
        _materialInstance.SetFloat(AUTO_LEVEL_STRENGTH_ID, clampedValue);
    }
}
