/*
 * Keeps an object's index, tag and name from Init; OnClick joins the tag and name into a
 * comma-separated string.
 */
using DraraVel;


public class DeleteObject : MyMonoBehaviour
{
    int ObjectIndex;
    string ObjectTag;
    string ObjectName;

    public override void Awake()
    {
        base.Awake();
    }

    public void Init(int index, string tag, string name)
    {
        ObjectIndex = index;
        ObjectTag = tag;
        ObjectName = name;
    }

    public void OnClick()
    {
        string data = ObjectTag + "," + ObjectName;
    }
}
