/*
 * A Unity component that gives the UnityFacade view interface a body made of a NewGUIComponent and
 * its NewGUIRectMesh or NewGUIText siblings. Each touch callback from the component goes first to
 * the shared UnityImpl and then to one optional per-view handler. Visibility is worked out down
 * the tree through ShouldBeRendered, and render depth through UpdateRenderOrderRecursively, which
 * places every child slightly below its parent. Background images, tint, text and alpha go to the
 * rect mesh. Most calls end with MarkAsModifiedThisFrame.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;

using UnityFacade;
using ui;



/// <summary>
/// A view backed by a NewGUIComponent. addSubview and removeFromSuperview keep three links in step:
/// the subviews list, viewParent and newGuiComponent.parent, whose eventListeners follow it. The
/// transform parent follows them, except on a removal without destroy.
/// </summary>
public class ViewImpl : MonoBehaviour, UnityFacade.Shape, UnityFacade.View {
	/// <summary>
	/// Created on first use by getAnimator.
	/// </summary>
	public AnimatorImpl animator;
	/// <summary>
	/// Holds only one handler, and addEventHandler replaces it. It is called after unityImpl for
	/// each touch and visibility event.
	/// </summary>
	private ShapeEventHandler localEventHandler;
	private GameObject getPivot()
	{
		return this.gameObject;
	}
	
    public string viewId;
    public string viewType;
    public ViewImpl viewParent;
    public UnityImpl unityImpl;
	public NewGUIComponent newGuiComponent;
	/// <summary>
	/// Set only by makeRoot, and nothing here clears it.
	/// </summary>
	private bool hasBeenSetToRootView = false;
   	/// <summary>
   	/// Once true, SetBackgroundTint ignores every call, including those made through setColor.
   	/// </summary>
   	public bool hasBackgroundImage = false;
	/// <summary>
	/// An opaque object that is stored by _setInterface and handed back unchanged by _getInterface.
	/// </summary>
	private object _interface;
	
	/// <summary>
	/// Set only by removeFromSuperview(true). addSubview throws for any view whose IsDestroyed
	/// reports it.
	/// </summary>
	private bool _destroyed = false;
	
	public List<ViewImpl> subviews = new List<ViewImpl>();
	
	/// <summary>
	/// This is the view's own flag. Whether the view is actually drawn also depends on its
	/// ancestors, as ShouldBeRendered works out.
	/// </summary>
	private bool _visible = true;
	
	public string BackgroundImage = String.Empty;
	
	/// <summary>
	/// The fields are stored even when unityImpl is null. With a null unityImpl, every touch and
	/// visibility callback returns early and skips the local handler too. Setting viewType here is
	/// also what lets isRoot return the root flag.
	/// </summary>
	public virtual void InitializeView(string id, int tag, string type, UnityImpl unityImpl) {
		if (unityImpl == null){
			UnityEngine.Debug.LogWarning("No UnityImpl specified, cannot map view to id.");
		}
		else{
			unityImpl.MapViewToId(this, id);
		}
		
		this.viewId = id;
		this.viewType = type;
		this.unityImpl = unityImpl;
    }
		
	public ViewAnimator getAnimator() {
		if (animator == null) {
			this.animator = this.gameObject.AddComponent<AnimatorImpl>();
		} 
		return this.animator;
	}

	/// <summary>
	/// Only adds an empty child object named PIVOT under this view. Each call adds another one.
	/// </summary>
	public void playFlipAnimation() {
		GameObject pivot = new GameObject("pivot");
		if (pivot != null) {
			pivot.transform.parent = this.gameObject.transform;
			pivot.name = "PIVOT";
		}
	}
	
	public virtual void addEventHandler(ShapeEventHandler eventHandler) {
		this.localEventHandler = eventHandler;
	}
	
	public float getWidth() {
		return this.newGuiComponent.size.x;	
	}
	
	public float getHeight() {
		return this.newGuiComponent.size.y;	
	}
	
	public float getX() {
		// The offset read here is the one that setPosition writes.
		return this.newGuiComponent.offset.x;	
	}
	
	public float getY() {
		return this.newGuiComponent.offset.y;	
	}
	
	/// <summary>
	/// Subscribes the six private forwarders, so touches reach unityImpl and localEventHandler only
	/// after Start has run.
	/// </summary>
	public virtual void Start() {
		this.newGuiComponent.onTouchDown.Add(new UnityFacade.Action(this.OnTouchDown));
		this.newGuiComponent.onTouchLeave.Add(new UnityFacade.Action(this.OnTouchLeave));
		this.newGuiComponent.onTouchReturn.Add(new UnityFacade.Action(this.OnTouchReturn));
		this.newGuiComponent.onTouchCancel.Add(new UnityFacade.Action(this.OnTouchCancel));
		this.newGuiComponent.onTouchOther.Add(new UnityFacade.Action(this.OnTouchOther));	
		this.newGuiComponent.onTouchRelease.Add(new UnityFacade.Action(this.OnTouchRelease));
	}





	/// <summary>
	/// Goes through SetBackgroundTint, so it has no effect once a background image is set.
	/// </summary>
	public void setColor(float r, float g, float b, float a) {
        SetBackgroundTint(new UnityEngine.Color(r, g, b, a));
	}
    
    
   
    public void _setText(string strText)
    {
        NewGUIRectMesh rectMesh = this.newGuiComponent.GetComponent<NewGUIRectMesh>();
        if (rectMesh == null)
            Debug.LogError("ViewImpl has no NewGUIRectMesh component");
        else
            rectMesh.SetText(strText);
    }
	
    /// <summary>
    /// The comparison is exact and case-sensitive, so any other string leaves the anchor as it was.
    /// </summary>
    public void _setTextAlignment(string aligmentMode="left")
    {
        NewGUIRectMesh rectMesh = this.newGuiComponent.GetComponent<NewGUIRectMesh>();
        if (rectMesh == null)
            Debug.LogError("ViewImpl has no NewGUIRectMesh component");
        else 
        {
            if (aligmentMode == "left")
                rectMesh.Anchor = TextAnchor.UpperLeft;
            if (aligmentMode == "right")
                rectMesh.Anchor = TextAnchor.UpperRight;
            if (aligmentMode == "center")
                rectMesh.Anchor = TextAnchor.UpperCenter;
        }
    }
    
    
    public void _setVerticalTextAlignment(string aligmentMode="center")
    {
        NewGUIRectMesh rectMesh = this.newGuiComponent.GetComponent<NewGUIRectMesh>();
        if (rectMesh == null)
            Debug.LogError("ViewImpl has no NewGUIRectMesh component");
        else
        {
        }
    }
    
    public void _setTextShadow(int[] shadowOffsetXY , float r, float g, float b, float a)
    {
        NewGUIRectMesh rectMesh = this.newGuiComponent.GetComponent<NewGUIRectMesh>();
        if (rectMesh == null)
            Debug.LogError("ViewImpl has no NewGUIRectMesh component");
        else
        {
        }
    }
    
    
    /// <summary>
    /// Changes the mesh alpha on its own, apart from the tint colour.
    /// </summary>
    public void setAlpha(float a)
    {
        NewGUIRectMesh rectMesh = this.newGuiComponent.GetComponent<NewGUIRectMesh>();
        if (rectMesh == null)
            Debug.LogError("ViewImpl has no NewGUIRectMesh component");
        else
        {
            rectMesh.SetMeshAlpha(a);
        }
    }
	
	
	/// <summary>
	/// Each forwarder notifies unityImpl first and then the local handler. A missing unityImpl
	/// silences both.
	/// </summary>
	private void OnTouchDown() {
		if (this.unityImpl == null) { return; }
		this.unityImpl.OnTouchDown(this);
		if (this.localEventHandler != null) {
			this.localEventHandler.OnTouchDown(this);
		}
	}
	
	private void OnTouchLeave() {
		if (this.unityImpl == null) { return; }
		this.unityImpl.OnTouchLeave(this);
		if (this.localEventHandler != null) {
			this.localEventHandler.OnTouchLeave(this);
		}
	}
	
	
	private void OnTouchReturn() {
		if (this.unityImpl == null) { return; }
		this.unityImpl.OnTouchReturn(this);	
		if (this.localEventHandler != null) {
			this.localEventHandler.OnTouchReturn(this);
		}
	}
	
	private void OnTouchCancel() {
		if (this.unityImpl == null) { return; }
		this.unityImpl.OnTouchCancel(this);	
		if (this.localEventHandler != null) {
			this.localEventHandler.OnTouchCancel(this);
		}
	}
	
	private void OnTouchOther() {
		if (this.unityImpl == null) { return; }
		this.unityImpl.OnTouchOther(this);	
		if (this.localEventHandler != null) {
			this.localEventHandler.OnTouchOther(this);	
		}
	}
	
	private void OnTouchRelease() {
		if (this.unityImpl == null) { return; }
		this.unityImpl.OnTouchRelease(this);
		if (this.localEventHandler != null) {
			this.localEventHandler.OnTouchRelease(this);
		}
	}
	/// <summary>
	/// Called on every visibility refresh with the computed effective visibility, not just when the
	/// value changes, so handlers may see OnVisible or OnHidden repeatedly.
	/// </summary>
	private void OnVisChanged(bool val) {
		if (this.unityImpl == null) { return;  }
		if (val) {
			this.unityImpl.OnVisible(this);		
			if (this.localEventHandler != null) {
				this.localEventHandler.OnVisible(this);
			}
		}
		else {
			this.unityImpl.OnHidden(this);
			if (this.localEventHandler != null) {
				this.localEventHandler.OnHidden(this);
			}
				
		}
	}
	
	public void setPosition(float x, float y) {
	    this.newGuiComponent.offset.x = x ;
		this.newGuiComponent.offset.y = y;
		this.newGuiComponent.MarkAsModifiedThisFrame();
	}
	
	public void setClipsChildren(bool val) {
		this.newGuiComponent.clipChildren = val;
		this.newGuiComponent.MarkAsModifiedThisFrame();
	}
	
	
	/// <summary>
	/// Returns false with a warning when InitializeView has not set viewType, even if makeRoot set
	/// the flag.
	/// </summary>
	public bool isRoot() {
	    if (this.viewType == null) 
		{
	        UnityEngine.Debug.LogWarning("View (GameObject: " + gameObject.name + ") has not been initialized: As a result, view is not root");
	        return false;
	    }
	    return this.hasBeenSetToRootView;
	}
	
	public string getId() {
	    return this.viewId;
	}
	
	/// <summary>
	/// Depth is placed along the local y axis of the component's game object, relative to its
	/// parent transform.
	/// </summary>
	public void SetDepthOffset(float depthOffset)
	{
		GameObject go = this.newGuiComponent.gameObject;
		Vector3 offset = new Vector3(0,depthOffset,0);
		go.transform.localPosition = offset;
	}
	
	
	/// <summary>
	/// Climbs to the top of the chain. Render order is rebuilt only when that top view is a root
	/// that is visible and rendered; otherwise nothing changes.
	/// </summary>
	public void UpdateHierachyRecusively()
	{
		 ViewImpl root = SelectRoot();
					//call as root if this is valid
		if (root.isRoot() && root.isVisible() && root.ShouldBeRendered())
		{
			root.UpdateRenderOrderRecursively();
			
		}
	}
	
	public void UpdateRenderOrderRecursively()
	{
		//The each update should always start at root
		int childCount = this.subviews.Count;
		for (int i = 0; i < childCount; i++)
		{
			ViewImpl impl = this.subviews[i];
			// With three children the offsets are -1/4, -2/4 and -3/4, that is -0.25, -0.5 and
			// -0.75. Every value stays strictly between -1 and 0, however many children there are.
			float depthOffset = ((float)-(i+1)) / ((float)(childCount+1));
			impl.SetDepthOffset(depthOffset); 	
        	impl.UpdateRenderOrderRecursively();
		}
	}
	
	/// <summary>
	/// Draws in the order that UpdateRenderOrderRecursively gives: this view under its subviews, and
	/// each subview under the ones after it.
	/// </summary>
	public void DrawOnGUIRecursively()
	{
		this.newGuiComponent.GetComponent<NewGUIRectMesh>().DrawOnGUI();
		foreach (ViewImpl impl in this.subviews)
			impl.DrawOnGUIRecursively();
	}
	
	public virtual void addSubview(UnityFacade.View subview, bool _updateHierachy = true) 
	{
		// A destroyed view throws, while a null view only logs. A getImpl result that is not a
		// ViewImpl is logged and ignored.
		if (subview != null && subview.IsDestroyed())
			throw new Exception("Cannot add a view that is allready destroyed");
		if (subview == null){
			Debug.LogError("Error: cannot add subview that was null");
			return;
		}
		ViewImpl impl = null;
		
		try {
			impl = (ViewImpl) subview.getImpl();
		}
		catch(Exception e) {
			Debug.LogError("Exception while adding subview\n" + e.ToString());
			return;
		}
		

		
		// A view that already has a parent leaves that parent's list first, so it is listed once,
		// after its new siblings.
		if (impl.viewParent != null)
			impl.viewParent.removeSubviewFromContainer(impl);
		this.subviews.Add(impl);
		UnityEngine.Debug.Log("Impl: " + impl);
		UnityEngine.Debug.Log("ViewImpl.transform: " + this.transform);
		// Resets the child's local pose under the new parent's transform.
		impl.AttachToTransform(this.transform);
		impl.viewParent = this;
		impl.newGuiComponent.SetParent(this.newGuiComponent);
		// Runs after viewParent is set, so that ShouldBeRendered sees the new ancestors.
		impl.UpdateNewGuiRenderedRecursively();
		// Passing false lets a caller add many subviews and then call UpdateHierachyRecusively
		// once.
		if (_updateHierachy)
			UpdateHierachyRecusively();
	}
	
	/// <summary>
	/// Only takes the view out of the list and re-spaces the remaining children. The callers update
	/// viewParent and the component parent themselves.
	/// </summary>
	public void removeSubviewFromContainer(UnityFacade.View subview)
	{
		ViewImpl impl = (ViewImpl) subview.getImpl();
		if (!this.subviews.Contains(impl)) {
			throw new Exception("Error view not part of container");
		}
		this.subviews.Remove(impl);
		UpdateRenderOrderRecursively();
	}
	
	
	/// <summary>
	/// The view returned may not be flagged as root. It is simply the one with no viewParent.
	/// </summary>
	public ViewImpl SelectRoot()
	{
		ViewImpl impl = this;
		while (impl.viewParent != null) {
			impl = impl.viewParent;
		}
		return impl;
	}

	/// <summary>
	/// Refreshes this whole subtree, because descendants inherit the result through
	/// ShouldBeRendered.
	/// </summary>
	public void setVisible(bool value) {
		this._visible = value;
		this.UpdateNewGuiRenderedRecursively();
	}
	
	public bool isVisible() {
		return this._visible;
	}
	
	public void AttachToTransform(Transform t)
	{
		this.transform.parent = t;
		this.transform.localPosition = new UnityEngine.Vector3(0, -1, 0);
		this.transform.localScale = UnityEngine.Vector3.one;
		this.transform.localRotation = UnityEngine.Quaternion.identity;
	}
	
	/// <summary>
	/// Throws when there is no parent.
	/// </summary>
	public void removeFromSuperview(bool andDestroy = false) {
		Debug.LogWarning("Removeing subview from parent : " + this.name);
		if (this.viewParent == null) {
			throw new Exception("Cannot remove a view from a null parent");
		}
		this.viewParent.removeSubviewFromContainer(this);
		// The links are cleared before the refresh, so a detached non-root view is then rendered
		// by its own _visible flag alone.
		this.newGuiComponent.SetParent(null);
		this.viewParent = null;
		this.UpdateNewGuiRenderedRecursively();
		
		if (andDestroy)					// marks the shape for destruction
		{
			// Once this flag is set, addSubview refuses the view, even though Destroy only takes
			// effect later in the frame.
			_destroyed = true;
			this.gameObject.transform.parent = null;
			Destroy(this.gameObject);
		}
	}
	
	/// <summary>
	/// The result is this view's flag ANDed with every ancestor's flag up to a root or to the top.
	/// For example, a visible child under a hidden parent gives false.
	/// </summary>
	public virtual bool ShouldBeRendered() {
		if (isRoot())
			return this._visible;
		if (this.viewParent != null) {
			return this.viewParent.ShouldBeRendered() && this._visible;
		} 
		return this._visible;
	}
	
	private void UpdateNewGuiRenderedRecursively() {
		bool shouldBeRendered = this.ShouldBeRendered(); 
		this.OnVisChanged(shouldBeRendered);
		this.newGuiComponent.visible = shouldBeRendered;
		foreach (ViewImpl impl in this.subviews) {
			impl.UpdateNewGuiRenderedRecursively();
		}		
		// Marked after the children have been refreshed.
		this.newGuiComponent.MarkAsModifiedThisFrame(); 
	}
	
	
	
    public void _setBackgroundImage(string fileName)
    {
        // A null or empty name only logs an error and returns.
        if (fileName == null || fileName == String.Empty)
        {
            UnityEngine.Debug.LogError("Error setting background image no file given (fileName=null)");
            return;
        }
        
		fileName = Path.GetFileName(fileName);				//retrive only file name (in case full path was supplied)

		string dotlessFileName = fileName;
        //strip off extensiosn to make sure string can be converted
		string[] nameParts = dotlessFileName.Split('.');
        string extension = String.Empty;
        dotlessFileName = String.Empty;
		// Everything after the last dot becomes the extension. For example, "dir/bg.tiles.png"
		// gives "bg.tiles" and "png", while "bg" gives "bg" with an empty extension.
		for (int i = 0;i < nameParts.Length;	i++) 
		{
            if (i + 1 >= nameParts.Length && nameParts.Length > 1)
                extension = nameParts[i];
            else
                dotlessFileName += (i > 0 ? ".": "") + nameParts[i];
		}
		
		dotlessFileName = this.unityImpl.convertResourcesNameToLoadablePath(dotlessFileName, extension);
		
		// A null result from convertResourcesNameToLoadablePath leaves the image, tint and flag
		// unchanged.
		if (dotlessFileName != null) {
			this.BackgroundImage = dotlessFileName;

            NewGUIRectMesh rectMesh = this.newGuiComponent.GetComponent<NewGUIRectMesh>();
            if (rectMesh == null)
                Debug.LogError("ViewImpl has no NewGUIRectMesh component");
            else
            {
                rectMesh.LoadResourceSprite(dotlessFileName);
                // The tint is set before the flag, because SetBackgroundTint returns early once
                // the flag is true. If an image was already set, this white tint is skipped.
                this.SetBackgroundTint(new UnityEngine.Color(1f, 1f, 1f, 1f));

                this.hasBackgroundImage = true;
            }
		}
		
	}
	
    /// <summary>
    /// Expects image.getImpl() to be an ImageImpl and casts it directly. The tint ordering is the
    /// same as in the string overload.
    /// </summary>
    public void _setBackgroundImage(ui.Image image)
    {
        NewGUIRectMesh rectMesh = this.newGuiComponent.GetComponent<NewGUIRectMesh>();
        if (rectMesh == null)
            Debug.LogError("ViewImpl has no NewGUIRectMesh component");
        else
        {
            ImageImpl imgImpl = (ImageImpl)image.getImpl();
            BackgroundImage = image.fileName();
            rectMesh.LoadResourceSprite(imgImpl._tex, image.fileName());
            this.SetBackgroundTint(new UnityEngine.Color(1f, 1f, 1f, 1f));
            this.hasBackgroundImage = true;
        }

    }
	
    
    public void SetBackgroundTint(UnityEngine.Color c)
    {
        if (this.hasBackgroundImage) return; //return to prevent resetting the background color if it contains an image.
        
        NewGUIRectMesh rectMesh = this.newGuiComponent.GetComponent<NewGUIRectMesh>();
        if (rectMesh == null)
            Debug.LogError("ViewImpl has no NewGUIRectMesh component");
        else
        {
            rectMesh.SetTintColor(c);
        }
    }
    
    /// <summary>
    /// Uses NewGUIText, whereas _setText writes to the NewGUIRectMesh.
    /// </summary>
    public void SetText(string text)
    {
        NewGUIText textComp = this.newGuiComponent.GetComponent<NewGUIText>();
        if (textComp == null)
            Debug.LogError("ViewImpl has no NewGUIText component");
        else
        {
            textComp.text = text;
            textComp.MarkAsModifiedThisFrame();
        }
    }
	
	
	
	public virtual void setSize(float w, float h) {
		this.newGuiComponent.size.x = w; 
		this.newGuiComponent.size.y = h;
        this.newGuiComponent.MarkAsModifiedThisFrame();
	}
	
	/// <summary>
	/// A view without viewType passes the check below, because isRoot returns false for it.
	/// </summary>
	public void makeRoot() {
		if (this.isRoot()) {
			UnityEngine.Debug.LogError("Error: View is allready root");
			return ;
		}
		hasBeenSetToRootView = true;
		// Relies on Unity's bool conversion, which is false for a null or destroyed object.
		if ((bool)this.unityImpl)
		{
			if (this.newGuiComponent != null && this.unityImpl.input != null)
				this.newGuiComponent.inputController = this.unityImpl.input;
			else
				Debug.LogWarning("Warning: No new gui component available or no input avilable when making into root.");
					
			// True here unless viewType is null. In that case the flag stays set but the view is
			// not attached to rootTransform.
			if (this.isRoot()) {
				AttachToTransform(this.unityImpl.rootTransform);
			}
		}
		else
		{
			UnityEngine.Debug.LogWarning("Warning: No unity impl set when making view into root");
		}
	}
	
	/// <summary>
	/// addSubview and removeSubviewFromContainer cast this result back to ViewImpl.
	/// </summary>
	public UnityFacade.View getImpl() {
		return this;
	}
	
	/// <summary>
	/// Click actions go straight to the component, not through unityImpl or localEventHandler.
	/// </summary>
	public void AddClickAction(UnityFacade.Action _action)
	{
		UnityFacade.View _view = this.getImpl();

        ViewImpl _viewImpl = (ViewImpl)_view;
        NewGUIComponent _component = _viewImpl.newGuiComponent;

		_component.AddClickAction(_action);
	}
	
	public void _setInterface(System.Object o)
	{
        _interface = o;
    }
	
	public System.Object _getInterface()
	{
		return _interface;
	}

	public bool IsDestroyed()
	{
		return _destroyed;
	}

}
