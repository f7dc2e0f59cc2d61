using System;
using UnityEngine;

namespace EvnoTra.SecuritySystems.VLC
{   
    /// <summary>
    /// Shows the stream as the main texture of this object's renderer material.
    /// </summary>
    public class ObjectVLCStream : BaseVLCStream
    {
        //this is supposed to be a "3d" component, which we update every frame for display
        private Renderer _renderer;
        //this is supposed to be placed at the top level of the canvas GO, which contains two children ("Loading" and "Error") to display the respective icons
        [SerializeField] private GameObject LoadingIcon;
        [SerializeField] private GameObject ErrorObject;
        
        //the original image object the GO had to return to
        private Texture oriTexture;
        
        protected override void Start()
        {
            base.Start();
            _renderer = GetComponent<Renderer>();
            // Reading material creates a per-object material copy, so the stream does not change
            // other objects sharing it.
            oriTexture = _renderer.material.mainTexture;
        }

        protected override Texture2D GenerateTexture()
        {
            Texture2D texture = null;
            //get the width of the first frame
            uint width = 0;
            uint height = 0;
            // Size fills height then width; both stay zero until the stream has a frame.
            _mediaPlayer.Size(0, ref height, ref width);
            
            //get current data for next frame and mark as updated
            var frame = _mediaPlayer.GetTexture(height, width, out var updated);

            //if theres valid data and the current texture has been properly created
            if (height != 0 && width != 0 && updated && frame != IntPtr.Zero)
            {
                //initialize the texture with the correct resolution for the stream; this way its not relying on LibVLC initializing the texture by it "self" and it also saves some vram
                texture = Texture2D.CreateExternalTexture((int)height, (int)width, TextureFormat.RGBA32, false, true, frame);

                // Texture formats
                //   RGBA32: Color with alpha, uncompressed, 32 bpp
                //   ARGB32: Color with alpha, uncompressed, 32 bpp
                
                //output the texture to the 3d object, seems to have an issue with multiple players at once
                _renderer.material.mainTexture = texture;
            }
            return texture;
        }

        /// <summary>
        /// Puts the material's original texture back; the renderer is null before Start has run.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            if (_renderer != null)
            {
                _renderer.material.mainTexture = oriTexture;
            }
        }

        protected override void EnableLoadingScreen(bool status)
        {
            if (LoadingIcon == null)
            {
                return;
            }

            // Showing the loading icon hides any earlier error.
            if (status && ErrorObject != null)
            {
                ErrorObject.SetActive(false);
            }
            
            LoadingIcon.SetActive(status);
        }

        /// <summary>
        /// Unlike the canvas version, there is no retry button here.
        /// </summary>
        protected override void ErrorOnLoad()
        {
            EnableLoadingScreen(false);
            if (ErrorObject != null)
            {
                ErrorObject.SetActive(true);
            }
        }
    }
}
