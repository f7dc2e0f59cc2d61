/*
 * Renders one measurement as a two-point line with a text label at its midpoint, giving the length
 * in feet and inches or in metres. It creates its LineRenderer and TextMeshPro on demand when none
 * is assigned.
 */
using TMPro;
using UnityEngine;
using Bubbles_ME_UI;

public class MeasuringLine : MonoBehaviour
{
	#region Variables

	float InchesScale = 39.37008f;

	[SerializeField]
	private LineRenderer LocalLine = null;

	[SerializeField]
	private TextMeshPro LocalTextMesurement = null;

	#endregion

	#region Properties

	public LineRenderer Line
	{
		get
		{
			if (LocalLine == null) { LocalLine = gameObject.AddComponent<LineRenderer>(); }

			return LocalLine;
		}
	}


	public TextMeshPro TextMesurement
	{
		get
		{
			if (LocalTextMesurement == null) { LocalTextMesurement = gameObject.AddComponent<TextMeshPro>(); }

			return LocalTextMesurement;
		}
	}

	private bool IsVisible;

	#endregion

	public void Show(Vector3 startPosition, Vector3 endPosition, Vector3 offset)
	{
		Line.positionCount = 2;

		Line.SetPositions(new Vector3[2] { startPosition, endPosition });

		TextMesurement.gameObject.SetActive(true);

		TextMesurement.transform.position = (endPosition - startPosition) / 2 + startPosition;

		Vector3 vect = TextMesurement.transform.position + offset;
		vect.y += 0.25f;

		TextMesurement.transform.position = vect;

		if (UIManager.IsInches)
		{

			// Converts metres to inches, then splits the result into whole feet and truncated
			// remaining inches: 1.5 m is 59.06 in, which shows as 4'11".
			var distance = Vector3.Distance(endPosition, startPosition) * InchesScale;
			int feet = (int)(distance / 12.00f);
			int inches = (int)(distance - (feet * 12.00f));

			TextMesurement.text = string.Format("{0}\'{1}\"", feet, inches);
		}
		else
		{

			// The length is rounded to three decimals, so 1.23456 shows as 1.235m.
			TextMesurement.text = System.Math.Round(Vector3.Distance(endPosition, startPosition), 3).ToString() + "m";
		}

		Show(true);
	}

	/// <summary>
	/// Sets the active state of the GameObjects that hold the label and the line.
	/// </summary>
	public void Show(bool isVisible = true)
	{
		IsVisible = isVisible;

		TextMesurement.gameObject.SetActive(IsVisible);
		Line.gameObject.SetActive(IsVisible);
	}

	void Awake()
	{

	}

	void Start()
	{
		Line.widthMultiplier = 0.04f;
	}
}
