/*
 * Fades a shared material by the object's x tilt: alpha is opacityAmount plus one hundredth of the
 * angle, e.g. 0.6 + 20 × 0.01 = 0.8, and becomes 1 above fullOpacityAngle.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UIElements;


using DG.Tweening;

public class SetShaderAlpha : MonoBehaviour
{
    public GameObject shaderPrefab;

    // Parameters
    [SerializeField]
    private int fullOpacityAngle = 30;

    [SerializeField]
    private float opacityAmount = .6f;


    void Update()
    {
        // localEulerAngles.x runs from 0 to 360, so a slight negative tilt reads near 360 and
        // gives full opacity.
        float amount = opacityAmount + (transform.localEulerAngles.x * .01f);


        if(fullOpacityAngle < transform.localEulerAngles.x)
        {
            // sharedMaterial changes every renderer that uses this material.
            shaderPrefab.GetComponent<Renderer>().sharedMaterial.SetFloat("_Alpha", 1f);
        }
        else
        {
            shaderPrefab.GetComponent<Renderer>().sharedMaterial.SetFloat("_Alpha", amount);
        }
        
        
        return;

    }
}
