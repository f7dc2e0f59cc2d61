using UnityEngine;

/// <summary>
/// Does nothing at present: both Unity callbacks are empty.
/// </summary>
public class YearCombo : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
}
