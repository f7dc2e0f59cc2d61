using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KeyboardSlideUp : MonoBehaviour
{
    /// <summary>
    /// The distance is read from the screen height when the component starts.
    /// </summary>
    private float slideDistance;
    private RectTransform rectTransform;

    private void Start()
    {
        slideDistance = Screen.height * .746f;
        rectTransform = GetComponent<RectTransform>();
    }

    public void SlideUp(bool up)
    {
        StartCoroutine(Slide());
    }

    IEnumerator Slide()
    {
        yield return new WaitForSeconds(0.2f);
        float t = 0.0f;
        while(t < 1)
        {
            // One pass takes about 0.8 seconds at a timeScale of 1, after the initial 0.2 second
            // wait.
            t += Time.deltaTime * (Time.timeScale / 0.8f);
            yield return null;
        }
    }
}
