using UnityEngine;

// One troop of a battle in the inbox and profile lists: its icon, count, level and stars; set in the prefab.
public class UsedUnitScript : MonoBehaviour
{
	public UISprite unitIcon;
	public UISprite clanIcon;
	public UILabel unitNum;
	public UILabel unitLevel;
	public Transform stars;
}
