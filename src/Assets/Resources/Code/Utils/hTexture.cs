/*
 * Reads a texture's width and height into Size, throwing on null; acpect is width over height, or
 * 1 when either side is zero.
 */
using UnityEngine;

public static class hTexture {
  public static Size GetOriginalTextureSize(this Texture2D texture) {
    if (null == texture)
      throw new System.NullReferenceException();
    return new Size {width = texture.width, height = texture.height};
  }
  
  public struct Size {
    public int width;
    public int height;
 
    internal float acpect {
      get {
        if (width == 0 || height == 0)
          return 1;
        return ((float) width) / height;
      }
    }
  }
}
