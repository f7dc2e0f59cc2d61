/*
 * Turns a deep link into a scanned project and user, and renders text as QR code textures. Awake
 * publishes the instance and hooks Application.deepLinkActivated, so each link reaches
 * onDeepLinkActivated, which takes its last path segment, AES-decrypts it with eKey and splits the
 * result on '?' to fill scannedProjectID and scannedUserID. With a signed-in user it goes on to
 * GetProjectAndUserFromQR, which raises the progress popup; otherwise it sends a login message.
 * GetUserImage_TextureManagerResponse later keeps the image, hides that popup and clears the
 * current project node. EncryptString and DecryptString share one scheme, so a token made by the
 * first opens with the second.
 */
using DraraVel;
using RestIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

namespace Common.Manager
{
    public class QRManager : MyMonoBehaviour
    {
        /// <summary>
        /// Its UTF-8 bytes become the AES key in both cipher methods, so it must encode to 16, 24
        /// or 32 bytes or setting Key throws.
        /// </summary>
        public static string eKey = "REPLACE_WITH_32_CHAR_SECRET_KEY_";
        public string deeplinkURL;
        /// <summary>
        /// Both IDs stay -1 until a link's IDs are parsed.
        /// </summary>
        public int scannedProjectID = -1;
        public int scannedUserID = -1;
        public NodeModel CurrentProjectNode;
        /// <summary>
        /// Set to VIEW_PROJECT as soon as both IDs parse, before the sign-in check, so it holds
        /// even when a login is requested instead.
        /// </summary>
        public QRReadIntent fromCameraIntent;
        
       public enum QRReadIntent
        {
            NONE,
            USER_PROFILE,
            VIEW_PROJECT,
            TEMPLATE_PROJECT,
            EDIT_PROJECT,
            
        }
        public enum QRScanIntent
        {
            SHARE_PROJECT,
            ANY
        }
        
        // Scanned Image from QR
        public Texture2D ScannedUserImage;
	
        //When the Deep Link Activates
        public void onDeepLinkActivated(string url)
        {
            // The "==" lands on the last path segment, the part later Base64-decoded; a link
            // ending in '/' leaves just "==" there, which the length check below rejects.
            url = url + "==";
            
            var list = url.Split('/');
            if (list.Length == 0)
                return;
            
            url = list[list.Length - 1];
            // Turns percent-escapes such as %2B back into characters like '+' that Base64 text can
            // contain.
            url = UnityWebRequest.UnEscapeURL(url);
            
            if (url.Length < 20)
                return;

            // Text that is not valid Base64 or does not decrypt with eKey throws here, and this
            // method catches nothing.
            url = DecryptString(eKey, url);
            
            // Keeps the decrypted text, not the link as received.
            deeplinkURL = url;
            
            var parameters = url.Split('?');
            // Needs at least four '?'-separated parts: part 1 is the project ID and part 3 the
            // user ID, so "p?12?u?34" gives project 12 and user 34.
            if (parameters.Length > 3)
            {
                var projectID = parameters[1];
                var userID = parameters[3];
                // A failed project parse sets scannedProjectID to 0 through TryParse and, by
                // short-circuit, leaves scannedUserID as it was.
                if (int.TryParse(projectID, out scannedProjectID) && int.TryParse(userID, out scannedUserID))
                {
                    //perform follow Instructions
                    fromCameraIntent = QRReadIntent.VIEW_PROJECT;
                    
                    // Show Project based on QR scanned
                    if (DesignWithBubblesService.Instance != null && UserData.User != null && !string.IsNullOrEmpty(UserData.User.id))
                    {
                        GetProjectAndUserFromQR();
                    }// Can't get Project unless signed in, so send signin event
                    else
                    {
                        aja.SendMessage("UI_LOGIN_TRY_LOGIN");
                    }

                    print("QR scanned with projectID: " + scannedProjectID + " and UserID: " + scannedUserID);

                }

            }
        }

        public void WebResponse_GetUserImage_Success(UnityWebRequest wr)
        {
	    if (wr.downloadHandler.data != null)
             
            {
	    	var asset = wr.downloadHandler.data.Length != 0;
            }
        }

        /// <summary>
        /// A null texture leaves the previous ScannedUserImage in place; the popup is hidden either
        /// way.
        /// </summary>
        public void GetUserImage_TextureManagerResponse(Texture2D t)
        {
            if (t != null)
                ScannedUserImage = t;
            
            aja.SendMessage("HidePopup");
            
            // This clears UserData's node, not this class's CurrentProjectNode field.
            UserData.CurrentProjectNode = null;
        }

        
        public void GetProjectAndUserFromQR()
        {
            print("Getting a project");

            // Opens the progress popup that GetUserImage_TextureManagerResponse later closes with
            // "HidePopup".
            aja.SendMessage("ShowPopup", "ProgressBar");
	    
	    var path = string.Format("Project,GET,{0}", scannedProjectID);
	    

        }
        

        /// <summary>
        /// Tries to Generate a QRCode texture based on a string and the Dimensions.
        /// The only supported Format at this time is QRCodeFormat
        /// </summary>
        static Color32[] Encode(string textForEncoding, int width, int height)
        {
            var writer = new ZXing.BarcodeWriter
            {
                Format = ZXing.BarcodeFormat.QR_CODE,
                Options = new ZXing.QrCode.QrCodeEncodingOptions
                {
                    Height = height,
                    Width = width
                }
            };
            return writer.Write(textForEncoding);
        }
        
        public static Texture2D generateQR(string text)
        {
            // Every code is 256 × 256; Encode gets the texture's own width and height, so the
            // pixel count matches what SetPixels32 needs.
            var  encoded = new Texture2D (256, 256);
            
            var color32 = Encode(text, encoded.width, encoded.height);
            encoded.SetPixels32(color32);
            // Without Apply the pixels set above are not uploaded for rendering.
            encoded.Apply();
            
            return encoded;
        }
        
        #region Encryption
        //Encrypt a string ( Insert string(text), Insert key  Output encrypted string )
        public static string EncryptString (string key, string plainText)
        {
            // generate static Initialization Vector ( IV )
            byte[] iv = new byte[16];
 
            // Create Aes instance
            using (System.Security.Cryptography.Aes aesAlg = System.Security.Cryptography.Aes.Create())
            {
                // define Key and Initialization Vector
                aesAlg.Key = System.Text.Encoding.UTF8.GetBytes(key);
                // Both methods build the same 16-byte IV, so EncryptString and DecryptString
                // always agree on it.
                aesAlg.IV = iv;
                // Create encryptor, with key and IV
                System.Security.Cryptography.ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                // Create a memory stream
                using (System.IO.MemoryStream msEncrypt = new System.IO.MemoryStream())
                {
                    // Create stream writer, and use the CryptoStream and the encryptor
                    using (System.Security.Cryptography.CryptoStream csEncrypt = new System.Security.Cryptography.CryptoStream(msEncrypt, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        // Disposing the writer also disposes the CryptoStream, which writes the
                        // final padded block; that is why msEncrypt is read only after this block
                        // ends.
                        using (System.IO.StreamWriter swEncrypt = new System.IO.StreamWriter(csEncrypt))
                        {
                            // Write all data
                            swEncrypt.Write(plainText);
                        }
                        // Return the encrypted bytes from memory stream
                        byte[] encryptedByte = msEncrypt.ToArray();
                        return System.Convert.ToBase64String(encryptedByte);
                    }
                }
            }
        }
        
        public static string DecryptString (string key, string cipherText)
        {
            // generate static Initialization Vector ( IV )
            byte[] iv = new byte[16];
            // Invalid Base64 throws FormatException before any decryption starts.
            byte[] cipherByte = System.Convert.FromBase64String(cipherText);
 
            // Create Aes instance
            using (System.Security.Cryptography.Aes aesAlg = System.Security.Cryptography.Aes.Create())
            {
                // define Key and Initialization Vector
                aesAlg.Key = System.Text.Encoding.UTF8.GetBytes(key);
                aesAlg.IV = iv;
                // Create decryptor with key and IV
                System.Security.Cryptography.ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                // Create stream for memory from encrypted text
                using (System.IO.MemoryStream msDecrypt = new System.IO.MemoryStream(cipherByte))
                {
                    // A wrong key or damaged bytes surface as a CryptographicException from the
                    // padding check when ReadToEnd reaches the last block.
                    using (System.Security.Cryptography.CryptoStream csDecrypt = new System.Security.Cryptography.CryptoStream(msDecrypt, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                    {
                        // Create stream reader
                        using (System.IO.StreamReader srDecrypt = new System.IO.StreamReader(csDecrypt))
                        {
                            // read and return decrypted bytes
                            return srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
        }
        #endregion

        public static QRManager Instance { get; private set; }
	
        public override void Awake()
        {
            base.Awake();
            Instance = this;
            // deepLinkActivated is a static event, so OnDestroy must remove this handler or the
            // event keeps calling a destroyed manager.
            Application.deepLinkActivated += onDeepLinkActivated;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Application.deepLinkActivated -= onDeepLinkActivated;
        }
    }
}
