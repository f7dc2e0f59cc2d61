using UnityEngine;

namespace IntegrationToolkit
{
    public static class TextureExtensions
    {
        /// <summary>
        /// False when LoadImage could not read the bytes: the texture is then left as the 8x8 error
        /// image.
        /// </summary>
        public static bool IsValidTexture(this Texture2D texture)
        {
            return texture != null && !(texture.width == 8 && texture.height == 8);
        }
    }
}
