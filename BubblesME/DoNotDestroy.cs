/*
 * Empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class DoNotDestroy : MonoBehaviour
{
    void Start() { }
    void Update() { }
}
