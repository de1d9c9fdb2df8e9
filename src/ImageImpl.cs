using UnityEngine;

using ui;
using UnityFacade;

public class ImageImpl : UnityFacade.Image {
    public Texture2D _tex;
    private string fn;
    private Size sz = new Size();

    public ImageImpl() {
        fn = string.Empty;
        sz = new Size();
    }

    public ImageImpl _load(string textureName) {
        Debug.Log("Loading texture: " + textureName);

        // Set before loading, so fileName reports the requested name even when the load fails.
        fn = textureName;
        _tex = (Texture2D)Resources.Load(textureName, typeof(Texture2D));
        // Rebuilt on each load so a previous image's size never remains.
        sz = new Size();

        // A missing resource falls back to a 2x2 texture, so _tex is never left null.
        if (_tex == null) {
            Debug.LogWarning("Error: Loading texture( " + textureName + " ) ");

            _tex = new Texture2D(2,2);
            _tex.LoadImage(new byte[] {
                1, 0, 0, 1,
                1, 0, 0, 1,
                1, 0, 0, 1,
                1, 0, 0, 1
            });
        }

        if (_tex != null) {
            sz.width = _tex.width;
            sz.height = _tex.height;
        }

        return this;
    }
    
    public string fileName() {
        return fn;
    }

    public Size getSize() {
        return sz;
    }

	public UnityFacade.Image getImpl()
	{
        Debug.LogWarning("Warning: Image::getImpl not expected to be called at all!");
		return this;
	}
}
