// The axes a camera shake moves along; the named kinds shake both.
[System.Flags]
public enum ShakeType
{
	horizontal = 1,
	vertical = 2,
	SKILL = horizontal | vertical,
	ObstructedSearch = horizontal | vertical
}
