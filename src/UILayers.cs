// The layers of the interface.
public class UILayers
{
	public enum Layer { UI = 5 }
}
