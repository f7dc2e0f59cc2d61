/*
 * Sizes the attached BoxCollider2D once at Start to match its RectTransform's width and height.
 */
using UnityEngine;

public class ColliderSizeHelper : MonoBehaviour
{
    void Start()
    {
        var collider = GetComponent<BoxCollider2D>();

        var rect = gameObject.GetComponent<RectTransform>().rect;
        collider.size = new Vector2(rect.width, rect.height);
    }
}
