/*
 * A Unity MonoBehaviour that backs the UnityFacade.Unity interface: it builds views, keeps them by
 * id, draws root views, passes touch and visibility events to handlers, ticks timers, and turns
 * resource names into Resources.Load paths. Awake stores the singleton and InitialSetup publishes
 * this object through Unity.unity. Start then copies the inspector draw mode into the static
 * drawMode that createView and OnGUI read, so views made before Start see the OnGUI default.
 * createView chooses between a bare shape object and a prefab copy. Image names are resolved
 * through a text index of resource paths, and resolution returns "NotFound" when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

using UnityEngine;

using UIData;
using UnityFacade;
using ui;


public class UnityImpl : MonoBehaviour, UnityFacade.Unity
{
    public LanguageForFontSystem language;
    /// <summary>
    /// Start indexes this array with (int)language, so entries must follow the enum's value order.
    /// </summary>
    public BitmapFont[] languageFonts;
    public Material standardMaterial;

    public ViewImpl viewDefaultPrefab;
    public ViewImpl viewTextfieldPrefab;
    public ViewImpl viewTableViewPrefab;

    public NewGUIInputController input;

    public AtlasLoader atlas;

    /// <summary>
    /// Filled through MapViewToId; OnGUI drawing and every id lookup go through this map only.
    /// </summary>
    private Dictionary<string, UnityFacade.View> viewsById = new Dictionary<string, UnityFacade.View>();
    /// <summary>
    /// Every event method below calls each handler in the order it was added. A handler added twice
    /// gets each event twice.
    /// </summary>
    public List<ShapeEventHandler> eventHandlers = new List<ShapeEventHandler>();

    public Transform rootTransform;

    /// <summary>
    /// Index of resource files with one path per line, split on either CRLF or LF. Lines may carry
    /// a "Resources/" prefix, which is stripped before matching.
    /// </summary>
    public TextAsset resourceFilePaths;

    /// <summary>
    /// Stays null until the first createTimer call, and Update skips ticking while it is null.
    /// </summary>
    private List<ui.Timer> timerList = null;

    /// <summary>
    /// Inspector value, read only once: Start copies it into the static drawMode.
    /// </summary>
    public UIDrawMode _drawMode = UIDrawMode.OnGUI;

    public static UIDrawMode drawMode = UIDrawMode.OnGUI;

    void Start()
    {
        drawMode = _drawMode;
        
        try
        {
            // A missing component or an out-of-range language index is logged here rather than
            // stopping Start.
            viewDefaultPrefab.GetComponent<NewGUIRectMesh>().Font = languageFonts[(int)language];
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    /// <summary>
    /// Replacement for the awake of thsi script
    /// Exposing this so this is not magic unity
    /// </summary>
    public ui.Window InitialSetup(Boolean createRootView = true)
    {
        // Published before the assemblies are added, so the facade can reach this instance from
        // then on.
        Unity.unity = this;

        Unity.AddExecutingAssembly();

        //We have to add the assembly in which we are.
        Unity.AddAssembly(System.Reflection.Assembly.GetExecutingAssembly());

        // When createRootView is false, nothing is created and the caller gets null.
        if (createRootView)
        {
            ui.Window window = ui.Window.GetRoot();
            return window;
        }
        return null;
    }

    void Update()
    {
        if (timerList != null) {
			for (int i = 0; i < timerList.Count; i++) {
				// A timer whose _update returns true has finished and is removed. After the
				// removal i is stepped back, because the next timer has moved into slot i. For
				// example, with [A,B,C], if A finishes at i=0, i goes to -1 and then 0, so B is
				// still ticked this frame.
				if (timerList[i]._update (UnityEngine.Time.deltaTime)) {
					timerList.RemoveAt (i);
					i--;
				}
			}
		}
    }




	public static UnityImpl instance;

	/// <summary>
	/// Returns null until some instance has run Awake, and the last Awake to run wins.
	/// </summary>
	public static UnityImpl getSingleton() {
		return instance;
	}

	void Awake() {
		instance = this;
	}


    public void RegisterShape(Shape view, string id)
    {

    }

    /// <summary>
    /// On a duplicate id the first view stays mapped, and the new one is only logged.
    /// </summary>
    public void MapViewToId(UnityFacade.View view, string id)
    {
        if (viewsById.ContainsKey(id) == false)
        {
            viewsById.Add(id, view);
        }
        else
        {
            Debug.LogError("View with the same id (" + id + ") already created!");
        }
    }


    public int firstTime;

    /**
     * Creates an instance of the specified view type.
     */
    public UnityFacade.View createView(string type, string id, string name, int tag, UnityFacade.View superView, Dictionary<string, UIProperty> properties)
    {
        // In Shape mode the view is a bare GameObject carrying ViewImpl, NewGUIComponent and
        // NewGUIRectMesh. It returns early, before naming, parenting, atlas and properties are
        // applied, and it is not put into viewsById here.
        if (drawMode == UIDrawMode.Shape)
        {
            GameObject shapeObject = new GameObject("Shape");
            shapeObject.AddComponent<ViewImpl>();
            ViewImpl shapeComponent = shapeObject.GetComponent<ViewImpl>();
            shapeComponent.viewId = id;
            shapeComponent.viewType = type;
            shapeComponent.unityImpl = this;

            RegisterShape(shapeComponent, id);

            shapeObject.AddComponent<NewGUIComponent>();
            shapeComponent.newGuiComponent = shapeObject.GetComponent<NewGUIComponent>();
            shapeComponent.newGuiComponent.MarkAsModifiedThisFrame();

            shapeObject.AddComponent<NewGUIRectMesh>();

            return shapeComponent;
        }

        ViewImpl newViewImpl = null;

        // TextField and TableView have their own prefabs, and every other type copies the default
        // prefab.
        if (type == ViewTypes.TextField)
        {
			newViewImpl = Instantiate(viewTextfieldPrefab);
        }
        else if (type == ViewTypes.TableView)
        {
			newViewImpl = Instantiate(viewTableViewPrefab);
        }
        else
        {
			newViewImpl = Instantiate(viewDefaultPrefab);
        }
        
        if (type == ViewTypes.TextField)
        {
        }

        // The view is marked modified before InitializeView gives it its id, tag, type and owner.
        newViewImpl.newGuiComponent.MarkAsModifiedThisFrame();

        newViewImpl.InitializeView(id, tag, type, this);

        
        

                
        String viewName = string.Empty;
                
        // An empty or blank name falls back to one that holds the type. For example, with name
        // null and type "X", the name becomes "View ( X ) ", and after trimming and the suffix the
        // object is called "View ( X ) ( X ) ".
        if(name == null || name.Trim() == string.Empty){
            name = "View ( "+type+" ) ";
        }

        viewName = "" + name.Trim() + " ( " + type +" ) ";

        newViewImpl.name = viewName;

        // Only views marked root here start a draw in iterateOnGUIDrawing.
        if (id.CompareTo(ViewTypes.Root) == 0) {
            newViewImpl.makeRoot();
        }

        NewGUIRectMesh mesh = newViewImpl.GetComponent<NewGUIRectMesh>();
        // The mesh takes the atlas loader and the atlas material only when both are present.
        if(mesh != null && atlas != null) {
            mesh.loader = atlas;
			mesh.renderer.material = atlas.material;
        }

        if (superView != null && newViewImpl.getImpl() != null)
        {
            superView.addSubview(newViewImpl, false);
        }

        //UIImageView needs the image to be set either in the constructor, 
        // either after the constructor and before bounds are set.
        if (type == ViewTypes.ImageView && properties != null) {
            // The image name from the properties is resolved through the resource index before
            // being set as the background. The tint is set to white first.
            UIProperty imageProperty = properties.ContainsKey("image") ? properties["image"] : null;
            if (imageProperty != null) {
                newViewImpl.SetBackgroundTint(UnityEngine.Color.white);
                string imagePath = convertResourcesNameToLoadablePath((imageProperty as UIImage).value);
                newViewImpl.getImpl()._setBackgroundImage(imagePath);
            }
        }

        if(type == ViewTypes.TextField && properties != null) {
            string textParameterName = "textfield";
            if (properties.ContainsKey(textParameterName)) {
               UIProperty textPropertyValue = properties[textParameterName];
               // The textfield property is cast to UIValue and its value becomes the field's text.
               string textValue = ((UIValue)textPropertyValue).value;
                newViewImpl.SetText(textValue);
            }
        }

        //Set background color if present
        UIBackgroundColor uiBgColor = null;
        // If the property is not a UIBackgroundColor, the cast fails and is logged, uiBgColor
        // stays null, and no tint is set.
        if (properties != null && properties.ContainsKey("backgroundColor")) {
            try { 
                uiBgColor = (UIBackgroundColor)properties[ "backgroundColor"];
            } catch (Exception ex) {
                uiBgColor = null;
                Debug.Log(ex);
            }
        }
        if (uiBgColor != null) {
           float red, green, blue, alpha;
           // Every channel starts at 1, so any channel that is never read stays fully on, and
           // opaque white is the fallback.
           red= green= blue= alpha= 1;
           
           try {
              try {
                red = uiBgColor.r;
                green = uiBgColor.g;
                blue = uiBgColor.b;
                alpha = uiBgColor.a;

              } catch(Exception ex) {
                Debug.LogError("Error retriving color"+ex);
              }

              newViewImpl.SetBackgroundTint(new UnityEngine.Color(red, green, blue, alpha));
           } catch (Exception ex) {
              Debug.LogError("Error setting background color : " + ex);
           }
           
        }

        return newViewImpl;
    }

    void OnGUI()
    {
        // Drawing runs only for Repaint events, so layout and input events passing through OnGUI
        // draw nothing.
        if (drawMode == UIDrawMode.OnGUI && Event.current.type == EventType.Repaint)
            iterateOnGUIDrawing();
    }

    /// <summary>
    /// Draws each root's views in their render order, where NewGUICameraSetup fits the layout on the
    /// screen: the mapping that the input controller takes back for touches.
    /// </summary>
    void iterateOnGUIDrawing()
    {
        // The GUI matrix scales unit coordinates onto the input rectangle. For example, on a
        // 1000-px-wide screen with inputX 0.1 and inputWidth 0.8, x=0 maps to 100 px and x=1 maps
        // to 900 px.
        if (input != null)
            GUI.matrix = Matrix4x4.TRS(new Vector3(input.inputX * UnityEngine.Screen.width, input.inputY * UnityEngine.Screen.height, 0), Quaternion.identity,
                new Vector3(input.inputWidth * UnityEngine.Screen.width, input.inputHeight * UnityEngine.Screen.height, 1));
        foreach (UnityFacade.View view in viewsById.Values)
        {
            ViewImpl impl = view as ViewImpl;
            if (impl != null && impl.isRoot())
                impl.DrawOnGUIRecursively();
        }
    }

    /// <summary>
    /// An unknown id is logged and returns null instead of throwing.
    /// </summary>
    public UnityFacade.View getViewById(string id)
    {
        if (viewsById.ContainsKey(id) == false)
        {
            Debug.Log("View with name \""+id+"\" has not been created!");
            return null;
        }

        return viewsById[id];
    }

    public void addEventHandler(ShapeEventHandler eventHandler)
    {
        eventHandlers.Add(eventHandler);
    }

    /// <summary>
    /// Each event method from here on forwards the view to every registered handler in list order.
    /// </summary>
    public void OnTouchDown(ViewImpl view)
    {
        foreach (ShapeEventHandler handler in eventHandlers)
        {
            handler.OnTouchDown(view);
        }
    }

    public void OnTouchLeave(ViewImpl view)
    {
        foreach (ShapeEventHandler handler in eventHandlers)
        {
            handler.OnTouchLeave(view);
        }
    }

    public void OnTouchReturn(ViewImpl view)
    {
        foreach (ShapeEventHandler handler in eventHandlers)
        {
            handler.OnTouchReturn(view);
        }

    }

    public void OnTouchCancel(ViewImpl view)
    {
        foreach (ShapeEventHandler handler in eventHandlers)
        {
            handler.OnTouchCancel(view);
        }

    }

    public void OnTouchOther(ViewImpl view)
    {
        foreach (ShapeEventHandler handler in eventHandlers)
        {
            handler.OnTouchOther(view);

        }
    }

    public void OnTouchRelease(ViewImpl view)
    {
        foreach (ShapeEventHandler handler in eventHandlers)
        {
            handler.OnTouchRelease(view);

        }
    }


    public void OnVisible(ViewImpl view)
    {
        foreach (ShapeEventHandler handler in eventHandlers)
        {
            handler.OnVisible(view);
        }
    }

    public void OnHidden(ViewImpl view)
    {
        foreach (ShapeEventHandler handler in eventHandlers)
        {
            handler.OnHidden(view);
        }
    }

    #region Duplicate Code
    /// <summary>
    /// GetDirectoryName drops the appended "/Resources", so the result is Application.dataPath
    /// itself. For example, "/proj/Assets/Resources" gives "/proj/Assets".
    /// </summary>
    public string getDataPath()
    {
        return Path.GetDirectoryName(UnityEngine.Application.dataPath + "/Resources");
    }
    private string StripToResourcesPath(string path) {
        return StripFiletypeExtension(StripResourcesDirectory(path));
    }
    /// <summary>
    /// Cuts after the last "Resources/" match and returns the path unchanged when there is none.
    /// For example, "Assets/Resources/ui/btn.png" gives "ui/btn.png".
    /// </summary>
    private string StripResourcesDirectory(string path) {
        var PATH_OF_STANDARD_APP_RESOURCES_FOLDER = "Resources/";
        var searchTermLength = PATH_OF_STANDARD_APP_RESOURCES_FOLDER.Length;
	var index = path.LastIndexOf(PATH_OF_STANDARD_APP_RESOURCES_FOLDER);
        if (index == -1) {
            return path;
        }
        var startOfFilePathWithoutResourcesStr = index + searchTermLength;
        var filePathSubstrLen = path.Length - index - searchTermLength;
        return path.Substring(startOfFilePathWithoutResourcesStr, filePathSubstrLen);
    }
    private string StripFiletypeExtension(String path) {
        // Keeps everything before the last '.', so "ui/btn.png" becomes "ui/btn".
        var index = path.LastIndexOf('.');
        return path.Substring(0, index);
    }
    public string convertResourcesNameToLoadablePath(string resourceName, string extensionHint = "")
    {
        return convertResourcesNameToLoadablePath_buildmode(resourceName, extensionHint);
    }

    /**
     * Converts a resource name that is compatible across multiple devices/os-s to a resource identifier that can be loaded in unity.
     */
    public string convertResourcesNameToLoadablePath_buildmode(string resourceName, string extensionHint = "")
    {
        // The hint is made to start with a dot, so "png" becomes ".png". A null or empty hint
        // means no extension.
        bool hasExtension = extensionHint != null && extensionHint.Length > 0;
        if (hasExtension)
        {
            //make sure the extension starts with '.'
            if (!extensionHint.StartsWith(".")) {
               extensionHint = '.' + extensionHint;
            }
        }
        // special case
        var xibExtension = ".xib";
        var textAssetExtension = ".txt";
        var xibTextAssetExtension = xibExtension + textAssetExtension;
        // Xib files are indexed as ".xib.txt" text assets, so both the hint and a name ending in
        // ".xib" are widened to that form. For example, "main.xib" is searched as "main.xib.txt".
        if (extensionHint == xibExtension) {
            extensionHint = xibTextAssetExtension;
        }
        if (resourceName.EndsWith(xibExtension)) {
            resourceName += textAssetExtension;
        }

        var fileLines = resourceFilePaths.text;
        var newLineLabels = new string[]{"\r\n", "\n"};
        // StringSplitOptions.None keeps empty lines, and both lookups skip them.
        var files = fileLines.Split(newLineLabels, StringSplitOptions.None);

        // Matching on name plus extension comes first; a match on the name alone is tried only if
        // that fails.
        string resultPath = LookupFileWithExtension(files, resourceName, extensionHint);
        if (resultPath != null) {
            return resultPath;
        }

        // Couldn't find an extension, lets see if it is an item (not a file with an extension)
        var itemResult = LookupFileWithoutExtension(files, resourceName);
        if (itemResult != null) {
            return itemResult;
        }

        Debug.LogWarning("Failed to find resource: " + resourceName + " extHint = " + extensionHint);
        // The failure value is the string "NotFound", not null.
        return "NotFound";
    }

    /// <summary>
    /// Compares only the file-name part of each entry with name plus extension, and the first
    /// matching entry in index order wins. For example, "Assets/Resources/ui/btn.png" with name
    /// "btn" and ".png" gives "ui/btn".
    /// </summary>
    private string LookupFileWithExtension(string[] lines, string name, string extension) {
        string filenameToUse = name + extension;
        int lineIndex = 0;
        foreach (var file in lines) {
            if (file.Length == 0) {
                continue;
            }
            try {
                var filename = StripResourcesDirectory(file);

                var hasExtension = Path.HasExtension(filename); //To check if a file has an extension
                if (!hasExtension) {
                    continue;
                }
                var textFileName = Path.GetFileName(filename);
                if (textFileName == filenameToUse) {
                    string path = Path.GetDirectoryName(filename);
                    var filenameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
                    var loadablePath = Path.Combine(path, filenameWithoutExtension);
                    // Leading '.' and separator characters are removed so that "./x" becomes "x".
                    loadablePath = loadablePath.TrimStart(new char[]{'.', Path.DirectorySeparatorChar});
                    // The load only checks the entry; a failed load is logged, but the path is
                    // still returned.
                    var maybeResource = Resources.Load(loadablePath);
                    if (maybeResource == null) {
                        Debug.LogError("Invalid file index entry found ( path=" + loadablePath + " )");
                    }
                    return loadablePath;
                }
            } catch (Exception ex) {
               Debug.LogError(String.Format("LookupFileWithoutExtension failed for line {0} with index {1} with error {2}", file, lineIndex, ex.ToString()));
            }
            lineIndex++;
        }
        return null;
    }

    /// <summary>
    /// Accepts entries with or without an extension and matches when the bare name or the full file
    /// name equals name.
    /// </summary>
    private string LookupFileWithoutExtension(string[] lines, string name) {
        int lineIndex = 0;
        foreach (var file in lines) {
            if (file.Length == 0) {
                continue;
            }
            try {
                var filename = StripResourcesDirectory(file);
                var filenameWithExtension = Path.GetFileName(filename);
                var filenameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
                if (filenameWithoutExtension == name || filenameWithExtension == name) {
                    string path = Path.GetDirectoryName(filename);
                    var loadablePath = Path.Combine(path, filenameWithoutExtension);
                    loadablePath = loadablePath.TrimStart(new char[]{'.', Path.DirectorySeparatorChar});
                    var maybeResource = Resources.Load(loadablePath);
                    if (maybeResource == null) {
                        Debug.LogError("Invalid file index entry found ( path=" + loadablePath + " )");
                    }
                    return loadablePath;
                }
            } catch (Exception ex) {
               Debug.LogError(String.Format("LookupFileWithoutExtension failed for line {0} with index {1} with error {2}", file, lineIndex, ex.ToString()));
            }
            lineIndex++;
        }
        return null;
    }




    /**
     * Converts a resource name that is compatible across multiple devices/os-s to a resource identifier that can be loaded in unity.
     */
    public string convertResourcesNameToLoadablePath_editor(string resourceName, string extensionHint = "") {
        
        if (extensionHint == null) {
            extensionHint = string.Empty;
        }
        var searchTerm = resourceName;
        var resourceFilenameForMatching = Path.GetFileNameWithoutExtension(resourceName);
        var resourceFilenameExt = System.IO.Path.GetExtension(resourceName).Replace(".", string.Empty);
        if (resourceFilenameExt == string.Empty && extensionHint != string.Empty) {
            resourceFilenameExt = extensionHint;
        }
        var resourceFilename = Path.GetFileName(resourceName);
        
        var resourcePath = searchTerm;
        if (resourcePath.Contains(string.Empty + Path.DirectorySeparatorChar)) {
            resourcePath = resourcePath.Replace(Path.DirectorySeparatorChar + resourceFilename, string.Empty);
        }

        var dataPath = Path.GetDirectoryName(UnityEngine.Application.dataPath + Path.DirectorySeparatorChar + "Resources");
        string[] files = Directory.GetFiles(dataPath, resourceFilenameForMatching + "." + resourceFilenameExt, SearchOption.AllDirectories);
        string loadableFilename = null; 
        foreach (var file in files)  {
            loadableFilename = file;
        }


        // A xib found under neither name is retried as "xib.txt". Xib results are returned as full
        // disk paths.
        if (loadableFilename == null && resourceFilenameExt == "xib") { 
            resourceFilenameExt = "xib.txt";
            files = Directory.GetFiles(dataPath, resourceFilenameForMatching + "." + resourceFilenameExt, SearchOption.AllDirectories);
            foreach (var file in files)  {
                loadableFilename = file;
            }
        }

        if (loadableFilename != null) {
            if (resourceFilenameExt != "xib" && resourceFilenameExt != "xib.txt") {
                // Other types lose the "<dataPath>/Resources/" prefix and every ".ext" occurrence.
                // For example, "/proj/Assets/Resources/ui/btn.png" gives "ui/btn".
                loadableFilename = loadableFilename.Replace(dataPath + "/Resources/", string.Empty);
                loadableFilename = loadableFilename.Replace("." + resourceFilenameExt, string.Empty);
            }
        }

        return loadableFilename;
    }

    /// <summary>
    /// Returns the name unchanged, whatever the hint.
    /// </summary>
    public string convertResourcesNameToLoadablePath_dummymode(string resourceName, string extensionHint = "")
    {
        return resourceName;
    }
    
    public bool fileExists(string file, string extHint)
    {
        // Outside the editor this answers true without any lookup. In the editor it resolves the
        // path and tries to load it.
        if(UnityEngine.Application.isEditor == false) {
            return true;
        }
        string loadablePath = convertResourcesNameToLoadablePath(file, extHint);
        return Resources.Load(loadablePath) != null;
    }

    public XmlDocument loadXMLDocument(string fileName)
    {
        // fileName must already be a Resources path; the asset is cast to TextAsset and its text
        // is parsed as XML.
        TextAsset text = (TextAsset)Resources.Load(fileName);
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(text.text);
        return xmlDocument;
    }

    public string getContentOfTextFile(string file, string extHint)
    {
        TextAsset text = (TextAsset)Resources.Load(file);
        return text.text;
    }
    #endregion Duplicate Code

    public string urlEncode(string str)
    {
        return WWW.EscapeURL(str);
    }

    public byte[] UrlEncodeToBytes(string str)
    {
        // The string is URL-escaped first, and the escaped text is then encoded as UTF-8 bytes.
        return UTF8Encoding.UTF8.GetBytes(WWW.EscapeURL(str));
    }

    public string urlDecode(string str)
    {
        return WWW.UnEscapeURL(str);
    }

    public bool viewExistsById(string id)
    {
        return viewsById.ContainsKey(id);
    }

    public UnityFacade.Image loadImage(string fileName)
    {
        return new ImageImpl()._load(fileName);
    }

    public string getValidViewId(string hintId = null)
    {
        // A free, non-empty hint is used as is. Otherwise counters from 1 are appended: with "btn"
        // and "btn1" taken, the result is "btn2", and a null hint yields "1", "2" and so on.
        if (!string.IsNullOrEmpty(hintId) && viewExistsById(hintId) == false)
            return hintId;

        int i = 0;
        while (true)
        {
            i++;
            string newViewId = hintId + i;
            if (viewExistsById(newViewId) == false) return newViewId;
        }
    }

    public ui.Timer createTimer()
    {
		if (timerList == null) {
			timerList = new List<ui.Timer> ();
		}

		ui.Timer timer = new ui.Timer();
		// The new timer is ticked by Update each frame until its _update returns true.
		timerList.Add (timer);
		return timer;
    }
}
