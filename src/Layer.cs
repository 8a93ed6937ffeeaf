// The camera layers of the game's objects.
public enum Layer
{
	Default = 0,
	IconPopup = 8,
	HiddenByCamera = 31
}
