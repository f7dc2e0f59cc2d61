using System;
using UnityEngine;
using UnityEngine.UI;

namespace EvnoTra.SecuritySystems.VLC
{
    /// <summary>
    /// Shows the stream on a RawImage and swaps its texture back when stopped.
    /// </summary>
    public class CanvasVLCStream : BaseVLCStream
    {
        //this is supposed to be attached to a "RawImage" UI component
        private RawImage _rawImage;
        //this is supposed to be placed at the top level of the canvas GO, which contains two children ("Loading" and "Error") to display the respective icons
        [SerializeField] private GameObject LoadingIcon;
        [SerializeField] private GameObject ErrorObject;
        /// <summary>
        /// Optional; shown only together with the error object.
        /// </summary>
        [SerializeField] private GameObject RetryButton;

        //the original RawImage object the GO had to return to
        private Texture oriTexture;

        protected override void Start()
        {
            base.Start();
            _rawImage = GetComponent<RawImage>();
            // Saved so Stop can restore the image shown before streaming.
            oriTexture = _rawImage.texture;
        }

        protected override Texture2D GenerateTexture()
        {
            Texture2D texture = null;
            //get the width of the first frame
            var width = 0u;
            var height = 0u;
            // Height and width are passed in the order the VLC call fills them; a zero means no
            // frame yet.
            _mediaPlayer.Size(0, ref height, ref width);
            //get current data for next frame and mark as updated
            var frame = _mediaPlayer.GetTexture(height, width, out var updated);

            //if theres valid data and the current texture has been properly created
            if (height != 0 && width != 0 && updated && frame != IntPtr.Zero)
            {
                //initialize the texture with the correct resolution for the stream; this way its not relying on LibVLC initializing the texture by it "self" and it also saves some vram
                texture = Texture2D.CreateExternalTexture((int) height, (int) width, TextureFormat.RGBA32, false, true,
                    frame);

                //output the texture to the canvas, seems to have an issue with multiple players at once
                _rawImage.texture = texture;
            }

            return texture;
        }

        /// <summary>
        /// Restores the original image; _rawImage is null if Stop runs before Start.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            if (_rawImage != null)
            {
                _rawImage.texture = oriTexture;
            }
        }

        protected override void EnableLoadingScreen(bool status)
        {
            // Without a loading icon the error and retry objects are not hidden either.
            if (LoadingIcon == null)
            {
                return;
            }

            if (status)
            {
                if (ErrorObject != null)
                {
                    ErrorObject.SetActive(false);
                }

                if (RetryButton != null)
                {
                    RetryButton.SetActive(false);
                }
            }

            LoadingIcon.SetActive(status);
        }

        /// <summary>
        /// Replaces the loading icon with the error and retry objects.
        /// </summary>
        protected override void ErrorOnLoad()
        {
            EnableLoadingScreen(false);
            if (ErrorObject != null)
            {
                ErrorObject.SetActive(true);
            }

            if (RetryButton != null)
            {
                RetryButton.SetActive(true);
            }
        }
    }
}
