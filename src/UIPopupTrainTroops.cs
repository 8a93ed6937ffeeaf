using UnityEngine;

// The troop training popup of the barrack in selectedTile: a tap on a troop queues it, the finish button trains the
// queue at once for its gems.
public class UIPopupTrainTroops : Popup
{
	public static TileObject selectedTile;

	public override void Init ()
	{
		base.Init ();
		WireButtons ("EventFinishTraining", "CreateUnitPanel/Top/TopRight/BtnFinishtraining");
		if (selectedTile != null) selectedTile.SetTrainingPopupContent ();
	}

	void EventTrainUnit (UIButtonMessage button)
	{
		if (((BaseBarrack)selectedTile).Train ((int)button.inputParams [0])) selectedTile.SetTrainingPopupContent ();
	}

	void EventFinishTraining ()
	{
		BaseBarrack barrack = (BaseBarrack)selectedTile;
		if (barrack.trainingQueue.Count == 0 || !PayGems (UIShop.CalcTimeToGem (barrack.TotalTimeLeftSeconds ()))) return;
		barrack.FinishNow ();
		barrack.SetTrainingPopupContent ();
	}
}
