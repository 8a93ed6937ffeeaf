// Stand-in for UnityPersianPatcher: Persian text gets the same shaping and left-to-right ordering as ArabicSupport's fixer.
namespace UnityPersianPatcher
{
	public static class PersianCharacterPatcher
	{
		public static string Patch(string text) { return ArabicSupport.ArabicFixer.Fix(text, true, false); }
	}
}
