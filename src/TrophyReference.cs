/*
 * Loads rows of trophy probability data from the "Trophy" CSV table into one static list and looks
 * up a pair of probabilities by range difference. Init must run, and must load at least one row,
 * before either getter is called, because each getter falls back to the last row.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrophyReference
{
    public int rangeDiff;
    public float probabilityHigher;
    public float probabilityLower;
    
    public TrophyReference(int rDiff, float pHigher, float pLower)
    {
        rangeDiff = rDiff;
        probabilityHigher = pHigher;
        probabilityLower = pLower;
    }
    
    static List<TrophyReference> list = new List<TrophyReference>();
    
    public static void Init(string data)
    {
        // Clearing first makes a repeated Init replace the table instead of appending to it.
        list.Clear();
        
        int amountLine;
        string[,] table = CSVReader.GetDataReference("Trophy", data, out amountLine);
        
        for (int i = 0; i < amountLine; i++)
        {
            // Column 0 is the range threshold; columns 1 and 2 are parsed and then rounded to two
            // decimals, so 0.456 becomes 0.46.
            list.Add(new TrophyReference(int.Parse(table[i, 0]), (float)System.Math.Round(float.Parse(table[i, 1]), 2), (float)System.Math.Round(float.Parse(table[i, 2]), 2)));
        }
    }
    
    /// <summary>
    /// Returns the first row in list order whose rangeDiff is at least rDiff, so rows should be
    /// ascending. For thresholds 10, 20, 30: rDiff 15 gives row 20, and rDiff 40 falls past every
    /// row and gets row 30.
    /// </summary>
    public static float GetHigherByRange(int rDiff)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (rDiff <= list[i].rangeDiff)
            {
                return list[i].probabilityHigher;
            }
        }
        return list[list.Count - 1].probabilityHigher;
    }
    
    /// <summary>
    /// Uses the same search as GetHigherByRange but returns the lower probability.
    /// </summary>
    public static float GetLowerByRange(int rDiff)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (rDiff <= list[i].rangeDiff)
            {
                return list[i].probabilityLower;
            }
        }
        return list[list.Count - 1].probabilityLower;
    }
}
