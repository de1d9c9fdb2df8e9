using UnityEngine;
using System;
using System.IO;
using UIData;
using UnityFacade;
using System.Reflection;
using System.Collections.Generic;

namespace ui
{
	/// <summary>
	/// Loads interface files into engine views and joins outlets to their objects. All state is
	/// static, so only one load can run at a time.
	/// </summary>
	public class UISystem
	{
		public static List<ViewController> viewControllers;
		
		public UISystem ()
		{
			
		}
		
		/// <summary>
		/// Holds the views made during the current load. It is cleared at the start and end of
		/// loadXIB, so lookups only work while a load is running.
		/// </summary>
		public static List<UnityFacade.View> tmpViewList = new List<UnityFacade.View>();
		
		/* Find a view in the current dictionary of 
			views that were just instanciated ( this 
			is so we can assign the reference correctly ) */
		public static UnityFacade.View getViewAmongstTheOnesJustCreated(string view_id)
		{
			// The first view with a matching refId wins. Repeated ids in a file resolve to the
			// earliest view created.
			foreach(View v in tmpViewList)
			{
				if(v.refId == view_id){
					return v;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Returns the root views of the file. On a null, empty or missing file it returns one 1x1
		/// placeholder view instead, so callers always get a non-empty array.
		/// </summary>
		public static UnityFacade.View[] loadXIB(string xibFile, System.Object owner=null)
		{			
			Debug.Log("Loading XIB : " + xibFile);
			
			// do not attempt to load non-existent xib files.
			if(xibFile == null || xibFile == String.Empty)
			{				
				Debug.LogError("Error: XIB File did not exist. ( xib="+xibFile+" )");
				return new View[] {View.alloc().initWithFrame( ui.Frame.make (0,0,1,1) ) };				
			}
			// The existence check runs on the name as given, before it is converted to a loadable
			// path.
			if(!Unity.fileExists(xibFile))
			{ 
				Debug.LogError("Error: XIB File did not exist. ( xib="+xibFile+" )");				
				return new View[] {View.alloc().initWithFrame( ui.Frame.make (0,0,1,1) ) };
			}
			
			// Save a temp var here so we can pass the original name to trace if needed.
			string xib_filename = xibFile;
			
			// Convert to a unity compatible path.
			xibFile = Unity.convertResourcesNameToLoadablePath(xibFile,null);	
			
			if(xibFile == null || xibFile == String.Empty)
			{
				Debug.LogError( "Error: XIB File with name could not be converted ( xib=" + ((xibFile != null) ? xibFile : "null")+ " org="+xib_filename + " )" );				
				return new View[] {View.alloc().initWithFrame( ui.Frame.make (0,0,1,1) ) };
			}
			
			// Clear temp. list.
			tmpViewList.Clear();
			
			// Clear static data on parser
			XIBParser._rootObjects.Clear();
			XIBParser._objRecords.Clear();
			
			// Parse and create structure.
			XIBParser.readXIB(xibFile);
			
			// We now have a populated _objRecords. 
			
			// This is the root object we will return from the loadXIB function ( this might change at some point.) 
			UIObject[] uiObjs = XIBParser._rootObjects.ToArray();		
			List<UnityFacade.View> roots = new List<UnityFacade.View>();
								
			// Every root object is cast to UIView. A root of any other kind throws here and stops
			// the load.
			for(int i=0;i<uiObjs.Length;i++)
			{
				UIView uiView = ((UIView)uiObjs[i]);
				UnityFacade.View ret = iterateViewAndSubviews(null, uiView, 0, i);
				roots.Add(ret);
			}
			
			// setup the background/foreground priorities of the created views
			foreach(UnityFacade.View _v in roots)
			{
				// Runs only after the whole tree is built, so the ordering covers every child.
				_v.UpdateHierachyRecusively();
			}
			
			string createdViewIDs = String.Empty;
			foreach( View v in tmpViewList )
			{
				if(createdViewIDs != String.Empty){createdViewIDs+=", ";}
				createdViewIDs += v.refId;
			}
			Debug.Log("Created views ( "+createdViewIDs+" ) numViewsCreated:"+tmpViewList.Count + " while loading : "+ Path.GetFileName(xibFile));
			
			if(owner!=null)
			{
				// A type mismatch only logs a warning. Outlets are still set by name on the object
				// given.
				if( owner.GetType().Name != XIBParser.getFilesOwnerName()) 
				{
					Debug.LogWarning("Warning: The files owner class specified was : ("+ XIBParser.getFilesOwnerName() + ") the type delivered to was : ("+ owner.GetType().Name  + ") (while loading "+Path.GetFileName(xibFile) + ") ");
				}
			}
			else
			{
				Debug.LogWarning ("Warning: No owner was specified. ( while loading "+Path.GetFileName(xibFile)+")");
			}
			
			List<IBConnectionRecord> connectionRecords = XIBParser.getAllConnectionRecords();
			foreach( IBConnectionRecord conRec in connectionRecords )
			{
				// Only outlet connections are applied. Event connections are logged and nothing
				// more is done with them.
				if( conRec.outletConnection )
				{										
					string property_name = conRec.label.Trim ();		
					System.Object destination = null;
					System.Object source = null;

					// An id equal to the file's owner id stands for the owner object passed in,
					// not for a created view.
					if(XIBParser.getFilesOwnerObjectId().Trim() == conRec.source.Trim () )
					{
						source = owner;
					} 
					else 
					{
						source = (UISystem.getViewAmongstTheOnesJustCreated( conRec.source.Trim () ));					
						if(source == null) { 
							string sourceViewIDs = String.Empty;
							foreach( View v in tmpViewList )
							{
								if(sourceViewIDs != String.Empty){sourceViewIDs+=", ";}
								sourceViewIDs += v.refId;
							}
							
							Debug.LogError("Cannot find source view ("+(conRec.source)+") amongst created views ( "+sourceViewIDs+" ) numViewsCreated:"+tmpViewList.Count); 
						}
					}
					
					// Find the socalled destination reference in the list of created views. 
					// The destination is the referer - "eg. what to set" 
					if(XIBParser.getFilesOwnerObjectId().Trim() == conRec.destination.Trim () ) 
					{
						destination = owner;
					} 
					else 
					{
						destination = (UISystem.getViewAmongstTheOnesJustCreated( conRec.destination.Trim() ));					
						if(destination == null) { 
							string destinationViewIDs = String.Empty;
							foreach( View v in tmpViewList )
							{
								if(destinationViewIDs != String.Empty){destinationViewIDs+=", ";}
								destinationViewIDs += v.refId;
							}
							
							Debug.LogError("Cannot find destination view ("+(conRec.destination)+") amongst created views ( "+destinationViewIDs+" ) numViewsCreated:"+tmpViewList.Count); 
						}
					}
					
					// set the property on the source to which we wish to give the value.
					// Source = instance -> "whom will be given the value"
					// Destination = destination reference / attribute 
					if(destination == null || source == null)
					{
						Debug.LogWarning("Warning: cannot set property : ("+ property_name + ") destination ("+conRec.destination +"=" + destination +") or source ("+conRec.source+"=" + source + ") is null. ( while loading "+Path.GetFileName (xibFile)+")" );					
					} 
					else 
					{
						// The member named by the label on source is set to destination. When the
						// owner is null, connections from the owner are skipped with a warning.
						setProp (source, destination, property_name, conRec.source, conRec.destination, xibFile);						
					}
				} 
				else if(conRec.eventConnection != null)
				{	
					Debug.Log ("Got an event connection");
				} 
				else 
				{
					Debug.LogWarning ("Warning: got a strange connection type. ( while loading "+Path.GetFileName(xibFile)+") - ( connectionId="+ conRec.connectionID+", outlet="+conRec.outletConnection+", source="+ conRec.source + ", dest="+conRec.destination + " ) ");
				}
			}
			
			// Cleared so the created views are not kept between loads.
			tmpViewList.Clear ();			
			return roots.ToArray();
		}
		
		/// <summary>
		/// Setting order is property first, then field, then a method named "set_" plus the name.
		/// Only the first that exists is used, and failures are logged, not thrown.
		/// </summary>
		public static void setProp(System.Object sourceObject, System.Object destinationObject, String propName, string conRec_source="?", string conRec_destination="?", string xibFile="not set") 
		{
			string name = propName;
			
			/* Some special cases we need to adjust. */
			if(name=="delegate"){ name = "_delegate"; }
			
			/* get the properties */
			PropertyInfo property = sourceObject.GetType().GetProperty( name  ,   BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );			
			FieldInfo field = sourceObject.GetType().GetField( name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
			

			/* get the methods */
			MethodInfo setmethod =  sourceObject.GetType().GetMethod("set_" + propName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
			
			if(property != null) {
				try
				{
					property.SetValue(sourceObject, destinationObject, null);
				}
				catch(Exception e)
				{
					Debug.LogError("Error setting property/prop   (  " +  sourceObject.GetType().Name + ":" + propName+  " ) -> ref = (" +conRec_destination+" type="+destinationObject.GetType().Name+")"  + "\n"+e);	
				}
			} 
			// If not a property - then check if its a field.
			else if(field != null)
			{
				/* found a field - set it */
				try{
					field.SetValue (sourceObject, destinationObject);
				}
				catch(Exception e)
				{
					Debug.LogError("Error setting property/field  ( " + sourceObject.GetType().Name+":"+propName + " ) -> ref = (" +conRec_destination+" type="+destinationObject.GetType().Name+")" + "\n"+e);
				}
			} 
			// If not a property r field - then check if its a special sauce setter method on the class.
			else if(setmethod != null)
			{
				try
				{
					/* used to set custom properties in special classes */
					setmethod.Invoke(sourceObject, new object[] {destinationObject});	
				}
				catch(Exception e)
				{
					Debug.LogError("Error setting property/method ( " + sourceObject.GetType().Name+":"+propName +" ) -> ref = (" +conRec_destination+" type="+destinationObject.GetType().Name+")" + "\n"+e);
				}
			} 
			else 
			{
				Debug.LogWarning ("Warning: Property not found - while trying to set prop='"+propName+"' in instance : "+conRec_source+" ( "+sourceObject.GetType().Name+" ) to referance : "+conRec_destination+" ( "+destinationObject.GetType().Name+" )   ( while loading "+Path.GetFileName(xibFile)+")");
			}
		}
				
		/* Recursively itereates a view and its subviews and creates required objects */
		public static UnityFacade.View iterateViewAndSubviews( UIView superViewData, UIView viewData, int level, int sibidx = 0)
		{			
			if(viewData == null) 
			{
				return null;
			}	
				
			int subviewCount = (viewData.subviews==null)?0:(viewData.subviews.Length);
			

			String tabs = String.Empty;
			for(int l=0;l<level;l++) { tabs+="    "; }

			
			View v = createViewImpl(superViewData, viewData, String.Empty, sibidx);			
			try
			{
				
				/* iterate the subviews recursively and create them as we go along. */
				for(int i=0;i<subviewCount;i++)
				{
					UIView subview = viewData.subviews[i];
					
					// The child views are attached by createViewImpl itself, so the value returned
					// here is not needed.
					iterateViewAndSubviews(viewData, subview, level + 1,  i);					
				}
				
			} 
			catch( Exception e ) 
			{
				Debug.LogError( " EXCEPTION : " + e.ToString() );
			}
			
			return v;
		}		
		
		/* Creates the view itself. xibHint is the filename we are loading from right now and is used for debugging purposes. */
		private static View createViewImpl(UIView superView, UIView viewData, String xibHint = "", int _siblingIndex = 0)
		{
			// set obj with the original string so that we can see the ios type in debugger during runtime.
			String obj = viewData.obj;
			
			View v = null;
			Dictionary<String,UIProperty> properties = viewData.properties;
			#region Extra properties added to the view data
			// Added to the record's own dictionary only when absent, so parsing the same data
			// again keeps the first values.
			if(!properties.ContainsKey("name"))
			{
				string name = viewData.name;
				if(name == String.Empty){ name = viewData.obj; } // use type instead.
				properties.Add("name", new UIStringProperty() { value=name });
			}			
			if(!properties.ContainsKey("siblingIndex"))
			{					
				// Stored as text, for example sibling 3 becomes "3".
				properties.Add("siblingIndex", new UIStringProperty() { value=String.Empty+_siblingIndex });
			}
			
			if(!properties.ContainsKey("id"))
			{
				string id = viewData.id;
				if(id == String.Empty){ id = "?"; }
				properties.Add("id", new UIStringProperty() { value=id });
			}		
			#endregion
					
			// check for custom classes when creating the object instance:
			string customType = XIBParser.getCustomClassNameForObjectWithRef(viewData.id);
			// A custom class name takes priority over the built-in type mapping.
			if(customType != null)
			{							
				// The custom type should in this case be a script that inherits from one of the 
				// "our" UITypes - which therefor will have a static alloc method we can call.
				Type customClassType = Unity.getAppCodeType(customType.Trim());
				
				if(customClassType == null)
				{				
					Debug.LogError ("Error: could find expected type of object to be instianciated: " + customType.Trim() + " when loading xib ("+xibHint+")");
					// This throw skips the rest of createViewImpl. The caller's catch only covers
					// children, so it reaches loadXIB.
					throw new Exception("Error: Couldnt locate custum class");
				}
				MethodInfo mi = customClassType.GetMethod ("alloc", BindingFlags.Static|BindingFlags.Public);
				if(mi == null)
				{
					Debug.LogError ("FIX ME! Custum class ( " + customType.Trim() + " - hasn't got a static method called alloc that returns an instance of its own type. )");
					v = new CustomClassHadNoAlloc();					
				} 
				else 
				{				
					v = (View)mi.Invoke (null, new object[]{ });                    
                    // The custom class is created with no arguments, so properties are set through
                    // reflection before initWithFrame uses them.
                    setProp(v, properties, "properties");					
				}
				if(v!=null)
				{
					// The init result is ignored here, unlike the built-in branches, which keep
					// the value initWithFrame returns.
					v.initWithFrame(ui.Frame.make (viewData.frame.origin[0], viewData.frame.origin[1], viewData.frame.size[0], viewData.frame.size[1]));
				} 
				else 
				{
					Debug.LogError ("Error: instance returned from alloc was null!!");				
				}			
					
			} else if(viewData.obj == "IBUITableView"){
				v = TableView.alloc ( properties ).initWithFrame( ui.Frame.make (viewData.frame.origin[0], viewData.frame.origin[1], viewData.frame.size[0], viewData.frame.size[1]) );
			} 
			else if(viewData.obj == "IBUITableViewCell")
			{
				v = TableViewCell.alloc ( properties ).initWithFrame( ui.Frame.make (viewData.frame.origin[0], viewData.frame.origin[1], viewData.frame.size[0], viewData.frame.size[1]) );
			} 
			else if (viewData.obj == "IBUIImageView") 
			{
				v = ImageView.alloc ( properties ).initWithFrame( ui.Frame.make (viewData.frame.origin[0], viewData.frame.origin[1], viewData.frame.size[0], viewData.frame.size[1]) );
			}
			else if (viewData.obj == "IBUIView") 
			{
				v = View.alloc ( properties ).initWithFrame( ui.Frame.make (viewData.frame.origin[0], viewData.frame.origin[1], viewData.frame.size[0], viewData.frame.size[1]) );
			}
			else if (viewData.obj == "IBUITextField") 
			{
				// Note: it seems UI Textfields are built with UIImage and UITextLabel's in some way ?
				v = TextField.alloc ( properties ).initWithFrame( ui.Frame.make (viewData.frame.origin[0], viewData.frame.origin[1], viewData.frame.size[0], viewData.frame.size[1]));				
				
			} 
            else if (viewData.obj == "IBUILabel")
            {
                v = Label.alloc(properties).initWithFrame(ui.Frame.make(viewData.frame.origin[0], viewData.frame.origin[1], viewData.frame.size[0], viewData.frame.size[1]));
            }
			else if (viewData.obj == "IBUIWindow")
			{
				v = Window.alloc ( properties ).initWithFrame( ui.Frame.make (viewData.frame.origin[0], viewData.frame.origin[1], viewData.frame.size[0], viewData.frame.size[1]));				
				
			} 
			else if (viewData.obj == "IBUIButton")
			{
				v = Button.alloc ( properties ).initWithFrame( ui.Frame.make (viewData.frame.origin[0], viewData.frame.origin[1], viewData.frame.size[0], viewData.frame.size[1]));				
			} 
			else if (viewData.obj == "IBUIActivityIndicatorView")
			{
				v = ActivityIndicatorView.alloc ( properties ).initWithFrame( ui.Frame.make (viewData.frame.origin[0], viewData.frame.origin[1], viewData.frame.size[0], viewData.frame.size[1]) );
			}
			// default unknown type 
			else	
			{
				Debug.LogError ("Error: Unknown viewtype in xib: " + viewData.obj);
				// Unknown types still become a plain view so the tree stays whole.
				v = View.alloc ( properties ).initWithFrame( ui.Frame.make (viewData.frame.origin[0], viewData.frame.origin[1], viewData.frame.size[0], viewData.frame.size[1]) );
			}			
			
			View parentView = null;
            // A label or cell whose initWithFrame returned null (Label and TableViewCell can) has
            // logged why; like an unknown type it becomes a plain view, so the tree stays whole.
            if (v == null) {
                v = View.alloc ( properties ).initWithFrame( ui.Frame.make (viewData.frame.origin[0], viewData.frame.origin[1], viewData.frame.size[0], viewData.frame.size[1]) );
            }
            v.refId = viewData.id;
			if(superView != null)
			{
				// The parent must already be in tmpViewList. The creation order in
				// iterateViewAndSubviews guarantees this.
				parentView = (View)getViewAmongstTheOnesJustCreated( superView.id );
                parentView.addSubview(v, false);
			} 
			
			tmpViewList.Add( v );
			return v;
		}			
	}
}
