using System.Threading.Tasks;
using DraraVel.Eventing;
using DraraVel.Network;
using RestIntegration;
using RestService;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// THIS IS THE MESSAGE BOX SCRIPT THAT IS ATTACHED TO THE 'MESSAGE BOX PREFAB'
public class ChatMessage : MyMonoBehaviour
{
    [SerializeField] private RectTransform RectTransform;
    [SerializeField] private GameObject Frame;
    [SerializeField] private Image UserImage;
    [SerializeField] private TextMeshProUGUI UserInitial;
    [SerializeField] private GameObject FullDate;
    [SerializeField] private GameObject ShortDate;
    [SerializeField] private TextMeshProUGUI TMP_UserName;
    [SerializeField] private TextMeshProUGUI TMP_FullDate;
    [SerializeField] private TextMeshProUGUI TMP_Time;
    [SerializeField] private TextMeshProUGUI Message;
    [SerializeField] private eImagePurpose ImagePurpose;
    [SerializeField] private string UuId;
    [SerializeField] private string ParentUuId;
    [SerializeField] private string ChildUuId;

    private int Id = 0;
    private UserEntity LocalUser;
    private string UserName;
    private bool ShowShortDate = false;
    private float TopBound;
    private float BottomBound;

    // I N I T //
    private void Start()
    {
        DraraVel.Eventing.ODD_EventManager.Instance.AddMessageListener(OnDateUpdate
            , "ChatOnDateChange"
            , ""
            , "");
    }

    public async Task Init(int id, UserEntity localUser, MessagePayloadEntity payloadModel, float top, float bottom, string parentUuId)
    {
        Id = id;
        UuId = payloadModel.id;
        TopBound = top;
        BottomBound = bottom;
        ParentUuId = parentUuId;

        LocalUser = localUser;
        
        var dateTime = Encode.ParseTimeStamp(payloadModel.timeStamp);

        // "5 Mar 2022, 8:48 AM"
        string FullDateString = dateTime.ToString("d MMM yyyy, h:mm tt");
        // "8:48 AM"
        string ShortDateString = dateTime.ToString("h:mm tt");

        TMP_UserName.text = "";

        TMP_FullDate.text = FullDateString;
        TMP_Time.text= ShortDateString;
        Message.text = payloadModel.message;

        ShowShortDate = Bubbles.Prefs.GetBoolPref("NORMETO_ChatShortDate", false);
        FullDate.SetActive(!ShowShortDate);
        ShortDate.SetActive(ShowShortDate);

        UserEntity user = UserData.GetRemoteUser(payloadModel.userId);
        UserName = user.given_name + " " + user.family_name;
        TMP_UserName.text = UserName;
        if (user.image == null || string.IsNullOrEmpty(user.image.id))
        {
            SetBackgroundColor(user.backgroundColor);
        }
        else
        {
            UpdateRemoteSprite(user.image.id);
        }
    }

    public void SetChildUuId(string uuId)
    {
        ChildUuId = uuId;
    }

    // U P D A T E //
    public void UpdateRemoteSprite(string imageUuId)
    {
        if (!string.IsNullOrEmpty(imageUuId))
        {
            Sprite sprite = TextureManager.Read(imageUuId);
            if (sprite == null)
                return;
#if DEVELOPMENT

            Debug.Log("<color=yello>Remote Chat Image Id:[<color=green>" + imageUuId + "</color>] - Texture Manager Reponse </color>");

#endif
            UserImage.sprite = sprite;
            UserImage.gameObject.SetActive(true);
            UserInitial.gameObject.SetActive(false);
            Frame.SetActive(true);
        }
    }

    private void SetBackgroundColor(string color)
    {
        if (!string.IsNullOrEmpty(color))
        {
            var MorphicChatColorVector = ColoredStringHelper.ParseHexToRGB(color);
            UserImage.color = new Color(MorphicChatColorVector.x, MorphicChatColorVector.y, MorphicChatColorVector.z);

            float total = UserImage.color.r + UserImage.color.g + UserImage.color.b;
            UserInitial.text = UserName.Substring(0, 1).ToUpper();
            UserInitial.color = Encode.GetTextColor(total);
        }
        else
        {
            UserInitial.text = UserName.Substring(0, 1).ToUpper();
            UserInitial.color = Color.black;
        }

        UserImage.gameObject.SetActive(true);
        UserInitial.gameObject.SetActive(true);
        Frame.SetActive(true);
    }

    // E V E N T //
    public void OnDateUpdate(string filter, object[] p)
    {
        ShowShortDate = ParseParam<bool>(p, 0);
        FullDate.SetActive(!ShowShortDate);
        ShortDate.SetActive(ShowShortDate);
    }

    public void OnDateClick(bool show)
    {
        ShowShortDate = show;
        FullDate.SetActive(!ShowShortDate);
        ShortDate.SetActive(ShowShortDate);
        Bubbles.Prefs.SetBoolPref("NORMETO_ChatShortDate", ShowShortDate, false);
        ODD_EventManager.Instance.SendMessage("ChatOnDateChange", "", "", new System.Object[] { ShowShortDate });
    }
}
