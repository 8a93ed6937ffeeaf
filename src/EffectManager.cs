using System.Collections.Generic;
using UnityEngine;

// Plays particle effects from the pool at a place, for a time, then takes them back.
public class EffectManager
{
	const float NO_VALUE = -1000f;
	const int MAX_SAME_EFFECTS = 5;

	static EffectManager instance;
	Dictionary<EffectReference.Type, List<float>> playing = new Dictionary<EffectReference.Type, List<float>> ();

	public static EffectManager Instance {
		get {
			if (instance == null) instance = new EffectManager ();
			return instance;
		}
	}

	// height: the y to draw at, -1000 keeps the position's; emit: particles to send, -1000 the prefab's own.
	public void Add (EffectReference.Type type, Vector3 position, float lifeTime = 2f, float height = NO_VALUE, float emit = NO_VALUE, Color color = default(Color))
	{
		Transform t = Spawn (type, position, height, emit, color);
		MyPoolManager.DespawnPrefab (t, lifeTime);
	}

	public void Add (EffectReference.Type type, Transform target, float lifeTime = 2f, float height = NO_VALUE, float emit = NO_VALUE, Color color = default(Color))
	{
		Add (type, target.position, lifeTime, height, emit, color);
	}

	// No more than five of a kind at once; a sixth is not shown.
	public void AddAndLimit (EffectReference.Type type, Vector3 position, float lifeTime)
	{
		List<float> ends;
		if (!playing.TryGetValue (type, out ends)) playing [type] = ends = new List<float> ();
		ends.RemoveAll (end => end <= Time.time);
		if (ends.Count >= MAX_SAME_EFFECTS) return;
		ends.Add (Time.time + lifeTime);
		Add (type, position, lifeTime);
	}

	// The caller keeps the effect and gives it back to the pool.
	public Transform AddAndReturn (EffectReference.Type type, Vector3 position)
	{
		return Spawn (type, position, NO_VALUE, NO_VALUE, default(Color));
	}

	public Transform AddAndReturnTarget (EffectReference.Type type, Vector3 position)
	{
		return AddAndReturn (type, position);
	}

	Transform Spawn (EffectReference.Type type, Vector3 position, float height, float emit, Color color)
	{
		if (height != NO_VALUE) position.y = height;
		Transform t = MyPoolManager.SpawnPrefab ("Effects", type.ToString (), EffectReference.GetPath (type), 1, MAX_SAME_EFFECTS, position);
		ParticleSystem ps = t.GetComponentInChildren<ParticleSystem> ();
		if (ps != null && emit != NO_VALUE && emit > 0) ps.Emit ((int)emit);
		if (color != default(Color)) SpriteManager.SetColor (t.gameObject, color);
		return t;
	}
}
