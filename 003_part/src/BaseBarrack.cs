// A barrack (normal or dark). It keeps the housing space of the troops it is training, and
// training pauses while the army camps are full until ResumeTraining.
public class BaseBarrack : BuildingAnimation {
	public int crtCapacity;
	protected bool isTrainingPaused;

	public override void PrepareAfterInit() {
		base.PrepareAfterInit();
		if (!UnitTrainingManager.listBarracks.Contains(this)) {
			UnitTrainingManager.listBarracks.Add(this);
		}
	}

	public void ResumeTraining() {
		isTrainingPaused = crtCapacity > 0 && Director.Instance.currentScreen.FreeArmyCampSpace() <= 0;
	}

	public override void SetInfoBarType() {
		infoBarTypes.Add(UIPopupInfo.BarType.TRAINING_CAPACITY);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
}
