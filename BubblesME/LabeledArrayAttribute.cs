/*
 * Inspector attribute that carries labels for array elements, given directly or taken from an enum
 * type's member names.
 */
using UnityEngine;

public class LabeledArrayAttribute : PropertyAttribute
{
    public readonly string[] names;

    public LabeledArrayAttribute(string[] names)
    {
        this.names = names;
    }

    public LabeledArrayAttribute(System.Type enumType)
    {
        this.names = System.Enum.GetNames(enumType);
    }
}
