/*
 * Bootstraps app-wide services and acts as the central message router. Awake registers this
 * instance in the static Root field, applies the account language, initialises ads, analytics,
 * purchases and notifications, and attaches helper components. MessageManager turns string
 * messages into scene changes, opened URLs or a CatchMessage broadcast to this object's hierarchy.
 * The static scene helpers check the account and level data before loading. Update unloads unused
 * assets on a timer.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ROOT : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; initROOT only creates a new ROOT object when this is still null.
    /// </summary>
    public static ROOT Root = null;
    /// <summary>
    /// Time of the last asset unload; it starts at 0, so the first unload happens once Time.time
    /// passes 5 seconds.
    /// </summary>
    float unloadTime;
    public static bool EnableRefreshMemory = true;

    void Awake ()
    {
        Debug.Log ("------ ROOT.Awake");
        Root = this;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Darkness.createDarkness(null);

        // An unset language falls back to the system language; otherwise the stored choice is
        // applied again.
        if (ACCOUNT.language == Language.Unknown) {
            ACCOUNT.SetLanguage(LANGUAGE.getSystemLanguage());
        } else {
            ACCOUNT.SetLanguage(ACCOUNT.language);
        }
        RecordLocalization.Init (this);
        BANNER.Init (ACCOUNT.IsAdsMode ());

        FLURRY.open ();
        
        gameObject.AddComponent<NotificationsManager>();
        IAP.Init();

        gameObject.AddComponent<MovieManager>();            
    }

    static public void initROOT() {
        if (Root == null) {
            // AddComponent runs Awake on the new component, which assigns Root and performs all
            // the setup.
            Root = new GameObject ("ROOT").AddComponent<ROOT> ();
        }
    }


    public void MessageManager(string message)
    {
        string message_source = null;


        // Any message that contains a URL is opened and goes no further, before any of the named
        // messages are matched.
        if (message.Contains("http://") || message.Contains("https://")) {
            goToURL (message);
            return;
        }

        // A message such as "MESSAGE_OPEN_GAME:5" passes "5" as the level id, and only the bare
        // message name reaches the switch.
        if (message.Contains ("MESSAGE_OPEN_GAME")) {
            message_source = message.Split (':') [1];
            message = "MESSAGE_OPEN_GAME";
        } 

        switch (message)
        {
            case "MESSAGE_OPEN_GAME":
                OpenGame (message_source);
                break;
            case "MESSAGE_NEXT_GAME":
                OpenNextGame ();
                break;
            case "MESSAGE_RESTART_GAME":
                OpenGame (Game.GetCurrLevel());
                break;

            case "MESSAGE_MAIN_MENU":
                OpenIndex ();
                break;
            case "MESSAGE_INDEX_MENU":
                OpenIndex ();
                break;

            case "MESSAGE_BUY_MENU":
                OpenScenePurchase ();
                break;

            case "MESSAGE_OTHER_APPS":
                openScene ("other-apps");
                break;
			case "MESSAGE_LOCKED":
				openScene ("purchase-unlock");
				break;	

            default:
                    
                    if (message.Contains ("http://")) {
                        Application.OpenURL (message);
                        break;
                    }

                    SendMessageDown (message);
                    break;

        }

    }

    public void SendMessageDown(string message)
    {        
        // "PLAY" and null are dropped. Every other message is sent to CatchMessage on this object
        // and its children, with no error when nothing receives it.
        if (message == "PLAY" || message == null) {
            return;
        }
        BroadcastMessage("CatchMessage",message,SendMessageOptions.DontRequireReceiver);                
    }



    #region Activants of scenes

    static private void OpenIndex () {
        Game.StartScene("index");
    }

    static public void OpenNextVideo() {
        openScene ("scene-video");
    }

    static public void OpenScenePurchase() {
        openScene ("purchase");
    }

    static void openScene(string sceneName){         
        Game.StartScene(sceneName);
    }

    static void goToURL (string url) {
        Application.OpenURL (url);
    }
        
    #endregion

    private void Update()
    {
        RefreshMemory();
    }

    private void RefreshMemory()
    {
        // With Time.time at 12.3 and unloadTime at 7.0, the gap is 5.3, so assets are unloaded and
        // the timer resets.
        float time = Time.time - unloadTime;
        if (EnableRefreshMemory && time > 5f)
        {
            Resources.UnloadUnusedAssets();
            unloadTime = Time.time;
        }
    }

    #region OLD ROOT

    static public void OpenScene(string sceneName)
    {
		Game.StartScene( sceneName );
    }

    static public void OpenMain()
    {
        OpenScene( "main" );
	}

	static public void OpenGame(RecordLevel level)
	{
        if (level != null) {
            // A full account or a free level loads the scene named by level.visual. Any other
            // level goes to the purchase scene, and a null level goes to "main".
            if (ACCOUNT.IsFull() || LEVELS.IsFreeLevel(level.id)) {
                OpenScene(level.visual);
            } else {
                OpenScenePurchase();
            }

        } else {
            OpenMain();
        }
	}

	static public void OpenGame(string level_id)
	{
		OpenGame(LEVELS.GetLevel (level_id));
    }

    static public void OpenGame(int sceneIndex)
    {
        OpenGame(LEVELS.GetLevel (sceneIndex));
    }

	static public void ReplayGame()
    {
        RecordLevel level = Game.GetCurrLevel();
        if (level != null)
        {
            OpenGame(level.id);
        }
        else
        {
            OpenMain();
        }
    }


    static public void OpenNextGame() {
        RecordLevel level = Game.GetCurrLevel();
		// With no current level, the level at the last index is taken. A null result loads the
		// "end" scene.
		RecordLevel next = level != null ? LEVELS.GetNextLevel(level.id) : LEVELS.GetLevel(LEVELS.GetLastLevelIndex());

		Debug.Log("OpenNextGame: " + (next != null ? next.ToString() : "null"));
		if(next != null) {
			OpenGame(next.id);
		} else {
			OpenScene("end");
		}
	}

	#endregion

    public void CheckEventSystems()
    {
        // The first EventSystem found is kept and parented under ROOT, and every other one's
        // GameObject is destroyed.
        EventSystem[] systems = GetComponentsInChildren<EventSystem>();
        if(systems == null || systems.Length < 1)
        {
            return;
        }
        if(eventSystem == null)
        {
            eventSystem = systems[0];
            eventSystem.transform.SetParent(transform);
        }
        foreach(EventSystem sys in systems)
        {
            if(sys != eventSystem && sys != null)
            {
                Destroy(sys.gameObject);
            }
        }
    }

    private EventSystem eventSystem;
}
