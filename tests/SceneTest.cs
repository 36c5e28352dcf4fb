using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The scripts share static singletons, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from empty PlayerPrefs; Scene.Start is a start of the app, and Play types the
/// player's commands into the scene that examples/Play builds.
/// </summary>
public abstract class SceneTest
{
    protected SceneTest()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), "card-game-tests.json"));
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        PlayerPrefs.DeleteAll();
    }

    /// <summary>What the stand-ins print while the commands run, then what the screen shows.</summary>
    protected static string Play(params string[] commands)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        foreach (string command in commands)
            output.WriteLine(global::Play.Scene.Run(command));
        return output.ToString();
    }

    /// <summary>A game left unfinished at the last quit, piles given bottom card first.</summary>
    protected static void Saved(string nextCards, params string[] piles)
    {
        PlayerPrefs.SetInt("GameGoing", 1);
        PlayerPrefs.SetString("NextCards", nextCards);
        PlayerPrefs.SetInt("MaxPower", 1);
        PlayerPrefs.SetInt("MaxValue", 2);
        for (int i = 0; i < piles.Length; i++)
            PlayerPrefs.SetString("Pile" + i, piles[i]);
    }

    protected static string Start()
    {
        global::Play.Scene.Start();
        return global::Play.Scene.Show();
    }

    protected static bool PoolShowsSet(string set) =>
        new[] { "2", "2048" }.All(value => ObjectPool.Instance.poolsByName[value].objects.All(o => o.GetComponent<SpriteRenderer>().sprite.name == set));
}
