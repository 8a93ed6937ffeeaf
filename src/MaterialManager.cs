/*
 * Keeps each added building material once, tints it with the current colour when asked, and points
 * the renderers under a game object at one of two unlit shaders.
 */
using System.Collections.Generic;
using UnityEngine;

// The building materials in use, tinted together with the current colour, and the shaders they draw with.
public class MaterialManager
{
	public enum ShaderType { TRANSPARENT, ALPHA_OVERLAY }

	List<Material> materials = new List<Material> ();
	Color currentColor = Color.white;

	public void Add (Material mat, bool applyColor)
	{
		// Null or already listed materials are skipped, so adding one again never retints it.
		if (mat == null || materials.Contains (mat)) return;
		materials.Add (mat);
		if (applyColor) mat.color = currentColor;
	}

	public void Remove (Material mat, bool destroy = false)
	{
		materials.Remove (mat);
		if (destroy && mat != null) Object.Destroy (mat);
	}

	public Color GetCurrentColor ()
	{
		return currentColor;
	}

	public void SetShader (Component c, ShaderType type)
	{
		SetShader (c.gameObject, type);
	}

	public void SetShader (GameObject go, ShaderType type)
	{
		Shader shader = Shader.Find (type == ShaderType.TRANSPARENT ? "Unlit/Transparent Colored" : "Unlit/Transparent Colored Overlay");
		// Inactive children count too, and setting the shared material's shader affects every
		// object that draws with that material.
		foreach (Renderer r in go.GetComponentsInChildren<Renderer> (true)) r.sharedMaterial.shader = shader;
	}
}
