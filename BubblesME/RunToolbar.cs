/*
 * Empty Start and Update hooks; the component carries no behaviour.
 */
using UnityEngine;

public class RunToolbar : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
