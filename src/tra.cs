/*
 * Writes the given string as one line to the console through ce.
 */
using System;

public class tra
{
	public tra ()
	{
	}
	public static void ce(string str)
	{
		System.Console.WriteLine(str);
	}
}
