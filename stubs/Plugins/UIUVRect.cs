// Replacement for the UI toolkit's UV rectangle, written for this project from its callers in src/AtlasLoader.cs.
using UnityEngine;

/// <summary>
/// A frame of a texture in UV space. The frame comes in pixels from the texture's top-left, as
/// TexturePacker writes it, and is kept from the bottom-left, as UVs run: a 64x64 frame at (64, 64)
/// in a 256x256 texture has lowerLeftUV (0.25, 0.5) and uvDimensions (0.25, 0.25). A zero texture
/// size gives NaN or infinite values.
/// </summary>
public struct UIUVRect
{
	public Vector2 lowerLeftUV;
	public Vector2 uvDimensions;

	public UIUVRect(int x, int y, int w, int h, Vector2 textureSize)
	{
		lowerLeftUV = new Vector2(x / textureSize.x, 1 - (y + h) / textureSize.y);
		uvDimensions = new Vector2(w / textureSize.x, h / textureSize.y);
	}
}
