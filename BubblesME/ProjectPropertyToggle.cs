/*
 * Pairs a Toggle with a ProjectProperty; Awake caches the required Toggle so other scripts can
 * read it.
 */
using UnityEngine;
using UnityEngine.UI;
using RestIntegration;

[RequireComponent(typeof(Toggle))]
public class ProjectPropertyToggle : MonoBehaviour
{
    [Header("CORE")]
    public ProjectProperty property;

    [HideInInspector]
    public Toggle toggle;

    private void Awake()
    {
        toggle = GetComponent<Toggle>();
    }
}
