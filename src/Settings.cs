/*
 * Keeps the sound, music, rotation and pause-time settings in static fields addressed by Type
 * values cast to int, and saves and loads them as a JSON object with Save and LoadData. ResetData
 * restores the same defaults the fields start with.
 */
using UnityEngine;
using Boomlagoon.JSON;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

public class Settings
{
	public enum Type
	{
		SOUND = 0,
		MUSIC = 1,
		ROTATED = 2,
		TIME_PAUSE = 3,
		TOTAL = 4
	}
	
	private static float sound = 1; 
	private static float music = 1;
	private static int rotated = 0;
	private static float timePause = 0f;
	
	public static void SetBool(int setType, bool setValue)
	{
		switch(setType)
		{
			case (int)Type.ROTATED:
			{
				// Stored as 1 or 0, which is the form Save writes and LoadData reads back.
				rotated = (setValue == true) ? 1 : 0;
			}
			break;
		}
	}
	
	public static void SetFloat(int setType, float setValue)
	{
		switch(setType)
		{
			case (int)Type.SOUND:
			{
				Settings.sound = setValue;
			}
			break;
			case (int)Type.MUSIC:
			{
				Settings.music = setValue;
			}
			break;
			case (int)Type.TIME_PAUSE:
			{
				Settings.timePause = setValue;
			}
			break;
		}
	}
	
	public static bool GetBool(int setType)
	{
		// Any type other than ROTATED returns true, because result starts at 1.
		int result = 1;
		
		switch(setType)
		{
			case (int)Type.ROTATED:
			{
				result = rotated;
			}
			break;
		}
		
		return result == 1;
	}
	
	public static float GetFloat(int setType)
	{
		// Types without a float case, such as ROTATED or TOTAL, return 0.
		float result = 0;
		
		switch(setType)
		{
			case (int)Type.SOUND:
			{
				result = sound;
			}
			break;
			case (int)Type.MUSIC:
			{
				result = music;
			}
		    break;
			case (int)Type.TIME_PAUSE:
			{
				result = timePause;
			}
			break;
		}
		
		return result;
	}
	
	public static JSONObject Save()
	{
		var result = new JSONObject();
		
		result.Add("sound", sound);
		result.Add("music", music);
		result.Add("rotated", rotated);
		result.Add("timePause", timePause);
		
		return result;
	}
	
	public static void LoadData(JSONObject j)
	{
		// Values are kept exactly as stored, e.g. a saved sound of 0.5 loads back as 0.5, and
		// nothing clamps them to a range.
		sound = (float)j.GetFloat("sound");
		music = (float)j.GetFloat("music");
		rotated = (int)j.GetInt("rotated");
		timePause = (float)j.GetFloat("timePause");
	}
	
	public static void ResetData()
	{
		sound = 1;
		music = 1;
		rotated = 0;
		timePause = 0f;
	}
}
