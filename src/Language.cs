// The language codes that Localization.GetLanguageCode returns.
public enum Language { ENGLISH, Arabic }
