/*
 * Logs the grayscale value of the assigned sprite's color when the scene starts; Test5 reads and
 * parses a saved replay JSON file.
 */
using UnityEngine;
using System.IO;
using Boomlagoon.JSON;


public class Test : MonoBehaviour {

	
	// Use this for initialization
	void Start () {
		TestColor();
	}
	
	public tk2dSprite sprite;
	
	void Test5()
	{
		Debug.Log("$$$$$$$$$$$$$$$$$$$$$$$$$$$");
		JSONObject obj = JSONObject.Parse(File.ReadAllText(Application.persistentDataPath + "/replayData.txt"));
	}
	
	void TestColor()
	{
		Debug.Log(this.sprite.color.grayscale);
	}
}
