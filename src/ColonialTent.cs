// The colonial tent of the campaign camps: a plain BuildingAnimation.
using UnityEngine;

public class ColonialTent : BuildingAnimation {
	public override void Awake() {
		spriteScale = new Vector3(1, 1, 1);
		spriteOffset = new Vector3(0, 0, 25);
		base.Awake();
	}
}
