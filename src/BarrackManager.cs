using System.Collections.Generic;
using UnityEngine;

// The village's barracks as the training popups reach them; the list is the one UnitTrainingManager
// keeps.
public class BarrackManager : MonoBehaviour {
	public static BarrackManager Instance;

	public List<BaseBarrack> listBarracks {
		get { return UnitTrainingManager.listBarracks; }
	}

	public void Init() {
		Instance = this;
	}

	// Once the village is loaded, training picks up where it stopped.
	public void SubStart() {
		foreach (BaseBarrack barrack in listBarracks) {
			barrack.ResumeTraining();
		}
	}
}
