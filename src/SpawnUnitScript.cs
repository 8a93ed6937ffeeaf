using UnityEngine;

// A troop button of the battle's deployment bar: selected, ready, used up, or greyed once a hero's skill is spent.
public class SpawnUnitScript : MonoBehaviour
{
	public int unitType = -1;
	public UILabel quantityLabel;
	public UISprite unitIcon;

	// unitType -1 is a filler button.
	public void Init(int type)
	{
		unitType = type;
		if (quantityLabel == null)
			quantityLabel = transform.Find("Unit/Label").GetComponent<UILabel>();
		if (unitIcon == null)
			unitIcon = transform.Find("Unit/UnitIcon").GetComponent<UISprite>();
		SetHasUnitToDeploy();
	}

	public void SetActive()
	{
		unitIcon.color = Color.white;
		transform.localScale = new Vector3(1.1f, 1.1f, 1f);
	}

	public void SetHasUnitToDeploy()
	{
		unitIcon.color = Color.white;
		transform.localScale = Vector3.one;
	}

	public void SetEmpty()
	{
		unitIcon.color = Color.gray;
		transform.localScale = Vector3.one;
	}

	public void SetGrayScale()
	{
		SetEmpty();
		quantityLabel.text = string.Empty;
	}

	// A hero with no troop left to place offers its skill instead.
	public void DisplayHeroSkillUI(int type)
	{
		unitIcon.spriteName = "Icon_HeroAbility";
		quantityLabel.text = string.Empty;
	}
}
