// The troop training popup of the barrack in selectedTile.
public class UIPopupTrainTroops : Popup
{
	public static TileObject selectedTile;

	public override void Init ()
	{
		base.Init ();
		if (selectedTile != null) selectedTile.SetTrainingPopupContent ();
	}
}
