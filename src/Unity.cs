/*
 * Static wrapper that forwards calls to the UnityFacade.Unity instance held in unity, which must
 * be assigned before first use. Most wrappers catch any exception, log it with Debug.LogError and
 * return null or false instead. loadXMLDocument, getContentOfTextFile and fileExists do not catch,
 * so their exceptions reach the caller. A separate list of registered assemblies backs
 * getAppCodeType, which resolves a type by its simple name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityFacade;
using ui;
using System.Xml;
using System.Reflection;
using AppCode;


public class Unity
{
	/// <summary>
	/// Left null here; until it is assigned every forwarded call fails, and the guarded ones only
	/// log and return a default.
	/// </summary>
	static public UnityFacade.Unity unity;

	/// <summary>
	/// getAppCodeType searches in insertion order; adding the same assembly twice only repeats it
	/// in the scan.
	/// </summary>
	public static List<Assembly> 	assemblies = new List<Assembly>();
	public static void AddAssembly(Assembly ass)
	{
		assemblies.Add(ass);
	}
	public static void AddExecutingAssembly()
	{
		AddAssembly(Assembly.GetExecutingAssembly());
		
	}
	public static void logwarning(string text)
	{
		// If logging the warning itself throws, the exception text is logged as an error instead.
		try 
		{
			Debug.LogWarning(text);
		}
		catch(Exception e)
		{
			Debug.LogError("exception in log "+ e.ToString());
		}
	}
    public static Timer createTimer()
    {
		try 
		{
	        return unity.createTimer();
		}
		catch(Exception e)
		{
			Debug.LogError("Exception : "+ e.ToString());
		}
		return null;
    }

    public static UnityFacade.View createView(string type, string id, string name, int tag, UnityFacade.View superView, Dictionary<string, UIData.UIProperty> properties = null)
    {
		try 
		{
			// A value under backgroundColor that is not a UIBackgroundColor makes this cast throw,
			// so the catch logs it and createView returns null.
			UIData.UIBackgroundColor backgroundColor = properties!= null && properties.ContainsKey("backgroundColor") ? ((UIData.UIBackgroundColor)properties["backgroundColor"]) : null;
			if (backgroundColor!=null)
			{
			}
			return unity.createView(type, id, name, tag, superView, properties);
		}
		catch(Exception e)
		{
			Debug.LogError("Exception : "+ e.ToString());
		}
		return null;
    }

	public static UnityFacade.View getViewById(string id)
	{
		try 
		{
			return unity.getViewById(id);
		}
		catch(Exception e)
		{
			Debug.LogError("Exception : "+ e.ToString());
		}
		return null;
	}
	public static void addEventHandler(UnityFacade.ShapeEventHandler eventHandler)
	{
		try 
		{
			unity.addEventHandler(eventHandler);
		}
		catch(Exception e)
		{
			Debug.LogError("Exception : "+ e.ToString());
		}
	}

    public static string getDataPath()
    {
		try 
		{
			return unity.getDataPath();
		}
		catch(Exception e)
		{
			Debug.LogError("Exception : "+ e.ToString());
		}
		return null;
    }

	public static XmlDocument loadXMLDocument(string fileName)
	{
		// Unguarded: a missing facade or a load error throws to the caller.
		return unity.loadXMLDocument(fileName);
	}
	/// <summary>
	/// Instance method, unlike the others, though it reads the same static facade.
	/// </summary>
	string getContentOfTextFile(string fileName, string extHint)
	{
		return unity.getContentOfTextFile(fileName, extHint);
	}

    public static string convertResourcesNameToLoadablePath(string strResource, string extHint = null)
    {
		try 
		{
	        return unity.convertResourcesNameToLoadablePath(strResource, extHint);
		}
		catch(Exception e)
		{
			Debug.LogError("Exception : "+ e.ToString());
		}
		return null;
    }

	public static string urlEncode(string str)
	{
		try 
		{
			return unity.urlEncode(str);
			
		}
		catch(Exception e)
		{
			Debug.LogError("Exception : "+ e.ToString());
		}
		return null;
	}
	public static byte[] UrlEncodeToBytes(string str)
	{
		try 
		{
			
			return unity.UrlEncodeToBytes(str);
		}
		catch(Exception e)
		{
			Debug.LogError("Exception : "+ e.ToString());
		}
		return null;
	}
	public static string urlDecode(string str)
	{
		
		try 
		{
			
			return unity.urlDecode(str);
		}
		catch(Exception e)
		{
			Debug.LogError("Exception : "+ e.ToString());
		}
		return null;
	}
	
    public static bool viewExistsById(string strid)
    {
		try 
		{
	        return unity.viewExistsById(strid);
		}
		catch(Exception e)
		{
			Debug.LogError("Exception : "+ e.ToString());
		}
		// false also covers a lookup that threw, not only an absent view.
		return false;
    }

    public static string getValidViewId(string hintId = null)
    {
		try 
		{
	        return unity.getValidViewId(hintId);
		}
		catch(Exception e)
		{
			Debug.LogError("Exception : "+ e.ToString());
		}
		return null;
    }

    public static UnityFacade.Image loadImage(string fileName)
    {
		try 
		{
	        return unity.loadImage(fileName);
		}
		catch(Exception e)
		{
			Debug.LogError("Exception : "+ e.ToString());
		}
		return null;
    }

    public static bool fileExists(string fileName,string extHint = "")
    {
        return unity.fileExists(fileName, extHint);
    }

	/// <summary>
	/// Linear scan of every type in each registered assembly, matching Name without its namespace;
	/// the first hit in registration order wins. For example, if two assemblies define Navbar, the
	/// earlier one's type is returned. Never returns null: with no match the result is
	/// CustomClassNotFound.
	/// </summary>
	public static Type getAppCodeType(string typeName)
	{
		foreach (var ass in assemblies) 
		{
			var types = ass.GetTypes();
			foreach (var typ in types) 
			{
				if (typ.Name==typeName)
				{
					return typ;
	        	}
	    	}
		}
	    return typeof(CustomClassNotFound);
	}
   
    public static Assembly getExecutingAssembly()
    {
		
        return Assembly.GetExecutingAssembly();
    }
}

/// <summary>
/// Fallback view type returned by getAppCodeType when no name matches.
/// </summary>
internal class CustomClassNotFound : ui.View
{
	public CustomClassNotFound():base(null)
	{
	}
}
internal class CustomClassHadNoAlloc : ui.View
{
	public CustomClassHadNoAlloc():base(null)
	{
	}
}
