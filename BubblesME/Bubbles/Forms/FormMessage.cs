/*
 * Shows one line of form feedback, made of an icon and a localized text, styled by one of four
 * message kinds. SetFormMessage does the work for every caller: it stores the kind, sends the text
 * through TextLocalizer, then picks the sprite and the color shared by icon and text.
 * ShowPredefined turns each canned case into fixed English text with a VALID or ERROR kind, then
 * reveals the object. OnValidate runs the same path in the editor so the inspector preview follows
 * the serialized Message and MessageType. Show, Hide and Toggle only change active state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles.Forms
{
    public class FormMessage : MonoBehaviour
    {
        /// <summary>
        /// NONE and INFO both use the info sprite; they differ only in color, DefaultColor versus
        /// InfoColor.
        /// </summary>
        public enum FormMessageType
        {
            NONE,
            VALID,
            ERROR,
            INFO
        }
        /// <summary>
        /// The ERROR_ names describe the failed check, so ERROR_PASSWORDS_MATCH shows "Passwords
        /// don't match" and ERROR_PASSWORD_REQUIREMENTS_MET shows that requirements are not met.
        /// </summary>
        public enum FormMessagePredefinedType
        {
            VALID_PASSWORD_REQUIREMENTS_MET,
            VALID_PASSWORDS_MATCH,
            VALID_PASSWORD_NEW_UPDATED,
            ERROR_EMAIL_DUPLICATES,
            ERROR_EMAIL_IDENTICAL,
            ERROR_PASSWORD_CURRENT_INVALID,
            ERROR_PASSWORD_INCORRECT,
            ERROR_PASSWORD_REQUIREMENTS_MET,
            ERROR_PASSWORDS_MATCH,
            ERROR_MISSING_REQUIRED_FIELDS,
            ERROR_PASSWORD_NEW_NOT_UPDATED,
            FORGOT_PASSWORD_EMAIL_SENT_SUCCESS,
            FORGOT_PASSWORD_EMAIL_SENT_FAIL
        }


        [Header("CORE")]
        [SerializeField] private FormMessageType MessageType;
        /// <summary>
        /// Read only by OnValidate; messages set through ShowPredefined do not write it back here.
        /// </summary>
        [SerializeField] private string Message;

        [Header("ICONS")]
        [SerializeField] private Image Icon;
        [Space]
        [SerializeField] private Sprite IconValid;
        [SerializeField] private Sprite IconError;
        [SerializeField] private Sprite IconInfo;
        [SerializeField] private RectTransform IconRectTransform;

        [Header("MESSAGE")]
        [SerializeField] private TextMeshProUGUI MessageField;

        [Header("COLORS")]
        [SerializeField] private Color DefaultColor;
        [SerializeField] private Color ValidColor;
        [SerializeField] private Color ErrorColor;
        [SerializeField] private Color InfoColor;

        #region Editor

        /// <summary>
        /// Unity calls this in the editor when a serialized value changes. Every case passes the
        /// current MessageType unchanged, so the switch only re-applies the existing kind with the
        /// new text.
        /// </summary>
        void OnValidate()
        {
            // Only an exactly empty string takes the placeholder path; the placeholder still goes
            // through the localizer.
            if(Message == "")
            {
                SetFormMessage("<message.log>", MessageType);
                return;
            }

            switch (MessageType)
            {
                case FormMessageType.NONE:
                    SetFormMessage(Message, FormMessageType.NONE);
                    break;

                case FormMessageType.VALID:
                    SetFormMessage(Message, FormMessageType.VALID);
                    break;

                case FormMessageType.ERROR:
                    SetFormMessage(Message, FormMessageType.ERROR);
                    break;

                case FormMessageType.INFO:
                    SetFormMessage(Message, FormMessageType.INFO);
                    break;

                default:
                    break;
            }
        }

        #endregion

        /// <summary>
        /// The kind is stored before the switch because the switch reads the field, not the
        /// parameter. The chained assignments give icon and text the same color. An enum value
        /// outside the four cases still updates the text but leaves sprite and colors as they were.
        /// </summary>
        void SetFormMessage(string message, FormMessageType messageType)
        {
            MessageType = messageType;
            MessageField.text = DraraVel.L10N.TextLocalizer.LocalizeString(message);

            switch (MessageType)
            {
                case FormMessageType.NONE:
                    Icon.sprite = IconInfo;
                    Icon.color = MessageField.color = DefaultColor;
                    break;
                case FormMessageType.VALID:
                    Icon.sprite = IconValid;
                    Icon.color = MessageField.color = ValidColor;
                    break;

                case FormMessageType.ERROR:
                    Icon.sprite = IconError;
                    Icon.color = MessageField.color = ErrorColor;
                    break;

                case FormMessageType.INFO:
                    Icon.sprite = IconInfo;
                    Icon.color = MessageField.color = InfoColor;
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// Icon and text children are re-enabled before the object flips, so turning the message on
        /// never shows an empty frame; when turning it off they stay enabled for the next show.
        /// </summary>
        public void Toggle()
        {
            if (!Icon.gameObject.activeSelf)
            {
                Icon.gameObject.SetActive(true);
            }
            if (!MessageField.gameObject.activeSelf)
            {
                MessageField.gameObject.SetActive(true);
            }
            gameObject.SetActive(!gameObject.activeSelf);
        }

        /// <summary>
        /// Same child restore as Toggle, but always ends active.
        /// </summary>
        public void Show()
        {
            if (!Icon.gameObject.activeSelf)
            {
                Icon.gameObject.SetActive(true);
            }
            if (!MessageField.gameObject.activeSelf)
            {
                MessageField.gameObject.SetActive(true);
            }
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The fixed English strings act as keys for the localizer inside SetFormMessage. An
        /// unlisted value writes nothing, yet Show still runs and reveals whatever text was there
        /// last.
        /// </summary>
        public void ShowPredefined(FormMessagePredefinedType predefinedType)
        {
            switch (predefinedType)
            {
                case FormMessagePredefinedType.VALID_PASSWORD_REQUIREMENTS_MET:
                    SetFormMessage("Password meets requirements.", FormMessageType.VALID);
                    break;

                case FormMessagePredefinedType.VALID_PASSWORDS_MATCH:
                    SetFormMessage("Passwords match", FormMessageType.VALID);
                    break;

                case FormMessagePredefinedType.VALID_PASSWORD_NEW_UPDATED:
                    SetFormMessage("Password updated.", FormMessageType.VALID);
                    break;

                case FormMessagePredefinedType.ERROR_EMAIL_DUPLICATES:
                    SetFormMessage("A Bubbles account with that email address already exists.", FormMessageType.ERROR);
                    break;

                case FormMessagePredefinedType.ERROR_EMAIL_IDENTICAL:
                    SetFormMessage("The new email entered needs to be different that the current email.", FormMessageType.ERROR);
                    break;

                case FormMessagePredefinedType.ERROR_PASSWORD_INCORRECT:
                    SetFormMessage("Password is incorrect.", FormMessageType.ERROR);
                    break;

                case FormMessagePredefinedType.ERROR_PASSWORD_CURRENT_INVALID:
                    SetFormMessage("Invalid Current Password.", FormMessageType.ERROR);
                    break;

                case FormMessagePredefinedType.ERROR_MISSING_REQUIRED_FIELDS:
                    SetFormMessage("Please fill out all required fields before closing the window.", FormMessageType.ERROR);
                    break;

                case FormMessagePredefinedType.ERROR_PASSWORDS_MATCH:
                    SetFormMessage("Passwords don't match", FormMessageType.ERROR);
                    break;

                case FormMessagePredefinedType.ERROR_PASSWORD_REQUIREMENTS_MET:
                    SetFormMessage("Password does not meet requirements.", FormMessageType.ERROR);
                    break;

                case FormMessagePredefinedType.ERROR_PASSWORD_NEW_NOT_UPDATED:
                    SetFormMessage("Password update failed.", FormMessageType.ERROR);
                    break;

                case FormMessagePredefinedType.FORGOT_PASSWORD_EMAIL_SENT_SUCCESS:
                    SetFormMessage("Reset password instructions have been sent to your email address.", FormMessageType.VALID);
                    break;

                case FormMessagePredefinedType.FORGOT_PASSWORD_EMAIL_SENT_FAIL:
                    SetFormMessage("We could not find an account with that email address.", FormMessageType.ERROR);
                    break;

                default:
                    break;
            }

            Show();
        }

        /// <summary>
        /// Uses the object's own active flag, so it reports true even while a parent object is
        /// inactive.
        /// </summary>
        public bool IsVisible()
        {
            return this.gameObject.activeSelf;
        }
    }
}
