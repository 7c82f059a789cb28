// Lays out what the game's scenes and prefabs hold (scenes are not written; the tests build them), through
// the engine stand-in: a main camera, the menus as Resources prefabs, the HUD of a level.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Layout
{
    public static Camera Camera()
    {
        var go = new GameObject("Main Camera");
        go.tag = "MainCamera";
        return go.AddComponent<Camera>();
    }

    public static Text Text(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.AddComponent<Text>();
    }

    public static AudioClipLocalized Clip(string name, float length = 1f)
    {
        return new AudioClipLocalized { eng = EngineHost.MakeAudioClip(name + "-en", length), rus = EngineHost.MakeAudioClip(name + "-ru", length) };
    }

    // The menu prefabs that the game loads by name: MENU-TASK, MENU-WIN, MENU-PARENT, MENU-EXIT.
    public static void Menus()
    {
        var task = EngineHost.NewPrefab("MENU-TASK");
        task.AddComponent<MenuGameTask>().text = Text(task.transform, "text");
        EngineHost.RegisterResource("MENU-TASK", task);

        var win = EngineHost.NewPrefab("MENU-WIN");
        var menuWin = win.AddComponent<MenuGameWin>();
        menuWin.text = Text(win.transform, "text");
        menuWin.stars = new GameObject[3];
        for (int i = 0; i < 3; i++) {
            menuWin.stars[i] = new GameObject("star" + i);
            menuWin.stars[i].transform.SetParent(win.transform);
        }
        EngineHost.RegisterResource("MENU-WIN", win);

        var parent = EngineHost.NewPrefab("MENU-PARENT");
        var gate = parent.AddComponent<MenuParentGate>();
        gate.textQuestion = Text(parent.transform, "question");
        gate.animeResult = parent.AddComponent<Animator>();
        gate.onCorrectAudio = Clip("correct");
        gate.onWrongAudio = Clip("wrong");
        gate.buttons = new List<ButtonPress>();
        for (int i = 0; i < 4; i++) {
            var b = new GameObject("button" + i);
            b.transform.SetParent(parent.transform);
            gate.buttons.Add(b.AddComponent<ButtonPress>());
            Text(b.transform, "label");
        }
        EngineHost.RegisterResource("MENU-PARENT", parent);

        var exit = EngineHost.NewPrefab("MENU-EXIT");
        exit.AddComponent<Menu>();
        EngineHost.RegisterResource("MENU-EXIT", exit);
    }

    public static ProgressBar Bar(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        var bar = go.AddComponent<ProgressBar>();
        bar.bar = new GameObject("fill").transform;
        bar.bar.SetParent(go.transform);
        bar.marks = new Transform[3];
        for (int i = 0; i < 3; i++) {
            bar.marks[i] = new GameObject("mark" + i).transform;
            bar.marks[i].SetParent(go.transform);
        }
        return bar;
    }

    // The HUD of a level: time and mistakes bars, the games list, next and replay buttons.
    public static InterfaceGame Interface(Transform parent = null)
    {
        var go = new GameObject("InterfaceGame");
        go.transform.SetParent(parent);
        var hud = go.AddComponent<InterfaceGame>();
        hud.progress = Bar(go.transform, "progress");
        hud.progressFails = Bar(go.transform, "progressFails");
        var index = new GameObject("MenuIndex");
        index.transform.SetParent(go.transform);
        hud.menuIndex = index.AddComponent<MenuIndex>();
        index.SetActive(false);
        hud.buttonNext = new GameObject("buttonNext");
        hud.buttonNext.transform.SetParent(go.transform);
        hud.buttonReplay = new GameObject("buttonReplay");
        hud.buttonReplay.transform.SetParent(go.transform);
        hud.gameModeContainer = new GameObject("gameMode");
        hud.gameModeContainer.transform.SetParent(go.transform);
        return hud;
    }

    // Registers the scene of a level: its Game object (set up by setup), a HUD and a camera.
    public static void Level<T>(string visual, System.Action<T> setup = null) where T : Game
    {
        EngineHost.RegisterScene(visual, () => {
            Camera();
            var go = new GameObject(visual);
            var game = go.AddComponent<T>();
            game.soundOnWin = Clip("win");
            game.interfaceGame = Interface(go.transform);
            if (setup != null) setup(game);
        });
    }

    // The full version, bought and confirmed by the store stand-in (the test's own call): every level opens.
    public static void OwnFull()
    {
        Stubs.Store.StoreService.SetOwned("studio.rendanor.snowman.full", true);
        IAP.RestorePurchase("studio.rendanor.snowman.full", null);
    }

    // Opens the level through ROOT and accepts its task; gives the running game.
    public static T Open<T>(string id) where T : Game
    {
        ROOT.initROOT();
        ROOT.OpenGame(id);
        Xunit.Assert.True(Until(() => Menu.GetActiveMenues().OfType<MenuGameTask>().Any()));
        Menu.GetActiveMenues().OfType<MenuGameTask>().First().OnAccept();
        var game = (T)Game.GetCurrGame();
        Xunit.Assert.True(game.IsStarted());
        return game;
    }

    // Frames until cond holds (false after maxSeconds of game time).
    public static bool Until(System.Func<bool> cond, float maxSeconds = 20f)
    {
        return EngineHost.RunUntil(cond, maxSeconds);
    }
}
