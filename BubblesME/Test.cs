using UnityEngine;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;

public class Test : MonoBehaviour
{
    public GameObject tipObj;

    // Start is called before the first frame update
    void Start()
    {
        // Without an AnchorPoint in the scene nothing subscribes, so the hint stays visible.
        var anchorPoint = FindObjectOfType<AnchorPoint>();
        if(anchorPoint)
        {
            anchorPoint.trackPlaneEvent += AnchorPoint_TrackPlaneEvent;
        }
    }

    private void AnchorPoint_TrackPlaneEvent()
    {
        tipObj.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
