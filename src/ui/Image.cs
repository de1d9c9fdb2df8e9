/*
 * Wraps a UnityFacade.Image loaded from resources. imageNamed builds the resource name and loads
 * it, and the size and file-name accessors pass through to the loaded instance.
 */
using UnityFacade;
using UnityEngine;

namespace ui
{
    public class Image : UnityFacade.Image
    {
        UnityFacade.Image _internalInst;
        public Image()
        {
        }
        public static Image imageNamed(string fileName)
        {
            // No extension means "png". For example, "icon" becomes "icon.png", while "icon.jpg"
            // keeps its extension.
            string ext = System.IO.Path.GetExtension(fileName)?.TrimStart('.');

            if (ext == null || ext == string.Empty)
                ext = "png";

            Image image = new Image();
            // Directories are dropped, so "ui/icon.jpg" is looked up as "icon.jpg".
            string newPath = System.IO.Path.GetFileNameWithoutExtension(fileName) + "." + ext;
            
            
            if (!Unity.fileExists(newPath, string.Empty))
            {
                Debug.LogError("Error Loading image , resource does not exists in 'Resources/*..' folder." + fileName);
                // The returned Image has no loaded instance, so getSize and fileName on it throw
                // NullReferenceException.
                return image;
            }
            UnityFacade.Image inst = Unity.loadImage(Unity.convertResourcesNameToLoadablePath(newPath, null));
            image._internalInst = inst;
            return image;
        }
        public Size getSize()
        {
           return _internalInst.getSize();
        }
        public string fileName(){
            return _internalInst.fileName();
        }
        public UnityFacade.Image getImpl()
        {
            return _internalInst;
        }

    }
}
