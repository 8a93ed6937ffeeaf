// Sounds played by their AudioReference type; needs "public partial class AudioManager" in AudioManager.cs.
public partial class AudioManager
{
	public enum OtherSound { Star_Appears = 3002 }
}
