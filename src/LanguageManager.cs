/*
 * Holds the UI text table for the system language. GetLanguage sets Language, and Parse then reads
 * that language's file into Texts, so Language must be set first.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class LanguageManager
{
    private static readonly LanguageManager instance = new LanguageManager();

    public string Language;

    public readonly Dictionary<string, string> Texts = new Dictionary<string, string>();

    public static LanguageManager GetInstance()
    {
        return instance;
    }

    public string GetLanguage()
    {
        // Two-letter ISO code, such as en or de; it overwrites any value set by hand.
        Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        return Language;
    }

    /// <summary>
    /// Loads StreamingAssets/Language/&lt;language&gt;.txt, one key=value a line.
    /// </summary>
    public void Parse()
    {
        string path = Path.Combine(Application.streamingAssetsPath, "Language", Language + ".txt");
        if (!File.Exists(path))
        {
            PiLog.i(this, "no language table: " + path);
            return;
        }
        // Texts is cleared only once the file is known to exist, so a missing table keeps the
        // previous texts.
        Texts.Clear();
        foreach (string line in File.ReadAllLines(path))
        {
            // Splits at the first '=', so title=A=B gives key title and value A=B. Lines with no
            // '=', or starting with one, are skipped, and a repeated key keeps its last value.
            int split = line.IndexOf('=');
            if (split > 0)
            {
                Texts[line.Substring(0, split)] = line.Substring(split + 1);
            }
        }
    }
}
