/*
 * On enable, sizes its RectTransform into a full-height strip anchored to the left or right edge
 * of its parent, two thirds of the parent's shorter side wide, and fits its BoxCollider2D to that
 * rect. Reset makes both components non-editable in the inspector.
 */
using UnityEngine;

public class MenuBarCollider : MonoBehaviour
{
    public enum ScreenQuadrant { Left, Right }

    [SerializeField] private ScreenQuadrant position;

    private void OnEnable()
    {
        // GetComponentInParent checks the parent itself first, so this is the parent's own
        // RectTransform when it has one.
        RectTransform parent = transform.parent.GetComponentInParent<RectTransform>();
        float safeLength = Mathf.Min(parent.rect.width, parent.rect.height);
        float safeWidth = Mathf.Max(parent.rect.width, parent.rect.height);

        RectTransform rt = GetComponent<RectTransform>();
        rt.localScale = new Vector3(1, 1, 1);
        // For a 1080×1920 parent the width is 720. Because the anchors stretch vertically, -100
        // makes the strip 100 units shorter than the parent.
        rt.sizeDelta = new Vector2(2 * safeLength / 3, -100);

        if(position == ScreenQuadrant.Left)
        {
            rt.anchorMin = new Vector2(0, 0);
            rt.anchorMax = new Vector2(0, 1);
        } else
        {
            rt.anchorMin = new Vector2(1, 0);
            rt.anchorMax = new Vector2(1, 1);
        }
        rt.anchoredPosition = new Vector2(0,0);

        BoxCollider2D boxCollider = GetComponent<BoxCollider2D>();
        boxCollider.offset = new Vector2(0,0);
        // The collider matches the rect's final size and has zero offset, so it covers the rect
        // around its pivot.
        boxCollider.size = new Vector2(rt.rect.width, rt.rect.height);
    }

    private void Reset()
    {
        GetComponent<BoxCollider2D>().hideFlags = HideFlags.NotEditable;
        GetComponent<RectTransform>().hideFlags = HideFlags.NotEditable;
    }
}
