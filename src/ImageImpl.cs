/*
 * Loads a Texture2D from Unity's Resources by name and exposes it through the facade Image
 * interface with its file name and pixel size; a new instance reports an empty name and a default
 * Size until _load is called.
 */
using UnityEngine;

using ui;
using UnityFacade;

public class ImageImpl : UnityFacade.Image {
    public Texture2D _tex;
    private string _fileName;
    private Size _size = new Size();

    public ImageImpl() {
        _fileName = string.Empty;
        _size = new Size();
    }

    public ImageImpl _load(string textureName) {
        Debug.Log("Loading texture: " + textureName);

        _fileName = textureName;
        _tex = (Texture2D)Resources.Load(textureName, typeof(Texture2D));
        _size = new Size();

        if (_tex == null) {
            Debug.LogWarning("Error: Loading texture( " + textureName + " ) ");

            // If no texture is found, a 2x2 texture is created so _tex is not null and a size is
            // still recorded.
            _tex = new Texture2D(2,2);
            _tex.LoadImage(new byte[] {
                1, 0, 0, 1,
                1, 0, 0, 1,
                1, 0, 0, 1,
                1, 0, 0, 1
            });
        }

        if (_tex != null) {
            _size.width = _tex.width;
            _size.height = _tex.height;
        }

        return this;
    }
    
    public string fileName() {
        return _fileName;
    }

    public Size getSize() {
        return _size;
    }

	public UnityFacade.Image getImpl()
	{
        Debug.LogWarning("Warning: Image::getImpl not expected to be called at all!");
		return this;
	}
}
