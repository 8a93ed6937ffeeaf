using UnityEngine;

// A campaign map's node on the campaign screen, its widgets set in the prefab: name, stars, the locked, unlocked and selected views and its buttons.
public class CampaignNode : MonoBehaviour
{
	public UILabel nameLabel;
	public UISprite[] starIcons;
	public GameObject lockedView, unlockedView, selectedView;
	public UIButtonMessage btnFight, btnMessage;
	public UIDragCamera dragCamera;
	public BoxCollider boxCollider;
}
