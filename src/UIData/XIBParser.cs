/*
 * Turns an Interface Builder XIB archive, which is XML, into a tree of UIObject models plus lookup
 * tables for object names, custom class names and connections. exec loads the document and checks
 * the archive's type and version. It then reads the object container into the static _objRecords,
 * flattenedProperties and connectionRecords before it walks the root objects. The per-class parse
 * methods recurse through controllers, views and subviews, and each calls getProperties and
 * enumProperties to turn child elements into UIProperty entries and into frame, alpha and
 * interaction fields. All state is static and shared, so the public getters keep seeing one file's
 * results until another parse or cleanup replaces them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Newtonsoft.Json;
using System.Text;
using System.Globalization;

namespace UIData
{
	/// <summary>
	/// Every member is static, and the instance constructor is empty, so an instance holds no state
	/// of its own.
	/// </summary>
	public class XIBParser
	{
		/// <summary>
		/// Paired with _VERSION by index: checkVersion accepts an archive only when its type equals
		/// _TYPE[i] and its version equals _VERSION[i] for the same i. That gives four accepted
		/// pairs, each of the two types with 7.10 and with 8.00.
		/// </summary>
		private static string[] _TYPE = new string[]{
			"com.apple.InterfaceBuilder3.CocoaTouch.XIB",
			"com.apple.InterfaceBuilder3.CocoaTouch.XIB",
			"com.apple.InterfaceBuilder3.CocoaTouch.iPad.XIB",
			"com.apple.InterfaceBuilder3.CocoaTouch.iPad.XIB"
		};
		/// <summary>
		/// Defaults to true, so every trace call writes to Console until a caller turns it off.
		/// </summary>
		public static bool debugOn = true;

		private static string[] _VERSION = new string[]{
			"7.10","8.00","7.10","8.00"
		};

		// current version
		public static string cur_ver = string.Empty;
		/// <summary>
		/// Root views and controllers, appended in document order by parseRootObject. exec only
		/// adds to this list, so entries from earlier files stay in it until cleanup runs.
		/// </summary>
		public static List<UIObject> _rootObjects = new List<UIObject>();
		/// <summary>
		/// One entry per IBObjectRecord, appended by parseOrderedObject and scanned linearly by the
		/// name and owner lookups. Like _rootObjects, it grows across exec calls unless cleanup is
		/// called between them.
		/// </summary>
		public static List<UIObjectRecord> _objRecords = new List<UIObjectRecord>();
		/// <summary>
		/// getCustomClassNameForObjectWithRef and getFilesOwnerName look up keys of the form
		/// "&lt;objectID&gt;.CustomClassName" here. parseFlattenedProperties replaces the whole
		/// dictionary on each parse.
		/// </summary>
		public static Dictionary<string,string> flattenedProperties = new Dictionary<string,string>();
		/// <summary>
		/// Replaced as a whole by parseConnectionRecords once all records of a file have been read.
		/// </summary>
		public static List<IBConnectionRecord> connectionRecords = new List<IBConnectionRecord>();

		public XIBParser ()
		{
		}

		/// <summary>
		/// A null or empty name logs an error and returns without parsing. Any other name runs exec
		/// with the version check on.
		/// </summary>
		public static void readXIB(string fileName) {
			if (fileName == null || fileName == string.Empty) {
				UnityEngine.Debug.LogError("XIBParser: Error, file was invalid.");
				return;
			}
			exec (fileName);

		}

		/// <summary>
		/// Step order: the version is checked first (unless _checkVersion is false), then the object
		/// container is parsed into records, flattened properties and connections, and only then are
		/// the root objects built. The tree builders look names up through getObjectName, so the
		/// records must already be loaded.
		/// </summary>
		public static void exec (string _file, bool _checkVersion = true)
		{

			XmlDocument xmldoc = Unity.loadXMLDocument(_file);

			XmlNodeList xmlList = xmldoc.GetElementsByTagName("archive");
			
			// Item(0) returns null when the document has no archive element, and then the version
			// check or the loop below throws.
			XmlNode root = xmlList.Item(0);
			
			// 버전체크
			if (_checkVersion) {
				// checkVersion also stores the archive version in cur_ver, which
				// parseFlattenedProperties reads to choose between its two layouts. With
				// _checkVersion false, cur_ver keeps whatever value the previous run left.
				checkVersion(root);
			}

			// traverse data
			
			foreach (XmlNode node in root.ChildNodes)
			{
				// This first pass fills the records and tables from every "data" child before any
				// tree is built.
				if (node.Name == "data") {
					parseIBObjectContainerData(node);
				}
			}

			// The second pass goes over the same children; anything not named "data" is only
			// traced.
			foreach (XmlNode node in root.ChildNodes)
			{	
				switch (node.Name) {
				case "data":
					parseRootObjectsData(node);
					break;
				default:
					trace(" Unknown XML list:" + node.Name);
					break;
				}

			}
		}

		/// <summary>
		/// Hands parseObjectContainer only the object whose class is IBObjectContainer and whose
		/// key is IBDocument.Objects. GetNamedItem returns null for a missing attribute, so an
		/// object child without class or key throws here.
		/// </summary>
		private static void parseIBObjectContainerData(XmlNode xml) {
			XmlNodeList xmlList = xml.ChildNodes;
			
			foreach (XmlNode node in xmlList){
				switch(node.Name) {
				case "object":
					if (node.Attributes.GetNamedItem("class").Value == "IBObjectContainer" && node.Attributes.GetNamedItem("key").Value == "IBDocument.Objects"){
						parseObjectContainer(node);
					
					}else {
					}
					break;
				default:
					break;
				}
			}
		}

		/// <summary>
		/// Resets only the root objects and the object records. flattenedProperties,
		/// connectionRecords and cur_ver keep their values until the next parse overwrites them.
		/// </summary>
		public static void cleanup() {
			_rootObjects = new List<UIObject>();
			_objRecords = new List<UIObjectRecord>();
		}

		/// <summary>
		/// Returns a new array of the current root objects, so a later cleanup does not empty an
		/// array a caller already holds.
		/// </summary>
		public static object[] getParsedData() {
			return _rootObjects.ToArray();
		}

		/// <summary>
		/// Unlike parseIBObjectContainerData, this checks for the attributes before reading them,
		/// so children without class or key are skipped instead of throwing.
		/// </summary>
		private static void parseRootObjectsData(XmlNode xml) {
			XmlNodeList xmlList = xml.ChildNodes;
			
			foreach (XmlNode node in xmlList){
				switch(node.Name) {
				case "array":
				case "object":
					if (node.Attributes["class"] != null && node.Attributes["key"] != null && node.Attributes["class"].Value == "NSMutableArray" && node.Attributes["key"].Value == "IBDocument.RootObjects"){
						parseRootObject(node);
					}else {
					}
					break;
				default:
					break;
				}
			}
		}

		/// <summary>
		/// Dispatches each object child on its class attribute. Classes outside the switch are
		/// traced and left out, so _rootObjects gets only the supported roots, in document order.
		/// </summary>
		private static void parseRootObject(XmlNode xml) {
			trace("parseRootObject");
			XmlNodeList xmlList = xml.ChildNodes;
			foreach (XmlNode node in xmlList){
				switch(node.Name) {
				case "object":
					UIObject view = null;
					switch (node.Attributes["class"].Value) {
					case "IBUIWindow":
						view = parseUIWindow(node);
						break;
					case "IBUIImageView":
						view = parseUIImageView(node);
						break;
					case "IBUITabBarController":
						view = parseUITabBarController(node);
						break;
					case "IBUINavigationController":
						view = parseUINavigationController(node);
						break;
					case "IBUIViewController":
						view = parseUIViewController(node);
						break;
					case "IBUITableViewController":
						view = parseUITableViewController(node);
						break;
					case "IBUISplitViewController":
						view = parseUISplitViewController(node);
						break;
					case "IBUIImagePickerController":
						view = parseUIImagePickerController(node);
						break;
					case "IBUITableViewCell":
						view = parseUITableViewCell(node);
						break;
					case "IBUIView":
						view = parseUIView(node);
						break;
					default:
						trace("# skipped:1 " + node.Attributes["class"].Value);
						break;
					}
					if (view != null) {
						_rootObjects.Add(view);
					}
					break;
				default:
					trace("# skipped:2" + node.Name);
					break;
				}
			}
		}

		private static UIWindow parseUIWindow(XmlNode xml) {
			trace("parse UIWindow" + getObjectName(xml.Attributes["id"].Value) + " " + xml.Attributes["id"]);
			UIWindow view = new UIWindow();
			view.obj = "IBUIWindow";
			view.name = getObjectName(xml.Attributes["id"].Value);
			view.id = xml.Attributes["id"].Value;
			// Builds the subviews by running parseUIView over the same node and keeps only its
			// subviews; the window's own properties are then read again.
			view.subviews = parseUIView(xml).subviews;
			view.properties = getProperties(xml);
			// A C# ref argument must have exactly the parameter's type, so the window goes through
			// a UIView local. enumProperties sets fields on that same object, so the returned
			// window carries them. Later parse methods repeat this pattern.
			UIView prop = view;
			enumProperties(xml, ref prop);
			return view;
			
		}

		/// <summary>
		/// Collects the selected controller and the controller list into one array in child order.
		/// The selected controller becomes an ordinary entry with nothing marking it. Its result is
		/// added unchecked, so an unsupported class there adds null. Each object child must carry a
		/// key attribute.
		/// </summary>
		private static UITabBarController parseUITabBarController(XmlNode xml) {
			trace("parse IBUITabBarController" + getObjectName(xml.Attributes["id"].Value) + " " + xml.Attributes["id"].Value);
			List<object> views = new List<object>();
			XmlNodeList xmlList = xml.ChildNodes;
			foreach (XmlNode node in xmlList){
				switch(node.Name) {
				case "object":
					if (node.Attributes["key"].Value == "IBUISelectedViewController") {
						views.Add(parseViewController(node));
					}
					if (node.Attributes["key"].Value == "IBUIViewControllers") {
						object[] _views = parseViewControllers(node);
						if (_views != null && _views.Length > 0) {
							foreach (object controller in _views) {
								views.Add(controller);
							}
						}
					}
					break;
				default:
					trace("# skipped:3" + node.Name);
					break;
				}
			}
			UITabBarController view = new UITabBarController ();
			view.obj = "IBUITabBarController";
			view.name = getObjectName (xml.Attributes ["id"].Value);
			view.id = xml.Attributes ["id"].Value;
			// Unlike the other controllers, the tab bar controller gets no properties and no
			// frame.
			view.views = views.ToArray ();
			return view;
		}

		/// <summary>
		/// Returns null, not an empty array, when no child yields a controller. Unsupported
		/// children are dropped.
		/// </summary>
		private static object[] parseViewControllers(XmlNode xml) {
			trace("parseViewControllers");
			List<object> views = new List<object>();
			XmlNodeList xmlList = xml.ChildNodes;
			foreach (XmlNode node in xmlList){
				object controller = parseViewController(node);
				if (controller != null) {
					views.Add(controller);
				}
			}
			return (views.Count > 0)? views.ToArray() : null;
		}

		/// <summary>
		/// Only four controller classes are recognised. Any other class, or a node that is not an
		/// object, gives null.
		/// </summary>
		private static object parseViewController(XmlNode xml) {
			switch(xml.Name) {
			case "object":
				if (xml.Attributes["class"].Value == "IBUIViewController") {
					UIViewController controller = parseUIViewController(xml);
					return controller;
				
				} else if (xml.Attributes["class"].Value == "IBUINavigationController") {
					UINavigationController controller = parseUINavigationController(xml);
					return controller;
				
				} else if (xml.Attributes["class"].Value == "IBUITableViewController") {
					UITableViewController controller = parseUITableViewController(xml);
					return controller;
					
				} else if (xml.Attributes["class"].Value == "IBUIImagePickerController") {
					UIImagePickerController controller = parseUIImagePickerController(xml);
					return controller;
				}
				break;
			default:
				trace("# skipped:4" + xml.Name);
				break;
			}
			return null;
		}

		/// <summary>
		/// When several view-type children appear, each overwrites view, so the last one in
		/// document order wins; the navigation and tab bar items work the same way. Unknown classes
		/// are ignored without a trace.
		/// </summary>
		private static UIViewController parseUIViewController(XmlNode xml) {
			trace("parse UIViewController" + getObjectName(xml.Attributes["id"].Value) + " " + xml.Attributes["id"].Value);
			object tabItem = null;
			object navItem = null;
			object view = null;
			XmlNodeList xmlList = xml.ChildNodes;
			foreach (XmlNode node in xmlList){
				switch(node.Name) {
				case "object":
					switch (node.Attributes["class"].Value) {
					case "IBUINavigationItem":
						trace("UINavigationItem");
						navItem = new UINavigationItem() { title = getUITitle(node)};
						break;
					case "IBUITabBarItem":
						trace("UITabBarItem");
						tabItem = new UITabBarItem() { title = getUITitle(node)};
						break;
					case "IBUIView":
						view = parseUIView(node);
						break;
					case "IBUIScrollView":
						view = parseUIScrollView(node);
						break;
					case "IBUITextView":
						view = parseUITextView(node);
						break;
					case "IBUIImageView":
						view = parseUIImageView(node);
						break;
					case "IBUITableView":
						view = parseUITableView(node);
						break;
					case "IBUIWebView":
						view = parseUIWebView(node);
						break;
					case "IBMKMapView":
						view = parseMKMapView(node);
						break;
					default:
						break;
					}
					break;
				default:
					trace("# skipped:5" + node.Name);
					break;
				}

			}
			// view, navItem and tabItem stay null when no matching child was found.
			return new UIViewController() { obj = "IBUIViewController", name = getObjectName(xml.Attributes["id"].Value), id = xml.Attributes["id"].Value, view = view, navItem = navItem, tabItem = tabItem};

		}

		/// <summary>
		/// Each array or object child is tested against both its key and its class, so both
		/// attributes must be present. views starts empty but becomes null when the
		/// IBUIViewControllers list holds no supported controller.
		/// </summary>
		private static UINavigationController parseUINavigationController(XmlNode xml) {
			trace("parse UINavigationController" + getObjectName(xml.Attributes["id"].Value) + xml.Attributes["id"].Value);
			object[] views = new object[]{};
			XmlNodeList xmlList = xml.ChildNodes;
			object tabItem = null;
			foreach (XmlNode node in xmlList){
				switch(node.Name) {
				case "array":
				case "object":
					if (node.Attributes["key"].Value == "IBUIViewControllers") {
						views = parseViewControllers(node);
					}
					if (node.Attributes["class"].Value == "IBUITabBarItem") {
						trace("UITabBarItem");
						tabItem = new UITabBarItem() { title = getUITitle(node) };
					}
					break;
				default:
					trace("# skipped:6" + node.Name);
					break;
				}
			}
			return new UINavigationController() { obj = "IBUINavigationController", name = getObjectName(xml.Attributes["id"].Value), id = xml.Attributes["id"].Value, views = views, tabItem = tabItem};
		}


		/// <summary>
		/// Only the navigation and tab bar items are kept. An IBUITableView child is traced but not
		/// parsed, so the result has no view.
		/// </summary>
		private static UITableViewController parseUITableViewController(XmlNode xml) {
			trace("parse UITableViewController = " + getObjectName(xml.Attributes["id"].Value) + " " + xml.Attributes["id"]);
			object tabItem = null;
			object navItem = null;
			
			XmlNodeList xmlList = xml.ChildNodes;
			foreach (XmlNode node in xmlList){
				switch(node.Name) {
				case "object":
					switch (node.Attributes["class"].Value) {
					case "IBUINavigationItem":
						trace("UINavigationItem");
						navItem = new UINavigationItem() { title = getUITitle(node)};
						break;
					case "IBUITabBarItem":
						trace("UITabBarItem");
						tabItem = new UITabBarItem() { title = getUITitle(node)};
						break;
					case "IBUITableView":
						trace("UITableView");
						break;
					default:
						break;
					}
					break;
				default:
					break;
				}
				
			}
			return new UITableViewController() { obj = "IBUITableViewController", name = getObjectName(xml.Attributes["id"].Value), id = xml.Attributes["id"].Value, navItem = navItem, tabItem = tabItem};
		}

		private static UIImagePickerController parseUIImagePickerController(XmlNode xml) {
			trace("parse UIImagePickerController" + getObjectName(xml.Attributes["id"].Value) + " " + xml.Attributes["id"].Value);
			object navBar = null;
			object[] views = new object[]{};
			XmlNodeList  xmlList = xml.ChildNodes;
			foreach (XmlNode node in xmlList){
				switch(node.Name) {
				case "array":
				case "object":
					if (node.Attributes["class"].Value == "IBUINavigationBar") {
					}
					if (node.Attributes["class"].Value == "NSMutableArray" && node.Attributes["key"].Value == "IBUIViewControllers") {
						// parseViewControllers may return null here, which replaces the empty
						// default.
						views = (parseViewControllers(node));
					}
					break;
				default:
					trace("# skipped:7" + node.Name);
					break;
				}
			}
			return new UIImagePickerController() { obj = "IBUIImagePickerController", name = getObjectName(xml.Attributes["id"].Value), id = xml.Attributes["id"].Value, views = views, navBar = navBar};
		}

		/// <summary>
		/// The master controller is always parsed as a navigation controller, whatever its class.
		/// The detail controller is parsed by its class, and other detail classes are skipped.
		/// Entries follow child order, so the master comes first only when it comes first in the
		/// XML.
		/// </summary>
		private static UISplitViewController parseUISplitViewController(XmlNode xml) {
			trace("parse IBUISplitViewController" + getObjectName(xml.Attributes["id"].Value) + " " + xml.Attributes["id"].Value);
			List<object> views = new List<object>();
			XmlNodeList xmlList = xml.ChildNodes;
			foreach (XmlNode node in xmlList){
				switch(node.Name) {
				case "object":
					if (node.Attributes["key"].Value == "IBUIMasterViewController") {
						views.Add(parseUINavigationController(node));
					}
					if (node.Attributes["key"].Value == "IBUIDetailViewController") {
						if (node.Attributes["class"].Value == "IBUIViewController") {
							views.Add(parseUIViewController(node));
						} else if (node.Attributes["class"].Value == "IBUINavigationController") {
							views.Add(parseUINavigationController(node));
						}
					}
					break;
				default:
					trace("# skipped:8" + node.Name);
					break;
				}
			}
			return new UISplitViewController() {obj = "IBUISplitViewController", name = getObjectName(xml.Attributes["id"].Value), id =  xml.Attributes["id"].Value, views = views.ToArray() };
		}

		/// <summary>
		/// Keeps the subviews of the last NSSubviews array child. Properties come from
		/// getProperties, and frame, alpha and interaction come from a second read in
		/// enumProperties.
		/// </summary>
		private static UITableViewCell parseUITableViewCell(XmlNode xml) {
			trace("parse UITableViewCell" + getObjectName(xml.Attributes["id"].Value) + " " + xml.Attributes["id"].Value);
			UIView[] subviews = new UIView[]{};
			XmlNodeList xmlList = xml.ChildNodes;
			foreach (XmlNode node in xmlList){
				switch(node.Name) {
				case "array":
				case "object":
					if (node.Attributes["class"].Value == "NSMutableArray" && node.Attributes["key"].Value == "NSSubviews") {
						trace("NSSubviews");
						subviews = getSubviews(node);
					}
					break;
				default:
					trace("# skipped:9" + node.Name);
					break;
				}
			}
			UITableViewCell view = new UITableViewCell() { obj = "IBUITableViewCell", name = getObjectName(xml.Attributes["id"].Value), id = xml.Attributes["id"].Value, subviews = subviews, properties = getProperties(xml)};
			UIView prop = view;
			enumProperties(xml, ref prop);
			return view;
		}

		/// <summary>
		/// The scrollable flag picks both the obj string and the concrete type. With the default
		/// false, a plain UIView is built.
		/// </summary>
		private static UIView parseUIView(XmlNode xml, bool scrollable = false) {
			trace("parse" + (scrollable?"IBUIScrollView":"IBUIView") + xml.Attributes["id"].Value);
			UIView[] subviews = new UIView[]{};
			XmlNodeList xmlList = xml.ChildNodes;
			foreach (XmlNode node in xmlList){
				switch (node.Name) {
				case "array":
				case "object":
					if (node.Attributes["class"].Value == "NSMutableArray" && node.Attributes["key"].Value == "NSSubviews") {
						trace("NSSubviews");
						subviews = getSubviews(node);
					}
					break;
				default:
					trace("# skipped:10 " + node.Name +" "+node.InnerText+" "+node.Value);
					break;
				}
			}
			string obj = (scrollable)?"IBUIScrollView":"IBUIView";
			
			UIView view = null;
			if (obj == "IBUIScrollView") {
				view = new UIScrollView() { obj = obj, name = getObjectName(xml.Attributes["id"].Value), id = xml.Attributes["id"].Value, subviews = subviews, properties = getProperties(xml)};
			} else {
				view = new UIView() { obj = obj, name = getObjectName(xml.Attributes["id"].Value), id = xml.Attributes["id"].Value, subviews = subviews, properties = getProperties(xml)};
			}
			enumProperties(xml, ref view);
			return view;
		}

		private static UIScrollView parseUIScrollView (XmlNode xml) {
			// The cast holds because scrollable true always makes parseUIView build a
			// UIScrollView.
			return (UIScrollView) parseUIView(xml, true);
		}

		/// <summary>
		/// Text views built here get no subviews, only properties and the frame, alpha and
		/// interaction fields.
		/// </summary>
		private static UITextView parseUITextView (XmlNode xml) {
			trace("parse IBUITextView" + getObjectName(xml.Attributes["id"].Value) + xml.Attributes["id"].Value);
			UITextView view = new UITextView() { obj = "IBUITextView", name = getObjectName(xml.Attributes["id"].Value), id = xml.Attributes["id"].Value, properties = getProperties(xml)};
			UIView prop = view;
			enumProperties(xml, ref prop);
			return view;
		}

		private static UIImageView parseUIImageView (XmlNode xml) {
			trace("parse IBUIImageView" + getObjectName(xml.Attributes["id"].Value) + xml.Attributes["id"].Value);
			UIImageView view = new UIImageView() { obj = "IBUIImageView", name = getObjectName(xml.Attributes["id"].Value), id = xml.Attributes["id"].Value, properties = getProperties(xml)};
			UIView prop = view;
			enumProperties(xml, ref prop);
			return view;
		}

		private static UITableView parseUITableView (XmlNode xml) {
			trace("parse IBUITableView " + getObjectName(xml.Attributes["id"].Value) + " " + xml.Attributes["id"].Value);
			UITableView view = new UITableView() { obj = "IBUITableView", name = getObjectName(xml.Attributes["id"].Value), id = xml.Attributes["id"].Value, properties = getProperties(xml)};
			UIView prop = view;
			enumProperties(xml, ref prop);
			return view;
		}

		private static UIWebView parseUIWebView (XmlNode xml) {
			trace("parse IBUIWebView" + getObjectName(xml.Attributes["id"].Value) + " " + xml.Attributes["id"].Value);
			UIWebView view = new UIWebView() { obj = "IBUIWebView", name = getObjectName(xml.Attributes["id"].Value), id = xml.Attributes["id"].Value, properties = getProperties(xml)};
			UIView prop = view;
			enumProperties(xml, ref prop);
			return view;
		}

		private static MKMapView parseMKMapView(XmlNode xml){
			trace("parse IBMKMapView" + getObjectName(xml.Attributes["id"].Value) + " " + xml.Attributes["id"].Value);
			MKMapView view = new MKMapView() { obj = "IBMKMapView", name = getObjectName(xml.Attributes["id"].Value), id = xml.Attributes["id"].Value, properties = getProperties(xml)};
			UIView prop = view;
			enumProperties(xml, ref prop);
			return view;
		}

		/// <summary>
		/// Recurses through nested arrays: an inner NSSubviews array becomes a UISubviews wrapper
		/// holding its own parsed children. Children of other classes are traced and dropped.
		/// </summary>
		private static UIView[] getSubviews(XmlNode xml) {
			List<UIView> views = new List<UIView>();
			XmlNodeList xmlList = xml.ChildNodes;
			foreach (XmlNode node in xmlList){
				switch (node.Name) {
				case "array":
				case "object":
					switch (node.Attributes["class"].Value) {
					case "NSMutableArray":
						if (node.Attributes["key"].Value == "NSSubviews") {
							views.Add(new UISubviews() { obj = "NSSubviews", subviews = getSubviews(node)});
						}
						break;
					case "IBUIImageView":
						views.Add(parseUIImageView(node));
						break;
					// All of these control classes become UIToolbar objects whose obj holds the
					// real class name, so consumers must tell them apart by obj. An IBUITextView
					// inside a subview list takes this path rather than parseUITextView.
					case "IBUIActivityIndicatorView":
					case "IBUIButton":
					case "IBUIDatePicker":
					case "IBUILabel":
					case "IBUIPickerView":
					case "IBUIProgressView":
					case "IBUISearchBar":
					case "IBUISegmentedControl":
					case "IBUISlider":
					case "IBUISwitch":
					case "IBUITextField":
					case "IBUITextView":
					case "IBUIToolbar":
						trace("parse" + node.Attributes["class"] + " " + node.Attributes["id"]);
						UIToolbar barItem = new UIToolbar() { obj = node.Attributes["class"].Value, name = getObjectName(node.Attributes["id"].Value), id = node.Attributes["id"].Value, properties = getProperties(node)};
						UIView prop = barItem;
						enumProperties(node, ref prop);
						views.Add(barItem);
						break;
					case "IBUIView":
						views.Add(parseUIView(node));
						break;
					case "IBUIScrollView":
						views.Add(parseUIScrollView(node));
						break;
					case "IBUITableView":
						views.Add(parseUITableView(node));
						break;
					case "IBUIWebView":
						views.Add(parseUIWebView(node));
						break;
					case "IBMKMapView":
						views.Add(parseMKMapView(node));
						break;
					default:
						trace("# skipped:11" + node.Attributes["class"].Value);
						break;
					}
					break;
				default:
					trace("# skipped:12 " + node.Name);
					break;
				}
			}
			return views.ToArray();
		}

		/// <summary>
		/// Maps recognised child elements to named UIProperty entries. Dictionary.Add throws on a
		/// repeated name. For example, a node with both an IBUIValue float and an IBUIProgress
		/// float, which both map to "value", makes the whole call throw.
		/// </summary>
		private static Dictionary<string, UIProperty> getProperties(XmlNode xml)
		{
			
			Dictionary<string, UIProperty> properties = new Dictionary<string, UIProperty>();

			XmlNodeList xmlList = xml.ChildNodes;
			foreach (XmlNode node in xmlList)

			{
				switch (node.Name) {
				case "reference":

					if (node.Attributes["key"].Value == "IBUIBackgroundColor") {
						// backgroundColor
						string refId = node.Attributes["ref"].Value;
						XmlNode color = null;
						XmlNode parent = node;
						// search upper;
						while (parent != null) {
							// The leading // makes each query scan the whole owning document from
							// its root, so a match anywhere is found on the first pass. Without a
							// match, the loop climbs until ParentNode is null and nothing is
							// added.
							color = parent.SelectSingleNode("//object[@class='NSColor' and @id='"+refId+"']");
							if (color != null){
								break;
							}
							parent = parent.ParentNode;
						}
						// parseColor names the property by the found NSColor node's own key
						// attribute, not by this reference's key. A shared color defined under
						// another key is therefore stored under that other name.
						if (color != null) {
							// for colors
							parseColor(color,ref properties);
							break;
						}
					} else {
						break;
					}
				
			

				break;
				case "string":
					// For example, "{{0, 20}, {320, 460}}" becomes "[[0, 20], [320, 460]]", which
					// deserializes to origin [0, 20] and size [320, 460].
					if (node.Attributes["key"].Value == "NSFrame") {
						trace("parse NSFrame" + node.InnerText);
						UIFrame prop = new UIFrame();
						string text = node.InnerText;
						text = text.Replace("{","[");
						text = text.Replace("}","]");
						float[][] originAndSize = JsonConvert.DeserializeObject<float[][]>(text);
						prop.origin = originAndSize[0];
						prop.size = originAndSize[1];
						properties.Add("frame", prop);
					}else if (node.Attributes["key"].Value == "NSFrameSize") {
						trace("parse NSFrameSize" + node.InnerText);
						string text = node.InnerText;
						text = text.Replace("{","[");
						text = text.Replace("}","]");
						// For example, "{320, 460}" becomes the JSON array [320, 460], which is
						// stored as the size alone.
						float[] size = JsonConvert.DeserializeObject<float[]>(text);
						UIFrameSize prop = new UIFrameSize();
						prop.size = size;
						properties.Add("framesize", prop);
					}else if (node.Attributes["key"].Value == "IBUIText") {
						trace("parse IBUIText" + node.InnerText);

						// The owning node's class decides the shape, so it must carry a class
						// attribute. Text fields and text views get the text in single quotes
						// under "textfield" (Hi becomes 'Hi'); other classes keep it plain under
						// "text".
						if (xml.Attributes["class"].Value == "IBUITextField" || xml.Attributes["class"].Value == "IBUITextView") {
							UIValue prop = new UIValue() { value = "'" + node.InnerText + "'" };
							properties.Add("textfield", prop);
						}else {
							UIText prop = new UIText() { value = node.InnerText };
							properties.Add("text", prop);
						}
					}else if (node.Attributes["key"].Value == "IBUINormalTitle") {
						trace("parse IBUINormalTitle" + node.InnerText);
						UIProperty prop = new UINormalTitle() { value = node.InnerText};
						
						properties.Add("title", prop);
					}else {
					}
					break;
				case "bool":
					if (node.Attributes["key"].Value == "IBUIUserInteractionEnabled") {
						trace("parse IBUIOn" + node.InnerText);
						// Only the exact text YES maps to "true"; anything else becomes "false",
						// which enumProperties later reads with bool.TryParse.
						UIUserInteractionEnabled prop = new UIUserInteractionEnabled() { value = node.InnerText == "YES" ? "true" : "false" };
						properties.Add("userInteractionEnabled", prop);
					
					} else if (node.Attributes["key"].Value == "IBUIOn") {
						trace("parse IBUIOn" + node.InnerText);
						UIOn prop = new UIOn() { value = node.InnerText == "YES" ? "true" : "false" };
						properties.Add("on", prop);
					}
					break;
				case "float":
					// IBUIValue and IBUIProgress share the "value" name, so a node holding both
					// throws on the second Add.
					if (node.Attributes["key"].Value == "IBUIValue" || node.Attributes["key"].Value == "IBUIProgress") {
						trace("parse IBUIValue" + node.InnerText);
						UIValue prop = new UIValue() { value = node.InnerText };
						properties.Add("value", prop);
					} else if (node.Attributes["key"].Value == "IBUIMinValue") {
						trace("parse IBUIMinValue" + node.InnerText);
						UIMinValue prop = new UIMinValue() { value = node.InnerText };
						properties.Add("min", prop);
					} else if (node.Attributes["key"].Value == "IBUIMaxValue") {
						trace("parse IBUIMaxValue" + node.InnerText);
						UIMaxValue prop = new UIMaxValue() { value = node.InnerText };
						properties.Add("max", prop);
					}else if (node.Attributes["key"].Value == "IBUIAlpha") {
						trace("parse IBUIAlpha" + node.InnerText);
						UIAlpha prop = new UIAlpha() { value = node.InnerText };
						properties.Add("alpha", prop);
					} else {
					}
					break;
				case "object":
					// Every object child needs a key attribute, and any child that gets past the
					// IBUIFont test also needs a class attribute. The first matching branch wins.
					if (node.Attributes["key"].Value == "IBUIFont") {
						trace("parse IBUIFont" + node.InnerText);
						XmlNodeList _xmlList = node.ChildNodes;
						string _name = string.Empty;
						string _size = string.Empty;
						foreach (XmlNode _node in _xmlList){
							switch(_node.Name) {
							case "string":
								if (_node.Attributes["key"].Value == "NSName") {
									_name = _node.InnerText;
								}
								break;
							case "double":
								if (_node.Attributes["key"].Value == "NSSize") {
									_size = _node.InnerText;
								}
								break;
							default:
								trace("# skipped:13" + _node.Name);
								break;
							}
						}
						// The font is kept as "name,size"; for example, NSName Name and NSSize 17
						// give "Name,17". A missing part stays empty, so only the comma remains.
						UIProperty prop = new UIFont() { value = _name +","+ _size };
						properties.Add("font", prop);


					}else if (node.Attributes["class"].Value == "NSCustomResource" && node.Attributes["key"].Value == "IBUIImage") {
						trace("parse NSCustomResource" + node.InnerText);
						// value stays null when no child has the NSResourceName key. The three
						// image branches share this shape and differ only in the key tested and
						// the property name stored.
						UIImage prop = new UIImage();
						prop.value = null;
						foreach (XmlNode _node in node.ChildNodes){
							if (_node.Attributes["key"] != null && _node.Attributes["key"].Value == "NSClassName") {
							} else if (_node.Attributes["key"] != null && _node.Attributes["key"].Value == "NSResourceName") {
								prop.value = _node.InnerText;
							}
						}
						properties.Add("image", prop);
					}else if (node.Attributes["class"].Value == "NSCustomResource" && node.Attributes["key"].Value == "IBUINormalBackgroundImage") {
						trace("parse NSCustomResource" + node.InnerText);
						UIImage prop = new UIImage();
						prop.value = null;
						foreach (XmlNode _node in node.ChildNodes){

							if (_node.Attributes["key"] != null && _node.Attributes["key"].Value == "NSClassName") {
							} else if (_node.Attributes["key"] != null && _node.Attributes["key"].Value == "NSResourceName") {
								prop.value = _node.InnerText;
							}
						}
						properties.Add("normalBackgroundImage", prop);
					}else if (node.Attributes["class"].Value == "NSCustomResource" && node.Attributes["key"].Value == "IBUINormalImage") {
						trace("parse NSCustomResource" + node.InnerText);
						UIImage prop = new UIImage();
						prop.value = null;
						foreach (XmlNode _node in node.ChildNodes){
							if (_node.Attributes["key"] != null && _node.Attributes["key"].Value == "NSClassName") {
							} else if (_node.Attributes["key"] != null && _node.Attributes["key"].Value == "NSResourceName") {
								prop.value = _node.InnerText;
							}
						}
						properties.Add("normalImage", prop);
					}else if (node.Attributes["key"].Value == "IBSegmentTitles") {
						trace("parse IBSegmentTitles" + node.InnerText);
						string _text = string.Empty;
						foreach (XmlNode _node in node.ChildNodes){
							if (_node.Name == "string") {
								_text = _text + "'"+_node.InnerText +"', "; 
							}
						}
						// Each string child becomes 'title', joined with ", ", and the trailing ",
						// " is cut off, so titles A and B give ['A', 'B']. With no string children
						// _text is empty, and Substring(0, -2) throws ArgumentOutOfRangeException.
						UIProperty prop = new SegmentTitles() { value = "["+_text.Substring(0,_text.Length-2)+"]" };
						properties.Add("labels", prop);
					}else if (node.Attributes["key"].Value == "IBUIItems") {
						string _text = string.Empty;
						XmlNodeList _xmlList;

						foreach (XmlNode _node in node.ChildNodes){
						
							// Every item must carry a class attribute; only IBUIBarButtonItem
							// children add text.
							if (_node.Attributes["class"].Value == "IBUIBarButtonItem") {
								trace("parse IBUIBarButtonItem" + _node.InnerText);

								_xmlList = _node.ChildNodes;
								string _name = string.Empty;
								string _id = string.Empty;
								string _width = string.Empty;

								foreach (XmlNode _node2 in _xmlList){
									switch(_node2.Name) {
									case "string":
										if (_node2.Attributes["key"].Value == "IBUITitle") {
											_name = _node2.InnerText;
										}
										break;
									case "int":
										if (_node2.Attributes["key"].Value == "IBUISystemItemIdentifier") {
											_id = _node2.InnerText;
										}
										break;
									case "float":
										if (_node2.Attributes["key"].Value == "IBUIWidth") {
											_width = _node2.InnerText;
										}
										break;
									default:
										trace("# skipped:14" + _node2.Name);
										break;
									}
								}
								_text = _text + "{title= "+_name + ", id: " +_id + ", width: " + _width + "}, "; 

							}
							
						}
						// Each bar button item adds text such as "{title= Save, id: , width: 44},
						// ", with missing parts left empty, and the last ", " is trimmed here. A
						// list with no bar button items throws the same way as the segment titles.
						UIProperty prop = new UIItems() { value = "["+_text.Substring(0,_text.Length-2)+"]" };
						properties.Add("toolbar", prop);
						
					}else if (node.Attributes["class"].Value == "NSColor") {
						// for colors
						parseColor(node,ref properties);
					}

					break;
				default:
					trace("# skipped:16" + node.Name);
					break;
				}
			}
			return properties;
		}
		/// <summary>
		/// Parses the color.
		/// </summary>
		/// <param name="child">Child.</param>
		/// <param name="properties">Properties.</param>
		private static void parseColor(XmlNode child, ref Dictionary<string, UIProperty> properties) {
			
			// gets color type
			int type = -1;
			// value ends up as the result of the last bytes child. If it is still empty
			// afterwards, nothing is added.
			string value = string.Empty;
			foreach (XmlNode colorNode in child.ChildNodes){
				switch(colorNode.Name) {
				case "int":
					// read out the color space
					if (colorNode.Attributes["key"].Value == "NSColorSpace") {
						// int.Parse throws on text that is not an integer. The parsed space only
						// reaches convertToColor's trace output; the bytes element's key alone
						// picks the decoding.
						type = int.Parse(colorNode.InnerText);
					}
					break;
				case "bytes":
					// for rgb
					value = convertToColor(colorNode.InnerText, type, colorNode.Attributes["key"].Value);
					break;
				default:
					break;
				}
			}
			if (value != string.Empty) {
				// The color node must carry a key attribute. Only three keys are stored, and
				// IBUINormalTitleColor and IBUITextColor both use the UITextColor type under
				// different names.
				string propKey = child.Attributes["key"].Value;
				switch (propKey) {
				case "IBUIBackgroundColor":
					UIProperty backgroundColor = new UIBackgroundColor() { value = value};
					properties.Add("backgroundColor", backgroundColor);
					break;
				case "IBUINormalTitleColor":
					UIProperty normalTitleColor = new UITextColor() { value = value};
					properties.Add("normalTitleColor", normalTitleColor);
					break;
				case "IBUITextColor":
					UIProperty textColor = new UITextColor() { value = value};
					properties.Add("textColor", textColor);
					break;
				default:
					trace("# skipped:15" + propKey);
					break;
				}
			}
		}


		/// <summary>
		/// Reads the properties again through getProperties and copies three of them onto fields,
		/// with defaults. The frame comes from NSFrame first, then from NSFrameSize with origin [0,
		/// 0], and otherwise is all zeros.
		/// </summary>
		private static void enumProperties (XmlNode xml, ref UIView view) {
			Dictionary<string, UIProperty> properties = getProperties(xml);
			if (properties.ContainsKey("frame")) {
				view.frame = (UIFrame) properties["frame"];
			
			}else  if (properties.ContainsKey("framesize")) {
				UIFrameSize size = (UIFrameSize) properties["framesize"];
				view.frame = new UIFrame();
				view.frame.size = size.size;
				view.frame.origin = new float[2] {0,0};
			}else {
				view.frame = new UIFrame();
				view.frame.size = new float[2] {0,0};
				view.frame.origin = new float[2] {0,0};
			}
			if (properties.ContainsKey("alpha")) {
				float alpha = 0.0f;
				// Invariant culture makes "0.5" parse the same under any locale. TryParse leaves
				// alpha at 0 when the text does not parse, which replaces the default of 1.
				float.TryParse(((UIAlpha) properties["alpha"]).value, NumberStyles.Float, CultureInfo.InvariantCulture, out alpha);
				view.alpha = alpha;
			}else{
				view.alpha = 1.0f;
			}
			if (properties.ContainsKey("userInteractionEnabled")) {
				bool interaction = false;
				bool.TryParse(((UIUserInteractionEnabled) properties["userInteractionEnabled"]).value, out interaction);
				view.userInteractionEnabled = interaction;
			}else{
				// A missing flag means false, so interaction stays off unless
				// IBUIUserInteractionEnabled is YES.
				view.userInteractionEnabled = false;
			}
		
		
		}
		//debug
		public static void trace(string str) {
			// Callers still build their message strings when debugOn is false; only the write is
			// skipped.
			if (debugOn) {
				Console.WriteLine(str);
			}
		}

		/// <summary>
		/// Missing key or class attributes read as empty strings here, so unmatched children fall
		/// to the traced branch instead of throwing. Each section is recognised by element name,
		/// class and key together.
		/// </summary>
		private static void parseObjectContainer(XmlNode xml) {
			trace("parse ObjectContainer");
			
			XmlNodeList xmlList = xml.ChildNodes;
			
			foreach (XmlNode node in xmlList){
				string nodeType = node.Name;
				string key = node.Attributes["key"] != null ? node.Attributes["key"].Value : string.Empty;
				string cls = node.Attributes["class"] != null ? node.Attributes["class"].Value : string.Empty;

				if ((nodeType == "object" || nodeType == "array") && cls == "IBMutableOrderedSet" && key == "objectRecords") 
				{
					parseObjectRecords(node);
				}
				else if ((nodeType == "object" || nodeType == "dictionary") && cls == "NSMutableDictionary" && key == "flattenedProperties") 
				{
					parseFlattenedProperties(node);
				}
				else if ((nodeType == "object" || nodeType == "array") && cls == "NSMutableArray" && key == "connectionRecords") 
				{
					parseConnectionRecords(node);
				}
				else 
				{
					trace("# skipped:17 :"+nodeType+" key = "+key +" cls="+cls);
				}
			}
		}
		
		
		private static void parseObjectRecords(XmlNode xml) {
			trace("parse ObjectRecords");
			
			XmlNodeList xmlList = xml.ChildNodes;
			
			foreach (XmlNode node in xmlList){
				switch(node.Name) {
				case "array":
				case "object":
					// Every array or object child must carry a key attribute, or .Value throws.
					if (node.Attributes.GetNamedItem("key").Value == "orderedObjects"){
						parseOrderedObject(node);
					}
					break;
				default:
					break;
				}
			}

			trace("done parsing objet records");
		}
		
		
		
		/// <summary>
		/// New records go into a local list that replaces connectionRecords only at the end. A
		/// failure partway therefore leaves the previous file's connections in place.
		/// </summary>
		private static void parseConnectionRecords(XmlNode xml) {
			trace("parse ConnectionRecords");
			List<IBConnectionRecord> records = new List<IBConnectionRecord> ();
			XmlNodeList xmlList = xml.SelectNodes("object[@class='IBConnectionRecord']");
			
			foreach (XmlNode node in xmlList) 
			{	
				IBConnectionRecord connectionRecord = new IBConnectionRecord ();
				// The outlet's label, source and destination nodes must all exist, or
				// NullReferenceException is thrown.
				XmlNode outletConnectionNode = node.SelectSingleNode("object[@class='IBCocoaTouchOutletConnection']");
				if (outletConnectionNode != null) {
					connectionRecord.outletConnection = true;
					
					XmlNode labelNode = outletConnectionNode.SelectSingleNode("string[@key='label']");
					XmlNode sourceNode = outletConnectionNode.SelectSingleNode("reference[@key='source']");
					XmlNode destinationNode = outletConnectionNode.SelectSingleNode("reference[@key='destination']");
					connectionRecord.label = labelNode.InnerXml;
					connectionRecord.source = sourceNode.Attributes["ref"].Value;
					connectionRecord.destination = destinationNode.Attributes["ref"].Value;
					
					connectionRecord._outletConnection = new IBCocoaTouchOutletConnection() { label = labelNode.InnerXml, source = sourceNode.Attributes["ref"].Value, destination = destinationNode.Attributes["ref"].Value};
					
				}
				// When a record holds both connection kinds, the event connection's label, source
				// and destination overwrite the outlet ones in the top-level fields. Each typed
				// connection object keeps its own values.
				XmlNode eventConnectionNode = node.SelectSingleNode("object[@class='IBCocoaTouchEventConnection']");
				if (eventConnectionNode != null) {
					XmlNode labelNode = eventConnectionNode.SelectSingleNode("string[@key='label']");
					XmlNode sourceNode = eventConnectionNode.SelectSingleNode("reference[@key='source']");
					XmlNode destinationNode = eventConnectionNode.SelectSingleNode("reference[@key='destination']");
					XmlNode eventTypeNode = eventConnectionNode.SelectSingleNode("int[@key='IBEventType']");
					
					connectionRecord.label = labelNode.InnerXml;
					connectionRecord.source = sourceNode.Attributes["ref"].Value;
					connectionRecord.destination = destinationNode.Attributes["ref"].Value;
					
					// IBEventType must be present and parse as an integer.
					connectionRecord.eventConnection = new IBCocoaTouchEventConnection() { label = labelNode.InnerXml, source = sourceNode.Attributes["ref"].Value, destination = destinationNode.Attributes["ref"].Value, eventType = int.Parse(eventTypeNode.InnerXml)};
				}
				
				XmlNode connectionIDNode = node.SelectSingleNode("int[@key='connectionID']");
				// connectionID is kept as raw text, and a record without it throws.
				connectionRecord.connectionID = connectionIDNode.InnerXml;
				records.Add(connectionRecord);
			}
			connectionRecords = records;
		}

		private static void parseFlattenedProperties(XmlNode xml) {
			trace("parse FlattenedProperties");

			int type = 0;
			// Version 8.00 archives store each value as a string element whose key attribute holds
			// the key. Every other cur_ver value, including an empty one left when the check was
			// skipped, is read as two parallel lists.
			if (cur_ver == "8.00") {
				type = 1;
			}

			Dictionary<string,string> dict = new Dictionary<string, string>();

			if (type == 0) {
				// V7.1
				XmlNode sortedKeysNode = xml.SelectSingleNode("object[@key='dict.sortedKeys']");
				XmlNode valuesNode = xml.SelectSingleNode("object[@key='dict.values']");
				
				XmlNodeList sortedKeys = sortedKeysNode.SelectNodes("string");
				XmlNodeList values = valuesNode.SelectNodes("string");
				
				List<string> keys = new List<string>();
				List<string> vallist = new List<string>();

				foreach (XmlNode keyNode in sortedKeys) {
					keys.Add(keyNode.InnerXml);
				}
				int loop = 0;
				foreach (XmlNode valNode in values) {
					vallist.Add(valNode.InnerXml);
					// Keys and values pair by position: sorted keys [a, b] with values [x, y] give
					// a→x and b→y. A value past the last key gets string.Empty as its key, so a
					// second such value repeats that key and throws.
					dict.Add( (loop < keys.Count)? keys[loop]:string.Empty, valNode.InnerXml);
					loop++;
				}
			}else if (type == 1) {

				XmlNodeList strings = xml.SelectNodes(("string"));
				foreach (XmlNode item in strings) {
					string value = item.InnerXml;
					string key = item.Attributes["key"].Value;
					// Dictionary.Add throws if two string elements share a key.
					dict.Add(key,value);
				}
			}

			// Assigned only after the whole block has been read, so an exception above leaves the
			// earlier dictionary.
			flattenedProperties = dict;
			
		}
		
		/// <summary>
		/// Builds one UIObjectRecord per IBObjectRecord child, linking the object's reference id
		/// (_object), its objectID text and its objectName; missing parts stay empty. Records are
		/// appended, never merged, so duplicate ids give several entries and the lookups use the
		/// first.
		/// </summary>
		private static void parseOrderedObject(XmlNode xml) {
			trace("parseOrderedObject ");
			
			XmlNodeList objRecords = xml.SelectNodes("object[@class='IBObjectRecord']");
			foreach (XmlNode orderedObj in objRecords) 
			{
				string objRef = string.Empty;
				string objParent = string.Empty;
				UseWarning.use (objParent);
				string objectID = string.Empty;
				XmlNode objectIDNode = orderedObj.SelectSingleNode("int[@key='objectID']");
				if (objectIDNode != null) {
					objectID = objectIDNode.InnerXml;
				}
				XmlNodeList refs = orderedObj.SelectNodes("reference[@key='object']");
				// When several object references exist, the last one's ref is kept.
				for (uint i = 0; i < refs.Count ; i++) {
					trace (string.Empty + refs.Item ((int)i).Attributes ["key"].Value);
					if (refs.Item ((int)i).Attributes ["key"].Value == "object") {
						objRef = refs.Item ((int)i).Attributes ["ref"].Value;
					}
				}
				refs = orderedObj.SelectNodes("referance[@key='parent']");
				for (uint i = 0; i < refs.Count ; i++) {
					if (refs.Item ((int)i).Attributes ["key"].Value == "parent") {
						objParent = refs.Item ((int)i).Attributes ["ref"].Value;
					}
				}
				// Only the first objectName string counts.
				XmlNodeList strings = orderedObj.SelectNodes("string[@key='objectName']");
				string objName = string.Empty;
				if (strings.Count > 0) {
					objName = strings.Item(0).InnerXml;
				}
			
				trace ("  Creating referance : id=" + objRef +" , name=" + objName);
				UIObjectRecord record = new UIObjectRecord ();
				record.objectID = objectID;
				record._object = objRef;
				record.objectName = objName;
				_objRecords.Add(record);
			}

			trace("done");
		}

		/// <summary>
		/// Takes the base64 text of a color's bytes, normalises its ending and padding, decodes it,
		/// and reads the bytes as UTF-8 text of space-separated numbers. type appears only in the
		/// trace. key chooses RGB, CMYK or white handling, and any other key returns an empty
		/// string.
		/// </summary>
		private static string convertToColor(string _code, int type, string key) {
			trace("convertToColor : " + _code +" " + type + " "+key);
			string colorString = string.Empty;

			// Among short codes, one specific three-character code returns "#000000" at once, and
			// the others lose their last character and gain "==". An empty code makes Substring(0,
			// -1) throw before the try below.
			if (_code.Length <= 3) {
				if (_code == "MAA") {
					return "#000000";
				}
				_code = _code.Substring(0,_code.Length -1) + "==";
			}else {
				// The expression takes the last two characters, and both are dropped when they are
				// "AA".
				string lastTwoCharacters = _code.Substring(_code.Length-2, _code.Length - (_code.Length-2));
				if (lastTwoCharacters == "AA") {
					_code = _code.Substring(0,_code.Length -2);
				}
			}

			// Pads with '=' to a multiple of four. For example, a length of 10 gives mod 2, so the
			// loop runs for i = 2 and 3, adds two characters and reaches 12.
			int mod = _code.Length%4;
			if (mod != 0) {
				for(int i=mod;i!=4;i++) {
					_code = _code + "=";
				}
			}


			byte[] color = null;
			try {
				color = Convert.FromBase64String(_code);
			}catch (Exception e) {
				e.ToString();
				// Any decoding failure yields "#FFFFFF".
				return "#FFFFFF";
			}
			
			switch (key) 
			{
			case "NSRGB":
				//Get the rgb
				string[] _color = System.Text.Encoding.UTF8.GetString(color).Split(' ');
				// The cast truncates, so a component of 0.5 gives 127.5 and then 127, not 128.
				string red = ((UInt16)(float.Parse(_color[0], CultureInfo.InvariantCulture) * 255)).ToString("X2");
				string green = ((UInt16)(float.Parse(_color[1], CultureInfo.InvariantCulture) * 255)).ToString("X2");
				string blue = ((UInt16)(float.Parse(_color[2], CultureInfo.InvariantCulture) * 255)).ToString("X2");
				// Each channel is written as two hex digits. For example, 255/127/0 becomes
				// "#FF7F00".
				colorString = "#"+(red.Length < 2 ? "0"+red : red) + ""+ (green.Length < 2 ? "0"+green : green)+ ""+ (blue.Length < 2 ? "0"+blue : blue) + "";
				// A fourth number is treated as alpha and appended after a colon, as in
				// "#FF7F00:0.5".
				if (_color.Length == 4) {
					colorString = colorString+":"+float.Parse(_color[3], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
				}
				
				break;
				
			case "NSCMYK":
				//Get the cmyk
				_color = System.Text.Encoding.UTF8.GetString(color).Split(' ');
				float cyan = float.Parse(_color[0], CultureInfo.InvariantCulture);
				float magenta = float.Parse(_color[1], CultureInfo.InvariantCulture);
				float yellow = float.Parse(_color[2], CultureInfo.InvariantCulture);
				float black = float.Parse(_color[3], CultureInfo.InvariantCulture);
				
				// Converts each channel as 1 - min(1, c·(1 - k) + k). With c = m = y = 0 and k =
				// 0.5, each channel is 0.5, which gives "#7F7F7F".
				red = ((UInt16)( (1 - Math.Min(1, cyan * (1 - black) + black)) * 255)).ToString("X2");
				green = ((UInt16)( (1 - Math.Min(1, magenta * (1 - black) + black)) * 255)).ToString("X2");
				blue = ((UInt16)( (1 - Math.Min(1, yellow * (1 - black) + black)) * 255)).ToString("X2");
				colorString = "#"+(red.Length < 2 ? "0"+red : red) + ""+ (green.Length < 2 ? "0"+green : green)+ ""+ (blue.Length < 2 ? "0"+blue : blue)+"";
				// A fifth number is appended after a colon as alpha.
				if (_color.Length == 5) {
					colorString = colorString+":"+float.Parse(_color[4], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
				}
				break;

			case "NSWhite":
				_color = System.Text.Encoding.UTF8.GetString(color).Split(' ');
				red = ((UInt16)(float.Parse(_color[0], CultureInfo.InvariantCulture) * 255)).ToString("X2");

				// The one gray level fills all three channels, so "1" gives "#FFFFFF". A second
				// number is appended after a colon as alpha.
				colorString = "#"+(red.Length < 2 ? "0"+red : red) + ""+ (red.Length < 2 ? "0"+red : red)+ ""+ (red.Length < 2 ? "0"+red : red)+ "";
				if (_color.Length == 2) {
					colorString = colorString+":"+float.Parse(_color[1], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
				}
				break;
			default:
				trace("# skipped:19 "+key+" "+type);
				break;
			}
			return colorString;
			
		}

		/// <summary>
		/// Returns the text of the first child keyed IBUITitle, or string.Empty if there is none.
		/// Every child must carry a key attribute.
		/// </summary>
		private static string getUITitle(XmlNode xml) {
			XmlNodeList nodeList = xml.ChildNodes;
			foreach (XmlNode node in nodeList){
				if (node.Attributes["key"].Value == "IBUITitle") {
					return node.InnerText;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Scans linearly and returns the first record whose reference id matches exactly, or null.
		/// Objects with no record therefore get a null name in the trees.
		/// </summary>
		private static string getObjectName(string id) {
			foreach (UIObjectRecord record in _objRecords)	{
				if (record._object == id) {
					return record.objectName;
				}
			}

			return null;
		}

		/// <summary>
		/// Unlike getObjectName, this trims both ids before comparing. A match with objectID "5"
		/// looks up "5.CustomClassName", and if that key is absent the scan moves on to later
		/// matching records. A null id throws at Trim outside the try once any record exists.
		/// </summary>
		public static string getCustomClassNameForObjectWithRef (string id) {

			foreach (UIObjectRecord record in _objRecords)	{
				if (record._object.Trim() == id.Trim()) {

					string key = record.objectID+".CustomClassName";
					//flattenedProperties
					Dictionary<string, string> _dict = flattenedProperties;
					try {
						if (_dict == null) {
							UnityEngine.Debug.LogError("Error: No flattened properties available");
							return null;
						}
						
						if (_dict.ContainsKey(key)) {
							return flattenedProperties[key];
						}
					}catch (Exception e) {
						UnityEngine.Debug.Log(e);
					}
				}
			}
			return null;


		}

		/// <summary>
		/// Only the first record named "File's Owner" is consulted. It returns that record's custom
		/// class name, or logs an error and returns null, without looking at later owner records.
		/// The result is also null when no such record exists.
		/// </summary>
		public static string getFilesOwnerName() {
			foreach (UIObjectRecord record in _objRecords)	{
				if (record.objectName == "File's Owner") {
					string key = record.objectID+".CustomClassName";
					//flattenedProperties
					Dictionary<string, string> _dict = flattenedProperties;
					try {
						if (_dict == null) {
							UnityEngine.Debug.LogError("Error: No flattened properties available");
							return null;
						}
						
						if (_dict.ContainsKey(key)) {
							return flattenedProperties[key];
						}
						else
						{
							UnityEngine.Debug.LogError("Error: xib did not contain flattened properties that contains a key named : " + key);
							return null;
						}
					}catch (Exception e) {
						UnityEngine.Debug.Log(e);
					}
				}

			}
			return null;
		}

		/// <summary>
		/// Returns the reference id of the first File's Owner record, which
		/// getFilesOwnerConnections compares with connection sources.
		/// </summary>
		public static string getFilesOwnerObjectId () {

			foreach (UIObjectRecord record in _objRecords)	{
				if (record.objectName == "File's Owner") {
					return record._object;
				}
				
			}
			return null;

		}


		/// <summary>
		/// Selects connections whose source is the owner; connections that end at the owner are not
		/// included.
		/// </summary>
		public static List<IBConnectionRecord> getFilesOwnerConnections () {
			List<IBConnectionRecord> records = new List<IBConnectionRecord>();

			string owner = getFilesOwnerObjectId();
			foreach (IBConnectionRecord record in connectionRecords) {
				if (record.source == owner) {
					records.Add(record);
				}
			}
			return records;

		}

		/// <summary>
		/// Returns a new list, so callers can add or remove items without changing
		/// connectionRecords.
		/// </summary>
		public static List<IBConnectionRecord> getAllConnectionRecords () {
			List<IBConnectionRecord> records = new List<IBConnectionRecord>();

			// add all the records
			if (connectionRecords != null) {
				foreach(IBConnectionRecord item in connectionRecords) {
					records.Add(item);
				}
			}
			return records;
			
		}

		/// <summary>
		/// Either returns true or throws, and exec ignores the return value. cur_ver is set before
		/// the comparison, so a rejected archive still leaves its version there. A node not named
		/// archive throws "Error parsing version."
		/// </summary>
		private static bool checkVersion (XmlNode node) {
			
			if (node.Name == "archive") {
				string version = node.Attributes["version"].Value;
				cur_ver = version;
				for (uint i = 0; i < _TYPE.Length; i++) {
					if (node.Attributes.GetNamedItem("type").Value == _TYPE[i] && node.Attributes.GetNamedItem("version").Value == _VERSION[i]) {
						return true;
					}

				}
				throw new Exception("This version of .xib file is not supported: " + node.Attributes.GetNamedItem("version").Value + " type = "+ node.Attributes.GetNamedItem("type").Value );
				
			}
			throw new Exception("Error parsing version.");
			
		}
		
	
	}
}
