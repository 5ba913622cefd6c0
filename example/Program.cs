using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The host's part of the game: opens the scene, then runs the frame loop until the game quits or the
/// time given runs out. Usage: Example [--seconds N] [--input FILE] [--data DIR] [--seed N] [--debug on]
/// (--debug on ticks the SettingsManager's Debug Mode box, as a development build does: the third
/// game mode button then opens Hide and Seek.)
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        float seconds = 60f;
        string input = null;
        string data = "data";
        int seed = 1;
        bool debug = false;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--seconds": seconds = float.Parse(args[i + 1], CultureInfo.InvariantCulture); break;
                case "--input": input = args[i + 1]; break;
                case "--data": data = args[i + 1]; break;
                case "--seed": seed = int.Parse(args[i + 1], CultureInfo.InvariantCulture); break;
                case "--debug": debug = args[i + 1] == "on"; break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }

        ScreenText.PrintToConsole();
        GameScene.Open(System.IO.Path.GetFullPath(data), seed);
        Singleton<SettingsManager>.Instance.debugMode = debug;
        ScreenText.WatchScores(GameScene.Root.GetComponentInChildren<UIMenuRoundEnd>(true), GameScene.Root.GetComponentInChildren<UIProgressBar>(true));
        if (input != null)
        {
            Rewired.InputDevice.Load(input);
        }
        Engine.RunSeconds(seconds);
        Console.WriteLine(Engine.quitRequested ? "[quit]" : "[stopped after " + seconds + " s]");
        return 0;
    }
}

/// <summary>
/// What the screen shows: once a frame, each text on an active object that showed or changed in the
/// frame, with its object's name (and the match-end card it is on); the round-end score rows with
/// their pips once the tally is done; and the match-end progress bar whenever it rests.
/// </summary>
public static class ScreenText
{
    static readonly Dictionary<Component, string> shown = new Dictionary<Component, string>();
    static readonly List<Component> changed = new List<Component>();
    static bool menusReady;
    static UIMenuRoundEnd roundEnd;
    static bool continueShown;
    static UIProgressBar progressBar;
    static float barShown = float.NaN;
    static float barLast = float.NaN;

    public static void PrintToConsole()
    {
        UnityEngine.UI.Text.onTextShown = Show;
        TMPro.TMP_Text.onTextShown = Show;
        UIManager.OnSelectionChanged += selected =>
        {
            if (selected != null)
            {
                Console.WriteLine("[selected] " + selected.name);
            }
        };
        Engine.lateHooks.Add(PrintChanged);
        Engine.resetHooks.Add(() =>
        {
            shown.Clear();
            changed.Clear();
            menusReady = false;
            roundEnd = null;
            progressBar = null;
        });
    }

    /// <summary>
    /// Prints the round-end rows each time the screen offers Continue, and the progress bar of the
    /// match-end screen.
    /// </summary>
    public static void WatchScores(UIMenuRoundEnd menu, UIProgressBar bar)
    {
        roundEnd = menu;
        continueShown = false;
        progressBar = bar;
    }

    static void Show(Component c, string text)
    {
        if (text == null)
        {
            shown.Remove(c);
        }
        else if (!changed.Contains(c))
        {
            changed.Add(c);
        }
    }

    static void PrintChanged()
    {
        // Until the UI manager first opens a menu, every menu of the scene is still up: not printed.
        if (!menusReady)
        {
            menusReady = UIManager.Instance.GetCurrentMenu() != null;
            if (!menusReady)
            {
                changed.Clear();
                return;
            }
        }
        foreach (Component c in changed)
        {
            if (c == null || !c.gameObject.activeInHierarchy || Destroyed(c))
            {
                continue;
            }
            string text = c is TMPro.TMP_Text tmp ? tmp.text : ((UnityEngine.UI.Text)c).text;
            if (text.Length == 0 || (shown.TryGetValue(c, out string last) && last == text))
            {
                continue;
            }
            shown[c] = text;
            UIMatchEndPlayer card = c.GetComponentInParent<UIMatchEndPlayer>();
            string name = card != null && card.gameObject != c.gameObject ? card.name + " " + c.name : c.name;
            Console.WriteLine("[screen] " + name + ": " + text.Replace("\n", " "));
        }
        changed.Clear();
        ShowScoreRows();
        ShowProgressBar();
    }

    // Destroyed this frame, with its object or one above it: Unity removes it before the frame is drawn.
    static bool Destroyed(Component c)
    {
        if (Engine.DestroyPending(c))
        {
            return true;
        }
        for (Transform t = c.transform; t != null; t = t.parent)
        {
            if (Engine.DestroyPending(t.gameObject))
            {
                return true;
            }
        }
        return false;
    }

    // The bar's fill (progress towards the next unlock) when it shows and each time it stops moving.
    static void ShowProgressBar()
    {
        if (progressBar == null || !progressBar.gameObject.activeInHierarchy)
        {
            barShown = barLast = float.NaN;
            return;
        }
        float fill = progressBar.fill.fillAmount;
        if (float.IsNaN(barShown) || (fill == barLast && fill != barShown))
        {
            barShown = fill;
            Console.WriteLine("[screen] " + progressBar.name + ": " + Mathf.RoundToInt(fill * 100f) + "%");
        }
        barLast = fill;
    }

    // A row: its name, a filled pip (#) per point and an empty one (-) per point still to go, and
    // its crown.
    static void ShowScoreRows()
    {
        bool now = roundEnd != null && UIManager.Instance.GetCurrentMenu() == roundEnd && roundEnd.continueButton.gameObject.activeInHierarchy;
        if (now && !continueShown && roundEnd.content.enabled)
        {
            foreach (UIScoreRow row in roundEnd.uiScoreRows)
            {
                if (!row.gameObject.activeInHierarchy)
                {
                    continue;
                }
                var pips = new System.Text.StringBuilder();
                foreach (UIScorePoint point in row.pointContainer.GetComponentsInChildren<UIScorePoint>())
                {
                    pips.Append(point.isFilled ? '#' : '-');
                }
                Console.WriteLine("[screen] " + row.name + ": " + row.nameLabel.text + " " + pips + (row.HasCrown ? " (crown)" : ""));
            }
        }
        continueShown = now;
    }
}
