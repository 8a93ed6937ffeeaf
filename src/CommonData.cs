// Sign-in state shared by the settings: Facebook is never signed in here.
public class CommonData
{
	public static bool isFBLogin;
}
