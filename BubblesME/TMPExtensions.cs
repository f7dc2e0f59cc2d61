/*
 * Extension methods that wrap TextMeshPro text in a translucent highlight or strip the tags back
 * out.
 */
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public static class TMPExtensions
{
	public static string Mark(this TMP_Text component, string text, Color bgColor)
	{
		// strip any predefined rich text tags
		text = Regex.Replace(text, "<[^>]+>|&nbsp;", string.Empty).Trim();
		// Alpha is forced to 0.37 whatever the given color, so the highlight always stays
		// translucent.
		bgColor.a = 0.37f;
		return "<mark=#" + ColorUtility.ToHtmlStringRGBA(bgColor) + ">" + text + "</mark>";
	}
	
	public static void UnMark(this TMP_Text component, string text = "")
	{
		// With no text given, the component's own text is cleaned and written back.
		if (string.IsNullOrEmpty(text)) text = component.text;
		// strip any predefined rich text tags
		text = Regex.Replace(text, "<[^>]+>|&nbsp;", string.Empty).Trim();

		component.text = text;
	}
}
