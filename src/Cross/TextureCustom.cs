/*
 * Turns PNG bytes stored in a TextAsset into a Texture2D with the filter mode given.
 */
using UnityEngine;

namespace Cross
{
    /// <summary>
    /// Texture custom.
    /// </summary>
    public static class TextureCustom
    {
        /// <summary>
        /// TextAssetに保存した画像(PNG)をTexture2Dにする
        /// </summary>
        public static Texture2D ToTexture2D(this TextAsset textAsset, FilterMode filterMode)
        {
            // The 2 by 2 size is only a start, because LoadImage resizes the texture to the image.
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            texture.LoadImage(textAsset.bytes);
            texture.filterMode = filterMode;
            return texture;
        }
    }
}
