/*
 * Wraps a backing UnityFacade.View, created by initWithFrame through global::Unity.createView, in
 * a View class whose geometry, color, hierarchy and event calls forward to that backing view. A
 * ViewController is bound to a View through its view setter, which registers a
 * ViewControllerBindings handler so the backing view's visibility events run the controller's
 * appear and disappear hooks. Window is a View that clips its children, makes itself root and
 * shows its root view controller's view as a subview; GetRoot keeps one such window in a static
 * field. The call order is alloc with optional properties, then initWithFrame, then the other
 * methods, since most of them dereference the backing view without a check.
 */
namespace ui {
using System;
using System.Collections.Generic;

using UnityFacade;
using UnityEngine;

using UIData;

public class View : Shape,UnityFacade.View
{
    /// <summary>
    /// Null until initWithFrame succeeds or the constructor receives a view; getX, setPosition,
    /// removeFromSuperview and similar forwarders dereference it unchecked, while addSubview,
    /// UpdateHierachyRecusively and getImpl check it first.
    /// </summary>
    public UnityFacade.View _internalView = null;

	/// <summary>
	/// Added to the backing view as an event handler by _setViewController; the touch callbacks do
	/// nothing, and only visibility changes reach the controller.
	/// </summary>
	public class ViewControllerBindings : ShapeEventHandler {

        public ViewController _viewController = null;
        public View _view = null;


		public ViewControllerBindings(ViewController vctrl,View v) {

			_viewController = vctrl;
            _view = v;

		}

        public void OnTouchDown(UnityFacade.View source)
        {

        }
        public void OnTouchLeave(UnityFacade.View source)
        {

        }
        public void OnTouchReturn(UnityFacade.View source)
        {

        }
        public void OnTouchCancel(UnityFacade.View source)
        {

        }

        public void OnTouchOther(UnityFacade.View source)
        {

        }
        public void OnTouchRelease(UnityFacade.View source)
        {

        }

        /// <summary>
        /// The will and did hooks run back to back on the same event, so a controller sees
        /// viewWillAppear and viewDidAppear with nothing in between; OnHidden pairs the disappear
        /// hooks the same way.
        /// </summary>
        public void OnVisible(UnityFacade.View source)
        {
            if (_viewController != null)
            {
                _viewController.viewWillAppear();
                _viewController.viewDidAppear();
            }
            else
            {
                // A view bound with a null controller, as the ViewController.view setter does to
                // the view it replaces, only logs this warning on visibility events.
                UnityEngine.Debug.LogWarning("Warning: No viewcontroller available");
            }
        }
        public void OnHidden(UnityFacade.View source)
        {
            if (_viewController != null)
            {
                _viewController.viewWillDisappear();
                _viewController.viewDidDisappear();
            }
            else
            {
                UnityEngine.Debug.LogWarning("Warning: No viewcontroller available");
            }
        }

	}

    public ViewControllerBindings _bind = null;

	/// <summary>
	/// The keys read in this class are "backgroundColor", cast to UIBackgroundColor, and "name",
	/// "siblingIndex" and "id", each cast to UIStringProperty; it stays null when alloc gets no
	/// dictionary.
	/// </summary>
	protected Dictionary <string,UIData.UIProperty> properties = null;

    /// <summary>
    /// Used as the id part of the view name only when properties has no "id" key.
    /// </summary>
    public string refId;

	public View (UnityFacade.View v=null) {

        _internalView = v;

	} 


	/// <summary>
	/// The object initializer sets properties after the constructor has run, and no backing view is
	/// made here, so initWithFrame must follow before the view is used.
	/// </summary>
	static public View alloc(  Dictionary<string,UIData.UIProperty> properties=null ) {
		return new View (null) {
			properties = properties,
		};
	}

   


    /// <summary>
    /// This and the other underscore text setters throw on every call; the message directs callers
    /// to the implementation that getImpl returns.
    /// </summary>
    public void _setText(string strText)
    {
        throw new Exception("call onl internal impl only");
    }
    public void _setTextAlignment(string aligmentMode= "left")
    {
        throw new Exception("call onl internal impl only");
    }
    public void _setVerticalTextAlignment(string alignmentMode = "center")
    {
        throw new Exception("call onl internal impl only");
    }
    public void _setTextShadow(int[] shadowOffsetXY,float r, float g, float b, float a)
    {
        throw new Exception("call onl internal impl only");
    }



	/// <summary>
	/// Any exception is logged and swallowed, and this is returned either way, so the backing view
	/// may still be null or set up only in part.
	/// </summary>
	public virtual View  initWithFrame( Frame _frame ) {

        try {

            _internalView = global::Unity.createView(ViewTypes.View, global::Unity.getValidViewId("v"), getValidViewName("View") ,0,null, null);

            _internalView.setSize(_frame.size.width, _frame.size.height);
            _internalView.setPosition(_frame.origin.x, _frame.origin.y);
            _internalView.setClipsChildren(false);

            // The cast sits outside the inner try, so a "backgroundColor" entry of another
            // property type throws into the outer handler after size and position have already
            // been applied.
            UIBackgroundColor c = (properties != null && properties.ContainsKey("backgroundColor") == true) ? (UIBackgroundColor)properties["backgroundColor"] : null;
            if (c != null)
            {
                try
                {
                    float r = c.r;
                    float g = c.g;
                    float b = c.b;
                    float a = c.a;
                    _internalView.setColor(r, g, b, a);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.Log(e);
                }
            }
         
	     } catch (Exception e) {
		    UnityEngine.Debug.Log(e);
	     }

	       return this;

	}

    /// <summary>
    /// Name, sibling index and id each fall back on their own, so a failing or empty property
    /// affects only its own part of the result.
    /// </summary>
    public string getValidViewName( string nameHint ) {

        // A null or empty hint becomes "?", so the name part is never empty.
        if (nameHint == null || nameHint == System.String.Empty)
        {
            nameHint = "?";
        }

        string name = System.String.Empty;
        if (properties != null && properties.ContainsKey("name"))
        {
            try
            {
                name = ((UIStringProperty)properties["name"]).value;
            }
            catch (Exception e)
            {
                name = System.String.Empty;
                UnityEngine.Debug.Log(e);
            }
        }

        if (name == System.String.Empty)
        {
            name = nameHint;
        }

        string index = "0";
        if (properties != null && properties.ContainsKey("siblingIndex"))
        {
            try
            {
                index = ((UIStringProperty)properties["siblingIndex"]).value;
            }
            catch (Exception e)
            {
                index = System.String.Empty;
                UnityEngine.Debug.Log(e);
            }
        }

        // An index that is empty after a failed cast takes the hint, so hint "View" with no name
        // property gives "#View View ref=?".
        if (index == System.String.Empty)
        {
            index = nameHint;
        }


        // An "id" property wins over refId even when its value is empty; only when the key is
        // absent does a null or empty refId become "?".
        string id = refId;
        if (properties != null && properties.ContainsKey("id"))
        {
            try
            {
                id = ((UIStringProperty)properties["id"]).value;
            }
            catch (Exception e)
            {
                id = "?";
                UnityEngine.Debug.Log(e);
            }
        }
        else
        {
            if (id == null || id == System.String.Empty)
            {
                id = "?";
            }
        }

        // The name is built as "#index name ref=id". For example, name "Header", siblingIndex "2"
        // and id "btn" give "#2 Header ref=btn". With no properties at all and no refId, the hint
        // "View" gives "#0 View ref=?".
        return "#"+index+" "+name+" ref="+id;
    }


	/// <summary>
	/// Each call adds a fresh bindings handler to the backing view, and _bind keeps only the
	/// latest; a null controller yields bindings that only warn.
	/// </summary>
	public void _setViewController(ViewController _viewController) {
		
		_bind = new ViewControllerBindings(_viewController,this);
        _internalView.addEventHandler(_bind);

	}

	public void addEventHandler( ShapeEventHandler eventHandler ) {

		_internalView.addEventHandler( eventHandler );

	}


	public float getX(){return _internalView.getX();}
	public float getY(){return _internalView.getY();}
	public float getWidth(){return _internalView.getWidth();}
	public float getHeight(){return _internalView.getHeight();}

	public void setPosition(float x, float y){ _internalView.setPosition(x,y); }
	public void setClipsChildren(bool val) { _internalView.setClipsChildren(val);  }

    public void setVisible(bool value) { _internalView.setVisible(value); }

    public void setSize(float w, float h){ _internalView.setSize(w,h); }

	/// <summary>
	/// The setter moves first and then resizes, and the getter rebuilds the Frame from the backing
	/// view's current values on each read.
	/// </summary>
	public Frame frame {

        
		set{
			setPosition( value.origin.x ,  value.origin.y );
			setSize( value.size.width, value.size.height );
		}

		get{
			return Frame.make( getX(), getY(), getWidth(),  getHeight());
		}

	}


	public void setColor(float r,float g, float b, float a){

        _internalView.setColor(r,g,b,a);

    }

    public ViewAnimator getAnimator() {return _internalView.getAnimator();}

	public void setAlpha(float a){
        _internalView.setAlpha(a);
    }

	public bool isRoot(){ return _internalView.isRoot(); }
    public string getId() {
        return _internalView.getId();
    }

	/// <summary>
	/// Each of the three guards logs an error and returns without adding; the subview's
	/// implementation object, not its wrapper, is what gets attached.
	/// </summary>
	public void addSubview( UnityFacade.View a , bool _updateHierachy=true) {
        if (_internalView == null)
        {
            UnityEngine.Debug.LogError("Error: internal view (" + GetType().Name + ") has no implementation!!");
            return;
        }

        if (a == null)
        {
            UnityEngine.Debug.LogError("Error: Adding subview to view. Subview was null");
            return;
        }

        if (a.getImpl() == null)
        {
            UnityEngine.Debug.LogError("Error: subview has no implementaion!!");
            return;
        }

        _internalView.addSubview(a.getImpl(), _updateHierachy);
    }

    public void UpdateHierachyRecusively()
    {
        if (_internalView != null)
        {
            _internalView.UpdateHierachyRecusively();
        }
    }

    public void removeFromSuperview(bool andDestroy = false)
    {
        _internalView.removeFromSuperview(andDestroy);
	}

    public void _setBackgroundImage(string fileName){
        throw new Exception("_setBackground Image is only means to be called on implementaion not on instance");
    }
    public void _setBackgroundImage( Image img ){
        throw new Exception("_setBackground Image is only means to be called on implementaion not on instance");
    }

    /// <summary>
    /// Returns the stored UIProperty uncast, or null when there is no dictionary or no such key.
    /// </summary>
    public UIProperty getProperty(string name)
    {

        if (properties == null) { return null; }

        if (!properties.ContainsKey(name))
        {
            return null;
        }
        else return properties[name];

    }



    public void makeRoot()
    {
        _internalView.makeRoot();
    }



    /// <summary>
    /// View interface requirements.
    /// </summary>
    /// <returns>The impl.</returns>

    public UnityFacade.View getImpl() {

        // Before initWithFrame this returns null; otherwise the backing view's own getImpl decides
        // the result.
        if (_internalView == null)
        {
            return null;
        }
     
        return _internalView.getImpl();
	}

	public void AddClickAction(UnityFacade.Action eventHandler)
	{
		// getImpl is not null-checked here, so the view must be initialized first.
		getImpl().AddClickAction(eventHandler);

	}

    public void _setInterface(object o)
    {
        throw new Exception("Error set interface cannot be called on Interface class");
    }
    public object _getInterface()
    {
        throw new Exception("Error get interface can only be called from implementation class");
    }

    public bool IsDestroyed()
    {
        return _internalView.IsDestroyed();
    }
	
}

/// <summary>
/// The lifecycle methods are empty virtuals for subclasses; initWithNibName calls viewDidLoad, and
/// the bindings call the appear and disappear hooks.
/// </summary>
public class ViewController {
    public View _view = null;

    public ViewController() {

	}

    public View view {

        // The old view is rebound to a null controller before the new one is bound; assigning null
        // throws a NullReferenceException on the second call, after _view is already null.
        set {

            if (_view != null)
            {
                _view._setViewController(null);
            }
            _view = value;
            _view._setViewController(this);
        }

        get {
            return _view;
        }
    }
	
    /// <summary>
    /// The bundle argument is not used; loading always goes through Bundle.mainBundle() with this
    /// controller as owner, and viewDidLoad runs only if view is non-null afterwards.
    /// </summary>
    public ViewController initWithNibName(string xibFile,Bundle bundle=null) {

        Bundle.mainBundle().loadNibNamed(xibFile, this, null);

        if (view == null)
        {
            UnityEngine.Debug.LogError("Error: no connection to view found for file owner : " + GetType().Name + " in xib = " + xibFile);
            return this;
        }

        if (this != null && view != null)
		{
            viewDidLoad();
		}
        return this;
    }

    public virtual void viewDidLoad(){

	}
	public virtual void viewDidUnload(){

	}
	public virtual void viewWillAppear(){
	}
	public virtual void viewDidAppear(){
	}
	public virtual void viewWillDisappear(){
	}
	public virtual void viewDidDisappear(){
	}
	public void presentModalViewController( ViewController vc , bool animated) {

	}
}

/// <summary>
/// A View that clips its children, becomes the root view and holds one root view controller whose
/// view is its subview.
/// </summary>
public class Window : View {

    private ViewController _rootViewController = null;
    public Window() : base(null) { }

    /// <summary>
    /// Cache read and refilled by GetRoot.
    /// </summary>
    static Window rootWindow = null;



    static public Window alloc( Dictionary<string, UIData.UIProperty> properties = null)
	{
        return new Window(){

            properties = properties,
            
        };
	}

    static public Window GetRoot()
    {
        // The root window is made once and kept until its native view is gone, as after a scene
        // load; then the next call makes a new one.
        if (rootWindow != null && (rootWindow.getImpl() as UnityEngine.Object) != null)
            return rootWindow;
        rootWindow = Window.alloc (null);

        // With rotate set, width and height are swapped: if Screen.w is 1920 and Screen.h is 1080,
        // the window is 1080 wide and 1920 tall.
        bool rotate = true;
        Frame rect;
        if (rotate == true)
            rect = Frame.make(0, 0, Screen.h, Screen.w);
        else
            rect = Frame.make(0, 0, Screen.w, Screen.h);

        // rootWindow is typed Window, so this calls Window.initWithFrame, which hides the View
        // version rather than overriding it.
        rootWindow.initWithFrame(rect);
        rootWindow.setClipsChildren(true);
        rootWindow.makeKeyAndVisible();

        rootWindow.backgroundColor = Color.whiteColor();

        return rootWindow;

    }

    /// <summary>
    /// Unlike View.initWithFrame, this ignores the "backgroundColor" property, clips children, and
    /// returns null rather than this when an exception is caught.
    /// </summary>
    public new virtual Window initWithFrame(Frame _frame)
    {

        try
        {

            _internalView = global::Unity.createView(ViewTypes.View, global::Unity.getValidViewId("w"), getValidViewName("Window"), 0,null, null);

            _internalView.setSize(_frame.size.width , _frame.size.height);
            _internalView.setPosition (_frame.origin.x, _frame.origin.y);
			_internalView.setClipsChildren (true);

            return this;

        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Exception : " + e.ToString());
        }
        return null; 
    }

	/// <summary>
	/// A window that is already root only logs an error; otherwise it becomes root, and setVisible
	/// is never called here.
	/// </summary>
	public void makeKeyAndVisible() {

        try
        {
            if (_internalView.isRoot() == true)
            {
                UnityEngine.Debug.LogError("Error: Window is allready key window");
                return;
            }

            _internalView.makeRoot();
        }catch(Exception e){
            UnityEngine.Debug.LogError("Exception : " + e.ToString());
        }
		return;
	}

    /// <summary>
    /// The setter only stores the value; nothing in the shown code passes it to the backing view's
    /// setColor.
    /// </summary>
    Color _backgroundColor = new Color();

    public Color backgroundColor {
        get { return _backgroundColor; }
        set { _backgroundColor = value; }
    }

    public ViewController rootViewController {
        get { return _rootViewController; }

        // A null value throws at value.view; assigning the current controller again does nothing,
        // and a replaced controller's view is removed without being destroyed before the new view
        // is added with a hierarchy update.
        set {

            if(value.view == null) {
                UnityEngine.Debug.LogError("Unable to set root view controller becourse the controller had no view set.");
                return;
            }

            if (_rootViewController != value)
            {
                bool controller_changed = false;
                if (_rootViewController != null)
                    controller_changed = true;

                if (controller_changed == true)
                {
                    try
                    {
                        _rootViewController.view.removeFromSuperview(false);
                    }
                    catch (System.Exception e)
                    {
                        UnityEngine.Debug.Log(e);
                    }
                }

                _rootViewController = value;
                addSubview(_rootViewController.view, true);
            }
        }
    }
}


}
