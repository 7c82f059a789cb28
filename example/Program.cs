// Plays the Unity player's part for the game: lays out the first scene and the "main" scene, runs the frames,
// prints the main screen's texts and each scene opened; with a level id, opens that level from the games list.
// The log streams to stdout by itself (Debug). Usage: dotnet run --project example [-- <level id>]
using System;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    static GameMain main;

    static T Child<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    // How the "main" scene's objects are laid out: a main camera and GameMain with the fields its code reads.
    static void MainScene()
    {
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var go = new GameObject("GameMain");
        main = go.AddComponent<GameMain>();
        main.textLanguage = Child<Text>(go.transform, "textLanguage");
        main.textVersion = Child<Text>(go.transform, "textVersion");
        main.progressMovie = Child<ProgressBar>(go.transform, "progressMovie");
        main.menuLanguage = Child<Menu>(go.transform, "MENU-LANGUAGE");
        main.menuLanguage.gameObject.SetActive(false);
        var hud = Child<InterfaceGame>(go.transform, "InterfaceGame");
        hud.gameModeContainer = new GameObject("gameMode");
        hud.gameModeContainer.transform.SetParent(hud.transform);
        hud.menuIndex = Child<MenuIndex>(hud.transform, "MenuIndex");
        hud.menuIndex.gameObject.SetActive(false);
        main.interfaceGame = hud;
    }

    static int scenesShown;

    static void PrintScenes()
    {
        for (; scenesShown < EngineHost.OpenedScenes.Count; scenesShown++)
            Console.WriteLine(">> scene opened: " + EngineHost.OpenedScenes[scenesShown]);
    }

    public static void Main(string[] args)
    {
        EngineHost.RegisterScene("main", MainScene);

        // The first scene: an object with START and its "star" child.
        var start = new GameObject("START");
        new GameObject("star").transform.SetParent(start.transform);
        start.AddComponent<START>();

        EngineHost.Run(4f);
        PrintScenes();
        Console.WriteLine(">> screen: " + main.textLanguage.text + " | " + main.textVersion.text
            + " | movie progress " + (main.progressMovie.gameObject.activeSelf ? "shown" : "hidden"));

        if (args.Length > 0)
        {
            main.interfaceGame.OpenGame(args[0]);
            int before = EngineHost.OpenedScenes.Count;
            bool opened = EngineHost.RunUntil(() => EngineHost.OpenedScenes.Count > before, 5f);
            PrintScenes();
            Console.WriteLine(">> level " + args[0] + " -> scene " + (opened ? EngineHost.OpenedScenes[before] : "none"));
        }
    }
}
