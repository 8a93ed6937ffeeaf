// Language codes as Localization.GetLanguageCode returns them.
public static class LanguageCode
{
	public const int AR = Localization.ARABIC;
}
