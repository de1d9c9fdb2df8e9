/*
 * Engine facade the UI layer works through. It creates views and looks them up by id, registers
 * shape event handlers, and resolves resource paths. It also reads text and XML files, URL-encodes
 * and decodes strings, loads images and creates timers.
 */
using System.Xml;
using System.Collections.Generic;
using UIData;


using ui;

namespace UnityFacade
{
	public interface Unity
	{
		/// <summary>
		/// Omitting properties leaves it null; superView is the parent for the new view.
		/// </summary>
		View createView(string type, string id, string name, int tag, View superView, Dictionary<string,UIProperty> properties=null);
		View getViewById(string id);
		void addEventHandler(ShapeEventHandler eventHandler);
		string getDataPath();
		string convertResourcesNameToLoadablePath(string strResource, string extHint="");
		bool fileExists(string file,string extHint="");
		XmlDocument loadXMLDocument(string fileName);
		string getContentOfTextFile(string fileName,string extHint);
		string urlEncode(string str);
		byte[] UrlEncodeToBytes(string str);
		string urlDecode(string str);
		bool viewExistsById(string strid);
		string getValidViewId(string hintId=null);
		Image loadImage(string fileName);
		ui.Timer createTimer();
	}
}
