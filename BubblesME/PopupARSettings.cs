/*
 * Keeps the AR measuring unit in a preference and in step with toggles named after units. Start
 * turns on the toggle whose GameObject name equals the saved value; SetUnit saves a newly selected
 * toggle's name and passes the matching MeasureUnit to UIController.
 */
using ARMeasure;
using Doozy.Runtime.UIManager.Components;
using DraraVel;
using UnityEngine;

public class PopupARSettings : MonoBehaviour
{
	public UIToggle[] Unit;

	private void Start()
	{
		var unit = Bubbles.Prefs.GetStringPref("Bubbles_AR_Settings_Unit");
		// With no saved value the toggles stay as authored.
		if (unit != Bubbles.Prefs.Default)
			foreach (var toggle in Unit)
			{
				var name = toggle.gameObject.name;
				toggle.isOn = name == unit;
			}
	}

	/// <summary>
	///     Changes the unit of length displayed in the AR interface.
	/// </summary>
	/// <param name="toggle">A reference to the UIToggle which triggered the message.</param>
	public void SetUnit(UIToggle toggle)
	{
		// Only the toggle turning on acts.
		if (toggle.isOn)
		{
			Debug.Log("Unit: " + toggle.gameObject.name);

			Bubbles.Prefs.SetStringPref("Bubbles_AR_Settings_Unit", toggle.gameObject.name);
			
			// Unknown names fall back to feet; "Inch", for example, maps to IN.
			MeasureUnit unit = MeasureUnit.FT;
			
			switch (toggle.gameObject.name)
			{
				case "CM":
					unit = MeasureUnit.CM;
					break;
				case "M":
					unit = MeasureUnit.M;
					break;
				case "Inch":
					unit = MeasureUnit.IN;
					break;
				case "Feet":
					unit = MeasureUnit.FT;
					break;
				case "Yards":
					unit = MeasureUnit.YD;
					break;
			}
			UIController.Instance.selectUnitMode(null, unit);
		}
	}
	
	public void PopupHide()
	{
		Context.BasicContext.SendMessage("HidePopup");
	}
}
