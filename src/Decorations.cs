using UnityEngine;

// Flags, statues, torches and the other ornaments: one class, told apart by SetType.
public class Decorations : TileObject {
	public Decorations SetType(Type aType) {
		type = aType;
		spriteScale = Vector3.one;
		spriteOffset = new Vector3(0, 0, 10);
		return this;
	}

	public override bool IsDecoration() {
		return true;
	}

	public override bool IsFlag() {
		return type == Type.FLAG || type == Type.CAMP_FLAG || (type >= Type.FLAG_ABUDHABI && type <= Type.FLAG_UMMALQUWAIN);
	}
}
