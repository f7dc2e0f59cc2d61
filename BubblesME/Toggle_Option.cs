using TMPro;
using Doozy.Runtime.UIManager.Components;
using UnityEngine;

public class Toggle_Option : MonoBehaviour
{
    public bool DontUseGameObjectName;   
    public TextMeshProUGUI Title;        
    public UIToggle Toggle;

    public void Awake()
    {
        if (!DontUseGameObjectName)
        {
            // For example, "Option - Red" becomes "Red". A name without that prefix is used as it
            // is.
            var opt = gameObject.name; // name carrying the literal "Option - "
            var newOpt = opt.Replace("Option - ", ""); // keep just the entry name, remove the literal
           Title.text = newOpt; // update the ui
        }
        // Every toggle starts off. An Init call after Awake sets the real state.
        Toggle.isOn = false;
    }

   public void Init(bool isOn)
    {
        Toggle.isOn = isOn;
    }
}
