/*
 * On start, appends two fixed character-code ranges to text and has the font pre-render them at
 * the set size and style.
 */
using UnityEngine;


public class CacheFont : MonoBehaviour
{
	public Font font;
	public FontStyle style;
	public string text = string.Empty;
	public int size = 50;

	void Start()
	{		
		for (int i=33; i <= 126; i++)
		{
			text += ((char)i).ToString();
		}
		for (int i=0x0600; i <= 0x06FF; i++)
		{
			var c = ((char)i).ToString();
			text += c;
		}
		
		if (font != null)	font.RequestCharactersInTexture(text, size, style);
	}
}
