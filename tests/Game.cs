using System;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads MainScene from example/ with a fixed seed and cleared PlayerPrefs, and steps frames.
static class Game {
    public static GameManager gm => UnityEngine.Object.FindObjectOfType<GameManager>();
    public static Player player => UnityEngine.Object.FindObjectOfType<Player>();
    public static mapCreator map => UnityEngine.Object.FindObjectOfType<mapCreator>();

    // setup runs on the cleared PlayerPrefs, before the load.
    public static GameManager Load(Action setup = null, int seed = 1) {
        foreach (GameObject kept in new[] { AdManager.Instance?.gameObject, googlePlayManager.Instance?.gameObject, gm?.gameObject })
            if (kept) UnityEngine.Object.Destroy(kept);
        Engine.Step();
        PlayerPrefs.DeleteAll();
        setup?.Invoke();
        UnityEngine.Random.InitState(seed);
        Time.timeScale = 1;
        Input.touchSupported = false;
        Advertisement.result = ShowResult.Finished;
        Advertisement.ready = true;
        Engine.AddScene("MainScene", MainScene.Build);
        SceneManager.LoadScene("MainScene");
        return gm;
    }

    // No holes or misc hazards, and the first tower far away: a plain run.
    public static GameManager LoadFlat(Action setup = null) {
        GameManager g = Load(setup);
        map.holeProbability = 0;
        map.miscHazardProbability = 0;
        map.towerGap = map.maxTowerGap = 200;
        return g;
    }

    public static void Step(int frames = 1) {
        for (int i = 0; i < frames; i++) Engine.Step();
    }

    public static void Press(KeyCode key, int frames = 1) {
        Engine.Press(key);
        Step(frames);
    }
}
