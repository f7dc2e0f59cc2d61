/*
 * Fills one floor budget row from a node: its title, its budget as currency text, and a colour for
 * the budget label.
 */
using UnityEngine;
using TMPro;

public class FloorBudget : MonoBehaviour
{
    public TextMeshProUGUI TMPName;
    public TMP_InputField InputBudget;
    public TextMeshProUGUI TMPBudget;

    public void Init(RestIntegration.NodeModel floorNode, Color color)
    {
        TMPName.text = floorNode.Title;
        // C0 formats as currency in the current culture with no decimal places.
        InputBudget.text = floorNode.Budget.ToString("C0");
        TMPBudget.color = color;
    }
}
