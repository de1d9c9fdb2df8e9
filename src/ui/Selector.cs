/*
 * Wraps a callback delegate. call invokes it with a parameter and logs any exception, including
 * the one thrown when no callback was set.
 */
using System;
using UnityEngine;

namespace ui
{
	public class Selector
	{
		private SelectorDelegate<System.Object> _selector;

		public Selector ()
		{
		}	
		
		public static Selector selector(SelectorDelegate<System.Object> callback)
		{
			Selector s = new Selector();
			s._selector += callback;
			return s;
		}
		
		public void call(System.Object param)
		{
			try 
			{
				_selector(param);
			}
			catch(Exception e) 
			{
				Debug.Log(e);
			}
		}
	}
}
