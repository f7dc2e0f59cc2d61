/*
 * Defines a Sprite callback, and a struct bundling a sprite, result code and success flag.
 */
using UnityEngine;

public delegate void ImageLoadCallback(Sprite image);

struct LoadImageResult
{
    public Sprite   sprite;
    public int      resultCode;
    public bool     success;
}
