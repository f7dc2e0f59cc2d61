/*
 * Shows a price as a two-decimal currency string; Init and SetTotal do the same.
 */
using TMPro;
using UnityEngine;

public class ProjectedTotal : MonoBehaviour
{
    public TextMeshProUGUI TMPTotal;

    public void Init(float price)
    {
        SetTotal(price);
    }

    public void SetTotal(float price)
    {
        TMPTotal.text = price.ToString("C2");
    }
}
