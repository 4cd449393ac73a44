/*
 * Keeps a short list of timed, colored messages shown in a TMP text. AddLog appends through the
 * static instance, and each frame Update ages the entries, drops expired or excess ones and
 * rebuilds the rich-text string.
 */
using TMPro;
using System.Collections.Generic;
using UnityEngine;

public class UIActivityLog : MonoBehaviour
{
    public float TimeUntilLogDissapears = 5;
    public int LogLimit = 5;
    public TMP_Text UIText;

    public static UIActivityLog instance;

    public class ActivityLog
    {
        public string text;
        public Color color;
        public float timer;
    }
    private List<ActivityLog> logs = new();

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Relies on instance having been set in Awake. An entry with the same text and color as the
    /// newest one is skipped, so repeats do not stack.
    /// </summary>
    public static void AddLog(string text, Color color)
    {
        ActivityLog log = new()
        {
            text = text,
            color = color,
            timer = instance.TimeUntilLogDissapears
        };

        if (instance.logs.Count <= 0 || instance.logs[instance.logs.Count - 1].text != text || instance.logs[instance.logs.Count - 1].color != color)
        {
            instance.logs.Add(log);
        }
    }

    private void Update()
    {
        UpdateLogTimer();
        UpdateLogText();
    }

    private void UpdateLogTimer()
    {
        int i = 0;
        while (i < logs.Count)
        {
            // Indices below Count - LogLimit are the oldest, e.g. 7 logs with a limit of 5 removes
            // two. There is no i++ after a removal because the next entry shifts into index i.
            if (logs[i].timer <= 0 || i < logs.Count - LogLimit)
            {
                logs.RemoveAt(i);
                continue;
            }

            logs[i].timer -= Time.deltaTime;
            i++;
        }
    }

    private void UpdateLogText()
    {
        string text = "";

        foreach (var log in logs)
        {
            // Each entry starts with a newline and is wrapped in a color tag built from its RGB
            // hex.
            text += $"\n<color=#{ColorUtility.ToHtmlStringRGB(log.color)}>" + log.text + "</color>";
        }

        UIText.text = text;
    }
}
