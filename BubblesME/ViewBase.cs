using Bubbles;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Doozy.Runtime.UIManager.Containers;
using Doozy.Runtime.UIManager.Animators;
using DG.Tweening;

/// <summary>
/// Another core part of our standardized popup system.
/// This components applies to the UI prefabs that populate
/// our game (IOS, Android, Desktop), and serves
/// as a common ancestor between all three.
/// </summary> 
[RequireComponent(typeof(UIView))]
[RequireComponent(typeof(UIContainerUIAnimator))]
public class ViewBase : MonoBehaviour
{
}
