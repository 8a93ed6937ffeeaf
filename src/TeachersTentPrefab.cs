using UnityEngine;

// The laboratory (teachers' tent) model, with the lights lit while research runs; both are set in
// the prefab.
public class TeachersTentPrefab : BuildingPrefab {
	public Transform light;
	public Transform lighter;
}
