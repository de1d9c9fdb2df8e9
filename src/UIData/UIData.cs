/*
 * Plain data classes for describing UI objects. UIObject carries id, obj and name, and UIView adds
 * subviews, a frame, alpha, an interaction flag and a string-keyed dictionary of UIProperty
 * values. Most property subclasses hold one string value. UIBackgroundColor also parses its value
 * into red, green, blue and alpha. The record classes at the end hold object and connection data
 * as plain fields.
 */
using System;
using UIData;
using System.Collections.Generic;

namespace UIData {
	/// <summary>
	/// Empty common base shared by UIObject and UIProperty.
	/// </summary>
	public class UIBasicObject {}
}
namespace UIData {
	public class UIObject: UIBasicObject {
		public UIObject(): base() {
		}

		/// <summary>
		/// These start empty, never null.
		/// </summary>
		public string id = string.Empty;
		public string obj = string.Empty;
		public string name = string.Empty;
	}
}
namespace UIData {
	public class UIProperty: UIBasicObject {
		public UIProperty(): base() {
		}
	}
}
namespace UIData {
	public class UIView: UIObject {
		public UIView(): base() {
		}

		public UIView[] subviews;
		/// <summary>
		/// Only this initializer gives a view 2-element origin and size arrays, so index 0 and 1
		/// are valid on a fresh UIView. A bare UIFrame leaves both arrays null.
		/// </summary>
		public UIFrame frame = new UIFrame
{
origin = new float [2],
size = new float [2],
};
		public float alpha;
		public bool userInteractionEnabled;
		/// <summary>
		/// Null until assigned; nothing here creates the dictionary.
		/// </summary>
		public Dictionary<string,UIProperty> properties;
	}
}
namespace UIData {
	public class UIWindow: UIView {
		public UIWindow(): base() {
		}
	}
}
namespace UIData {
	public class MKMapView: UIView {
		public MKMapView(): base() {
		}
	}
}
namespace UIData {
	public class UINavigationController: UIObject {
		public UINavigationController(): base() {
		}

		public object[] views;
		public object tabItem;
	}
}
namespace UIData {
	public class UITabBarController: UIObject {
		public UITabBarController(): base() {
		}

		public object[] views;
	}
}
namespace UIData {
	public class UIImageView: UIView {
		public UIImageView(): base() {
		}
	}
}
namespace UIData {
	public class UIViewController: UIObject {
		public UIViewController(): base() {
		}

		public object view;
		public object[] views;
		public object navItem;
		public object tabItem;
	}
}
namespace UIData {
	public class UITableViewController: UIViewController {
		public UITableViewController(): base() {
		}
	}
}
namespace UIData {
	public class UIImagePickerController: UIViewController {
		public UIImagePickerController(): base() {
		}

		public object navBar;
	}
}
namespace UIData {
	public class UISplitViewController: UIViewController {
		public UISplitViewController(): base() {
		}
	}
}
namespace UIData {
	public class UIItem: UIObject {
		public UIItem(): base() {
		}

		public string title = string.Empty;
	}
}
namespace UIData {
	public class UITabBarItem: UIItem {
		public UITabBarItem(): base() {
		}
	}
}
namespace UIData {
	public class UINavigationItem: UIItem {
		public UINavigationItem(): base() {
		}
	}
}
namespace UIData {
	public class UITableViewCell: UIView {
		public UITableViewCell(): base() {
		}
	}
}
namespace UIData {
	public class UIScrollView: UIView {
		public UIScrollView(): base() {
		}
	}
}
namespace UIData {
	public class UITextView: UIView {
		public UITextView(): base() {
		}
	}
}
namespace UIData {
	public class UITableView: UIView {
		public UITableView(): base() {
		}
	}
}
namespace UIData {
	public class UIWebView: UIView {
		public UIWebView(): base() {
		}
	}
}
namespace UIData {
	public class UISubviews: UIView {
		public UISubviews(): base() {
		}
	}
}
namespace UIData {
	public class UIToolbar: UIView {
		public UIToolbar(): base() {
		}
	}
}
namespace UIData {
	public class UITextColor: UIProperty {
		public UITextColor(): base() {
		}

		public string value = string.Empty;
	}
}
namespace UIData {
	public class UIAlpha: UIProperty {
		public UIAlpha(): base() {
		}

		public string value = string.Empty;
	}
}
namespace UIData {
	public class UIBackgroundColor: UIProperty {
		public UIBackgroundColor(): base() {
		}

		/// <summary>
		/// Format is "#RRGGBB" with an optional ":alpha". For example, "#FF8000:0.5" gives r 1, g
		/// 128/255, b 0, a 0.5.
		/// </summary>
		public string value = string.Empty;

/// <summary>
/// r, g and b range from 0 to 1.
/// </summary>
public float r {
			get {
				// The string is reparsed on every read. Fewer than six hex digits gives fewer
				// bytes, so "#FF80" yields two and reading b throws IndexOutOfRangeException.
				byte[] col=getHexColor();
				return col[0] / 255f;
			}
		}
		public float g {
			get {
				byte[] col=getHexColor();
				return col[1] / 255f;
			}
		}
		public float b {
			get {
				byte[] col=getHexColor();
				return col[2] / 255f;
			}
		}
		public float a {
			get {
				// No colon means alpha 1.0; see getAlpha.
				return getAlpha();
			}
		}
		/// <summary>
		/// Takes the text before the first colon and trims '#' from both ends. For example,
		/// "#FF8000:0.5" gives "FF8000".
		/// </summary>
		public string getHexColorAsString() {
			string hexValue=value.Split(':')[0].Trim('#');
			
			return hexValue;
		}
		
		public byte[] getHexColor() {
			string hexValue=value.Split(':')[0].Trim('#');
			
			return StringToByteArrayFastest(hexValue);
		}	

		public float getAlpha() {
			string val="1.0";
			if (value.Contains(":")) {			
				string[] vals = value.Split(':');
				// Only the second segment is used. "#FF8000:0.5" gives "0.5", and a trailing ":"
				// gives an empty string, which fails to parse.
				val=vals[1];
			}
			// Parsed with a dot for the decimal point, as the parser writes it, whatever the
			// culture. A string that does not parse throws FormatException.
			return Single.Parse(val, System.Globalization.CultureInfo.InvariantCulture);			
		}
		
		/// <summary>
		/// Turns each pair of hex digits into one byte. "FF8000" gives 3 bytes: for i = 1 the
		/// digits '8' and '0' give (8 &lt;&lt; 4) + 0 = 128.
		/// </summary>
		private byte[] StringToByteArrayFastest(string hex) {
		  if (hex.Length % 2 == 1)
		  throw new System.Exception("The binary key cannot have an odd number of digits");

		  byte[] arr = new byte[hex.Length >> 1];

		  for (int i = 0; i < hex.Length >> 1; ++i)
		  {
		    arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
		  }  

		  return arr;
		}
		/// <summary>
		/// The character is not validated. Characters outside 0-9, A-F and a-f produce values
		/// outside 0 to 15.
		/// </summary>
		static public int GetHexVal(char hex) {
		  int val = (int)hex;
		  // Digits '0' to '9' (codes 48 to 57) subtract 48, 'A' to 'F' subtract 55 and 'a' to 'f'
		  // subtract 87, giving 10 to 15.
		  return val - (val < 58 ? 48 : val < 97 ? 55 : 87);
		}
	}
}
namespace UIData {
	/// <summary>
	/// Both arrays stay null unless set, as UIView's frame initializer does.
	/// </summary>
	public class UIFrame: UIProperty {
		public UIFrame(): base() {
		}

		public float[] size;
		public float[] origin;
	}
}
namespace UIData {
	public class UIFrameSize: UIProperty {
		public UIFrameSize(): base() {
		}

		public float[] size;
	}
}
namespace UIData {
	public class UIValue: UIProperty {
		public UIValue(): base() {
		}

		public string value = string.Empty;
	}
}
namespace UIData {
	public class UIOn: UIProperty {
		public UIOn(): base() {
		}

		public string value = string.Empty;
	}
}
namespace UIData {
	public class UIText: UIProperty {
		public UIText(): base() {
		}

		public string value = string.Empty;
	}
}
namespace UIData {
	public class UINormalTitle: UIProperty {
		public UINormalTitle(): base() {
		}

		public string value = string.Empty;
	}
}
namespace UIData {
	public class UIMinValue: UIProperty {
		public UIMinValue(): base() {
		}

		public string value = string.Empty;
	}
}
namespace UIData {
	public class UIUserInteractionEnabled: UIProperty {
		public UIUserInteractionEnabled(): base() {
		}

		public string value = string.Empty;
	}
}
namespace UIData {
	public class UIMaxValue: UIProperty {
		public UIMaxValue(): base() {
		}

		public string value = string.Empty;
	}
}
namespace UIData {
	public class UIFont: UIProperty {
		public UIFont(): base() {
		}

		public string value = string.Empty;
	}
}
namespace UIData {
	public class SegmentTitles: UIProperty {
		public SegmentTitles(): base() {
		}

		public string value = string.Empty;
	}
}
namespace UIData {
	public class UIItems: UIProperty {
		public UIItems(): base() {
		}

		public string value = string.Empty;
	}
}
namespace UIData {
	public class UIStringProperty: UIProperty {
		public UIStringProperty(): base() {
		}

		public string value = string.Empty;
	}
}
namespace UIData {
	public class UIImage: UIProperty {
		public UIImage(): base() {
		}

		public string value = string.Empty;
	}
}
namespace UIData {
	public class UIRef: UIObject {
		public UIRef(): base() {
		}
	}
}
namespace UIData {
	/// <summary>
	/// All four fields start empty rather than null.
	/// </summary>
	public class UIObjectRecord {
		public string objectID=string.Empty;
		public string _object=string.Empty; 
		public string parentId=string.Empty; 
		public string objectName=string.Empty;
	}
}
namespace UIData {
	/// <summary>
	/// connectionID starts empty, but label, source, destination and both nested connection objects
	/// start null. The outletConnection flag is stored as set and not checked here.
	/// </summary>
	public class IBConnectionRecord {
		public string connectionID=string.Empty;
		public bool outletConnection;
		public string label; 
		public string source; 
		public string destination; 
		public IBCocoaTouchOutletConnection _outletConnection;
		public IBCocoaTouchEventConnection eventConnection;
	}
}
namespace UIData {
	public class IBCocoaTouchOutletConnection {public string label; 
		public string source; 
		public string destination; }
}
namespace UIData {
	public class IBCocoaTouchEventConnection {public string label; 
		public string source; 
		public string destination; 
		/// <summary>
		/// A raw number, stored but not interpreted in this code.
		/// </summary>
		public int eventType; }
}
