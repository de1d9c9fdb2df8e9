/*
 * Extension methods wrapping MiniJSON encode and decode. The decode helpers use "as", so JSON
 * whose top level is another type yields null rather than an exception.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using ui;



public static class MiniJsonExtensions
{
    public static string toJson( this Hashtable obj )
    {
        return MiniJSON.jsonEncode( obj );
    }
	public static string toJson( this Dictionary<string,string> obj )
	{
		return MiniJSON.jsonEncode( obj );
	}

    public static ArrayList arrayListFromJson( this string json )
    {
        return MiniJSON.jsonDecode( json ) as ArrayList;
    }


    public static Hashtable hashtableFromJson( this string json )
    {
        return MiniJSON.jsonDecode( json ) as Hashtable;
    }
}
