using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One star of a rating; child images are background, empty star and full star, in that order.
/// </summary>
public class Star : MonoBehaviour
{
    Image[] Images;

    void Start()
    {

    }

    public void Init(int index, float rating)
    {
        if (Images == null)
            Images = GetComponentsInChildren<Image>();

        foreach (var image in Images)
        {
            image.gameObject.SetActive(false);
        }
        Images[0].gameObject.SetActive(true);   // set img_bg to active

        // Rating 3.7: stars 0–2 full, star 3 empty (3 is not below 3.2), star 4 background only.
        if (index < rating)
        {
            var i = index < rating - 0.5f ? 2 : 1; // index 1 is empty star image, index 2 is full star image
            Images[i].gameObject.SetActive(true);
        }
    }
}
