/*
 * Formats digits typed into a TextMeshPro input field as a phone number of the shape (ddd)
 * ddd-dddd. Validate rejects non-digits, checks how long the text already is, and appends the new
 * digit along with any bracket, space or hyphen that belongs at that length. It also moves the
 * caret past what it added. It edits the text itself and returns (char)0, so the input field has
 * nothing left to insert.
 */
using UnityEngine;
using TMPro;

namespace TMPro
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "InputValidator - Phone Numbers.asset", menuName = "TextMeshPro/Input Validators/Phone Numbers")]
    public class TMP_PhoneNumberValidator : TMP_InputValidator
    {

        // Custom text input validation function
        public override char Validate(ref string text, ref int pos, char ch)
        {
            Debug.Log(string.Format("[P_VALIDATE] Trying to validate {0} - pos {1} - ch {2}", text, pos, ch));

            // Only '0' through '9' pass; any other character leaves text and pos unchanged.
            if (ch < '0' || ch > '9') return (char)0;
            int count = text.Length;
            Debug.Log(string.Format("[P_VALIDATE] text length {0}", count));

            // The loop makes one pass per existing character plus one more, and appends only when
            // i equals the current length, so each call adds at most one chunk. pos is overwritten
            // on every pass and keeps the value from the last case that matched. At 14 characters
            // no case matches the final pass, so further digits add nothing and pos stays at 14.
            for (int i = 0; i < count + 1; i++)
            {
                switch (i)
                {
                    // Typing 5 ten times into empty text goes through these steps: length 0 gives
                    // "(5", length 3 gives "(555) ", length 8 gives "(555) 555-", and length 13
                    // gives "(555) 555-5555" with pos 14.
                    case 0:
                        if(i == count) text += "(" + ch;
                        pos = 2;
                        break;
                    case 1:
                        if(i == count) text += ch;
                        pos = 2;
                        break;
                    case 2:
                        if (i == count) text += ch;
                        pos = 3;
                        break;
                    case 3:
                        if (i == count) text += ch + ") ";
                        pos = 6;
                        break;
                    // Lengths 4, 5 and 9 mean the separator after a group is missing or
                    // incomplete, so the separator is written before the digit.
                    case 4:
                        if (i == count) text += ") " + ch;
                        pos = 7;
                        break;
                    case 5:
                        if (i == count) text += " " + ch;
                        pos = 7;
                        break;
                    case 6:
                        if (i == count) text += ch;
                        pos = 7;
                        break;
                    case 7:
                        if (i == count) text += ch;
                        pos = 8;
                        break;
                    case 8:
                        if (i == count) text += ch + "-";
                        pos = 10;
                        break;
                    case 9:     
                        if (i == count) text += "-" + ch;
                        pos = 11;
                        break;
                    case 10:
                        if (i == count) text += ch;
                        pos = 11;
                        break;
                    case 11:
                        if (i == count) text += ch;
                        pos = 12;
                        break;
                    case 12:
                        if (i == count) text += ch;
                        pos = 13;
                        break;
                    case 13:
                        if (i == count) text += ch;
                        pos = 14;
                        break;
                }

                Debug.Log(string.Format("[P_VALIDATE] case: [{0}] text: [{1}] pos: [{2}]", i, text, pos)); 
            }

            return (char)0;
        }
    }
}
