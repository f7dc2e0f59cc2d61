using UnityEngine;

namespace UnityExtensionMethods
{
    public static class UnityExtensionMethods
    {
        /// <summary>
        /// Destroys every child of the transform; they go at the end of the frame, as Destroy does.
        /// </summary>
        public static void DestroyAllChildren(this Transform parent)
        {
            if (parent == null)
            {
                return;
            }

            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                Object.Destroy(parent.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// The first component of type T on the object or, failing that, on the nearest parent that
        /// has one; null when none has.
        /// </summary>
        public static T FindInParents<T>(this GameObject go) where T : Component
        {
            if (go == null)
            {
                return null;
            }

            Transform t = go.transform;
            while (t != null)
            {
                T component = t.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
                t = t.parent;
            }

            return null;
        }
    }
}
