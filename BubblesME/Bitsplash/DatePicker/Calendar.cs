/*
 * Declares an empty internal Calendar class with no members.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bitsplash.DatePicker {
	internal class Calendar {

	}
}
