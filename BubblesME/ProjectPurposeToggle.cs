/*
 * Pairs a Toggle with a ProjectPurpose; Awake caches the required Toggle so other scripts can read
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using RestIntegration;
[RequireComponent(typeof(Toggle))]
public class ProjectPurposeToggle : MonoBehaviour
{
    [Header("CORE")]
    public ProjectPurpose purpose;

    [HideInInspector]
    public Toggle toggle;

    private void Awake()
    {
        toggle = GetComponent<Toggle>();
    }
}
