/*
 * Holds the container for cost rows and shows the total as currency in the current culture.
 */
using Bubbles.Helpers;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DesignBoardTotalCosts : MonoBehaviour
{

    [SerializeField] private Transform Container;
    [SerializeField] private TextMeshProUGUI TotalPrice;

    public Transform GetContainer() => Container;

    public void SetTotalPrice(float total)
    {
        // C2 gives two decimals and the culture's currency symbol, e.g. 1234.5 shows as $1,234.50
        // under en-US.
        TotalPrice.text = total.ToString("C2", CultureInfo.CurrentCulture);
    }
}
