using System.Collections.Generic;

// Named values that the texts fill in at "~name~" (see StringProcessor).
public class UIVariables
{
	public static Dictionary<string, string> vars = new Dictionary<string, string> ();

	public static void AddVar (string name, string value)
	{
		vars [name] = value;
	}
}
