/// <summary>
/// Static use overloads take an int, string or bool and do nothing.
/// </summary>
public class UseWarning
{
	public UseWarning ()
	{
	}
	
	public static void use (int i)
	{
	}

	public static void use (string i)
	{		
	}

	public static void use (bool i)
	{	
	}
}
