/*
 * Loads a TexturePacker atlas from Resources, where the texture and its JSON config share
 * atlasName, puts the texture on material and parses each frame into a UITextureInfo keyed by
 * sprite filename. Awake calls EnsureLoadedAndPreparedForUse, which loads only once. textureSize
 * is set before parsing because every uvRect is built from it. The lookup methods then read that
 * map, and the Generate methods build a unit quad mesh whose UVs come from a frame's uvRect.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// this base class takes cares of precaching the requested atlas file
/// and calculates some cool info from it idk it's a pain in the ass to calculate uvrects/meshes
/// </summary>
public class AtlasLoader : MonoBehaviour
{
	public string atlasName;
	public Material	material;
	/// <summary>
	/// Per-sprite data parsed from one JSON frame entry; frame and spriteSourceSize are pixel rects
	/// as the file gives them.
	/// </summary>
	public struct UITextureInfo {
		public UIUVRect uvRect;
		public Rect frame;
		public Rect spriteSourceSize;
		public Vector2 sourceSize;
		public bool trimmed;
		public bool rotated;
	}
	/// <summary>
	/// Null until parsing has run; that null is what lets EnsureLoadedAndPreparedForUse try again
	/// on a later call.
	/// </summary>
	private Dictionary<string, UITextureInfo> textureDetails;
	private Vector2 textureSize = Vector2.zero;
	void Awake()
	{
		EnsureLoadedAndPreparedForUse();
	}
	public void EnsureLoadedAndPreparedForUse() 
	{
		if (textureDetails != null) //already init'ed
			return;
		
		// A missing name or material returns early and leaves textureDetails null, so lookups fail
		// until a later call succeeds.
		if (atlasName == null || atlasName.Length == 0) {
			Debug.LogWarning("AtlasName not set, disabling Texture Atlasing");
			return;
		}
		
		if (material == null) {
			Debug.LogWarning("Material not set, disabling Texture Atlasing");
			return;
		}
		
		LoadTextureAndPrepareForUse();
	}
	
	void LoadTextureAndPrepareForUse () 
	{
		var texture = Resources.Load(atlasName, typeof(Texture)) as Texture;
		
		if (texture == null) 
			Debug.Log("UI texture is being autoloaded and it doesn't exist. \nCannot find texturePackerConfigName: " + atlasName);
		else
			material.mainTexture = texture;
		
		// Reads back material.mainTexture, so a texture already on the material is still used when
		// the Resources load finds none.
		Texture localMainTexture = material.mainTexture;
		try {
			textureSize = new Vector2(localMainTexture.width, localMainTexture.height);
		} 
		catch (Exception e) 
		{
			e.ToString(); //shut up he's not yet used
			// Reading width on a missing texture throws, and the size falls back to zero.
			textureSize = new Vector2(0, 0);
		}
		
		textureDetails = LoadTexturesFromTexturePackerJSON();
	}
	
	private Dictionary<string, UITextureInfo> LoadTexturesFromTexturePackerJSON()
	{
		var texturesMap = new Dictionary<string, UITextureInfo>();
		
		// Same resource name as the texture, loaded this time as a TextAsset.
		var texturePackerFile = Resources.Load(atlasName, typeof(TextAsset)) as TextAsset;
		
		var jsonData = string.Empty;
		
		if (texturePackerFile == null) 
		{
			Debug.LogWarning("Could not find Texture Packer json config file in Resources folder: " + atlasName);
		} 
		else 
		{
			jsonData = texturePackerFile.text;
		}
		
		var hashTable = jsonData.hashtableFromJson();
		
		// The empty fallback keeps the loop below a no-op when no JSON was parsed.
		IDictionary frames = new Dictionary<string, string>();
		if (hashTable != null)
			frames = (IDictionary) hashTable["frames"];

		foreach(DictionaryEntry entry in frames)
		{
			IDictionary frame = (IDictionary)((IDictionary)entry.Value)["frame"];	
			
			// Values go through ToString and int.Parse, so non-integer text throws here; trimmed
			// and rotated below are cast straight to bool and throw if absent.
			int x = int.Parse( frame["x"].ToString() );
			int y = int.Parse( frame["y"].ToString() );
			int w = int.Parse( frame["w"].ToString() );
			int h = int.Parse( frame["h"].ToString() );
			
			IDictionary spriteSourceSize = (IDictionary)((IDictionary)entry.Value)["spriteSourceSize"];
			
			int spriteSourceSizeX = int.Parse( spriteSourceSize["x"].ToString() );
			int spriteSourceSizeY = int.Parse( spriteSourceSize["y"].ToString() );
			int spriteSourceSizeW = int.Parse( spriteSourceSize["w"].ToString() );
			int spriteSourceSizeH = int.Parse( spriteSourceSize["h"].ToString() );
			
			IDictionary sourceSize = (IDictionary)((IDictionary)entry.Value)["sourceSize"];
			
			int sourceSizeW = int.Parse( sourceSize["w"].ToString() );
			int sourceSizeH = int.Parse( sourceSize["h"].ToString() );
			
			bool trimmed = (bool)((IDictionary)entry.Value)["trimmed"];
			
			bool rotated = (bool)((IDictionary)entry.Value)["rotated"];

            var textureInfo = new UITextureInfo();
            textureInfo.frame = new Rect(x, y, w, h);
			textureInfo.uvRect = new UIUVRect(x, y, w, h, textureSize);
			textureInfo.spriteSourceSize = new Rect(spriteSourceSizeX, spriteSourceSizeY, spriteSourceSizeW, spriteSourceSizeH);
			textureInfo.sourceSize = new Vector2(sourceSizeW, sourceSizeH);
			textureInfo.trimmed = trimmed;
			textureInfo.rotated = rotated;
			texturesMap.Add(entry.Key.ToString(), textureInfo);
		}
		
		texturePackerFile = null;
		Resources.UnloadUnusedAssets();
		return texturesMap;
	}
	
	/// <summary>
	/// The indexer throws KeyNotFoundException for an unknown name, and NullReferenceException if
	/// loading never completed.
	/// </summary>
	public UITextureInfo TextureInfoForFilename(string filename)
	{
		return textureDetails[filename];
	}
	
	UIUVRect UVRectForFilename(string filename)
	{
		return textureDetails[filename].uvRect;
	}
	
	Rect FrameForFilename(string filename)
	{
		return textureDetails[filename].frame;
	}
	
	/// <summary>
	/// Ignores texInfo and always builds the same quad on the XZ plane, with corners (x,z) =
	/// (-1,1), (-1,-1), (1,-1), (1,1).
	/// </summary>
	public Vector3[] GenerateXYZsForTextureInfo(UITextureInfo texInfo)
	{
		return new Vector3[] {
			PixelPerfectXYZ(new Vector3(-1.0f, 0.0f, +1.0f)),
			PixelPerfectXYZ(new Vector3(-1.0f, 0.0f, -1.0f)),
			PixelPerfectXYZ(new Vector3(+1.0f, 0.0f, -1.0f)),
			PixelPerfectXYZ(new Vector3(+1.0f, 0.0f, +1.0f)),
		};
	}
	
	/// <summary>
	/// UVs follow the vertex order: upper-left, lower-left, lower-right, upper-right. For example,
	/// lowerLeftUV (0.5,0) with dimensions (0.25,0.5) gives (0.5,0.5), (0.5,0), (0.75,0),
	/// (0.75,0.5).
	/// </summary>
	public Vector2[] GenerateUVsForTextureInfo(UITextureInfo texInfo)
	{
		UIUVRect uvRect = texInfo.uvRect;
		Vector2 lowerLeftUV = uvRect.lowerLeftUV;
		return new Vector2[] {
			PixelPerfectUV(lowerLeftUV + Vector2.up * uvRect.uvDimensions.y),
			PixelPerfectUV(lowerLeftUV),
			PixelPerfectUV(lowerLeftUV + Vector2.right * uvRect.uvDimensions.x),
			PixelPerfectUV(lowerLeftUV + uvRect.uvDimensions),
		};
	}
	
	/// <summary>
	/// The rect spans the frame's lower-left to upper-right UV, so w and h equal uvDimensions when
	/// PixelPerfectUV adds nothing.
	/// </summary>
	public Rect GenerateUVRectForTextureInfo(UITextureInfo texInfo)
	{
		UIUVRect uvRect = texInfo.uvRect;
		Vector2 lowerLeftUV = PixelPerfectUV(uvRect.lowerLeftUV);
		Vector2 upperRightUV = PixelPerfectUV(uvRect.lowerLeftUV + Vector2.up * uvRect.uvDimensions.y + Vector2.right * uvRect.uvDimensions.x);
		
		float x =  lowerLeftUV.x;
		float x2 = upperRightUV.x;
		float y = lowerLeftUV.y;
		float y2 = upperRightUV.y ;
		float w = x2 - x;
		float h = y2 - y;
		return new  Rect(x, y, w, h);
	}
	
	/// <summary>
	/// The offset is zero, so this always returns Rect(0,0,1,1).
	/// </summary>
	static public Rect GenerateNormalizedUVRect() 
	{
		var offset = Vector2.zero;
		
		Vector2 lowerLeft =  Vector2.zero + offset;
		Vector2 upperRight = Vector2.one + offset;
		
		float x =  lowerLeft.x;
		float x2 = upperRight.x;
		float y = lowerLeft.y;
		float y2 = upperRight.y ;
		float w = x2 - x;
		float h = y2 - y;
		return new  Rect(x, y, w, h);
	}
	
	
	/// <summary>
	/// Triangles 2-1-0 and 3-2-0 split the quad along the diagonal from vertex 0 to vertex 2.
	/// </summary>
	public int[] GenerateTrianglesForTextureInfo(UITextureInfo texInfo)
	{
		return new int[] { 2, 1, 0, 3, 2, 0 };
	}

	public Mesh GenerateNormalizedMeshForFilename(string filename)
	{
		var	nmesh 	= new Mesh();
		var texInfo	= new UITextureInfo();
		try
		{
			// A lookup failure is logged and replaced by a full 0..1 uvRect over a 1x1 size, so a
			// mesh is still returned.
			texInfo	= TextureInfoForFilename(filename);
		}
		catch(Exception e)
		{
			Debug.LogError(e.ToString());
			texInfo.uvRect	= new UIUVRect(0, 0, 1, 1, new Vector2(1, 1));
		}
		nmesh.vertices  = GenerateXYZsForTextureInfo(texInfo);
		nmesh.uv = GenerateUVsForTextureInfo(texInfo);
		nmesh.triangles = GenerateTrianglesForTextureInfo(texInfo);
		nmesh.RecalculateBounds();
		nmesh.RecalculateNormals();
		return nmesh;

	}

	/// <summary>
	/// Returns its input unchanged.
	/// </summary>
	Vector3 PixelPerfectXYZ(Vector3 xyz)
	{
		return xyz;
	}
	
	/// <summary>
	/// With a non-zero textureSize the offset is 0/size, so uv comes back unchanged.
	/// </summary>
	Vector2 PixelPerfectUV(Vector2 uv)
	{
		Vector2 pixelUV = new Vector2(0 / textureSize.x, 0 / textureSize.y);
		return uv + pixelUV;
	}
}
