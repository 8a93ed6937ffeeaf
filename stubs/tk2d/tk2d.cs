// Stand-in for 2D Toolkit's sprites and sprite animator: sprite ids and names, colour, scale and clip edge are kept; the animator's frame advances with time.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition
{
	public string name;
}

public class tk2dBaseSprite : MonoBehaviour
{
	// The sprite collection: the art is not shipped, so each name asked for gets the next free id and keeps it.
	static readonly List<tk2dSpriteDefinition> collection = new List<tk2dSpriteDefinition>();
	[SerializeField] int spriteId = -1;

	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
	public int SortingOrder;

	public int GetSpriteIdByName(string name)
	{
		int id = collection.FindIndex(d => d.name == name);
		if (id >= 0) return id;
		collection.Add(new tk2dSpriteDefinition { name = name });
		return collection.Count - 1;
	}

	public void SetSprite(int newSpriteId) { spriteId = newSpriteId; }
	public tk2dSpriteDefinition GetCurrentSpriteDef() { return spriteId >= 0 && spriteId < collection.Count ? collection[spriteId] : null; }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dClippedSprite : tk2dBaseSprite
{
	public Vector2 _clipTopRight = Vector2.one;
	// Rebuilds the clipped mesh in 2D Toolkit; nothing is drawn here.
	public void Build() { }
}

// Frames advance at the clip's rate while playing; the clip data is not shipped, so a clip has as many frames as the highest one set.
public class tk2dSpriteAnimator : MonoBehaviour
{
	const float fps = 30f;
	public bool playAutomatically;
	string clip;
	bool playing;
	float time;
	int frames = 1;

	void Start() { if (playAutomatically) Play(); }

	void Update()
	{
		if (playing) time += Time.deltaTime;
	}

	internal int CurrentFrame { get { return (int)(time * fps) % frames; } }

	public void Play() { Play(clip); }
	public void Play(string name) { clip = name; time = 0f; playing = true; }
	public void Stop() { playing = false; }

	public void SetFrame(int currFrame)
	{
		if (currFrame >= frames) frames = currFrame + 1;
		time = currFrame / fps;
	}
}
