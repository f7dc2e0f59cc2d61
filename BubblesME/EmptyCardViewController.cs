/*
 * Shows or hides the empty-card-view label, which starts hidden, and switches its subtitle between
 * floor and project wording, driven by the CardViewIsEmpty and CardViewEmptyTextUpdate messages.
 */
using DraraVel.Eventing;
using TMPro;
using UnityEngine;

public class EmptyCardViewController : MyMonoBehaviour
{
    [SerializeField] private GameObject EmptyLabelTextObject;
    [SerializeField] private TextMeshProUGUI EmptyLabelSubtitleText;
    
    // Start is called before the first frame update
    void Start()
    {
        AddMessageListener(ToggleEmptyLabel, "CardViewIsEmpty");
        AddMessageListener(ChangeEmptyLabelSubtitleText, "CardViewEmptyTextUpdate");
        EmptyLabelTextObject.SetActive(false);
    }

    private void ToggleEmptyLabel(string eventFilter, params object[] p)
    {
        // The first parameter must be a bool; true shows the label, so AddCard in CardView sending
        // false hides it.
        bool isCardViewEmpty = (bool) p[0];
        EmptyLabelTextObject.SetActive(isCardViewEmpty);
    }
    
    private void ChangeEmptyLabelSubtitleText(string eventFilter, params object[] p)
    {
        // The first parameter must be a bool: true selects the floors wording and false the
        // projects wording; with no subtitle reference, nothing changes.
        bool isFolderView = (bool) p[0];
        
        if (EmptyLabelSubtitleText != null)
        {
            if (isFolderView)
            {
                EmptyLabelSubtitleText.text = "Floors you create or that are shared with you will show up here.";
            }
            else
            {
                EmptyLabelSubtitleText.text = "Projects you create or that are shared with you will show up here.";
            }
        }
    }
}
