/*
 * Keeps this canvas's GameObject alive across scene loads when DontDestroyOnLoad is set.
 */
using UnityEngine;

public class BaseCanvas : MonoBehaviour
{
    public string CanvasName;
    public bool DontDestroyOnLoad;

    void Awake()
    {
        if (DontDestroyOnLoad)
        {
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
        }
    }

}
