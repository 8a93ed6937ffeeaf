/*
 * Holds the four diagonal arrow sprites. Reset makes all four visible again after some were
 * hidden.
 */
using UnityEngine;

public class DirectionArrows : MyMonoBehaviour {

	public tk2dSprite spriteNE;
	public tk2dSprite spriteNW;
	public tk2dSprite spriteSE;
	public tk2dSprite spriteSW;

	/// <summary>
	/// Only arrows whose GameObject is inactive get activated; ones that are already active are
	/// left alone.
	/// </summary>
	public void Reset () {
		if (spriteNE.gameObject.activeSelf == false) {
			spriteNE.gameObject.SetActive (true);		
		}
		if (spriteNW.gameObject.activeSelf == false) {
			spriteNW.gameObject.SetActive (true);		
		}
		if (spriteSE.gameObject.activeSelf == false) {
			spriteSE.gameObject.SetActive (true);		
		}
		if (spriteSW.gameObject.activeSelf == false) {
			spriteSW.gameObject.SetActive (true);		
		}
	}
}
