// Stand-in for NGUI: the widgets and the localization table that the scripts use. It draws nothing.
using System;
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text = string.Empty;
    public Font trueTypeFont;
}

public class UITexture : MonoBehaviour
{
    public Texture mainTexture;
    public float alpha = 1f;
    public int width = 100;
    public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}

public static class Localization
{
    private static string[] s_languages = new string[0];
    private static string s_language;

    // A header "KEY,<language>,..." and a row a key; nothing here looks a key up, so the rows are not kept.
    public static bool LoadCSV(TextAsset asset)
    {
        string[] lines = asset.text.Replace("\r", string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries);
        if (lines.Length == 0)
        {
            return false;
        }
        s_languages = lines[0].Split(',');
        s_language = null;
        return true;
    }

    // Takes a language only where the table has its column.
    public static string language
    {
        get { return s_language; }
        set
        {
            if (Array.IndexOf(s_languages, value) > 0)
            {
                s_language = value;
            }
            else
            {
                Debug.LogError("Localization: no column for " + value);
            }
        }
    }
}
