/*
 * Hides or shows this GameObject when its configured message arrives: a true first parameter
 * deactivates it, false activates it.
 */
using Bubbles;
using DraraVel.Eventing;
using UnityEngine;

public class DisableOnState : MyMonoBehaviour
{
    [SerializeField] private string message;
    
    private void Start()
    {
        aja.AddMessageListener(OnSetMessage,message);
    }

    public void OnSetMessage(string messageName, params object[] p)
    {
        // A message with no parameters leaves the object as it is.
        if(p.Length == 0) return;
        gameObject.SetActive(!(bool)p[0]);
    }
}
