/*
 * Runs one playable level scene. Awake makes this the current game, destroying the previous one,
 * moves it under the root object, sets up sound and hides HELPER-tagged objects. Start fades in
 * and calls Go, which either shows a task menu or starts play. Once started, Update handles pause
 * timing, the subclass per-frame hook, the countdown display and keys, and it also carries out
 * deferred close or kill requests. A win saves stars and opens the win menu after a second, while
 * closing raises darkness and then calls Kill. Static fields carry the current level, quest and
 * menu requests across scenes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Game : MonoBehaviour
{
    /// <summary>
    /// Values handed on through onKillMessage; CatchMessage sets NEXT_GAME, RESTART_GAME and
    /// INDEX_MENU before closing.
    /// </summary>
    public const string MESSAGE_RESTART_GAME="MESSAGE_RESTART_GAME";
    public const string MESSAGE_NEXT_GAME="MESSAGE_NEXT_GAME";
    public const string MESSAGE_NEXT_QUEST="MESSAGE_NEXT_QUEST";
    public const string MESSAGE_MAIN_MENU="MESSAGE_MAIN_MENU";
    public const string MESSAGE_INDEX_MENU="MESSAGE_INDEX_MENU";
    public const string MESSAGE_OPEN_GAME="MESSAGE_OPEN_GAME";
	public const string MESSAGE_LOCATION="MESSAGE_LOCATION";
    public const string MESSAGE_BUY_MENU="MESSAGE_BUY_MENU";
    public const string MESSAGE_LOCKED="MESSAGE_LOCKED";
	public const string MESSAGE_OTHER_APPS="MESSAGE_OTHER_APPS";
    
    /// <summary>
    /// Shared pause counter. Update pauses while it is above zero and resumes once it is zero or
    /// below, so callers should pair each increment with a decrement.
    /// </summary>
    public static int pauseCount;
    /// <summary>
    /// Created on the first RequestMenu call and only appended to or counted in this class.
    /// </summary>
    protected static List<MenuRequest> requestedMenu;
    protected static Camera mainCam;
    /// <summary>
    /// The live instance; Awake destroys the previous one's GameObject before replacing it.
    /// </summary>
    protected static Game currGame;
    /// <summary>
    /// StartScene moves currLevel here before looking up the next level.
    /// </summary>
    protected static RecordLevel prevLevel;
    /// <summary>
    /// Awake only calls defineRecordLevel when this is still null, so a level set by StartScene is
    /// kept.
    /// </summary>
    protected static RecordLevel currLevel;
    protected static RecordQuest currQuest;
    protected static GameObject pageIndex;
    /// <summary>
    /// Kill writes this and lastOnKillMessage so the values outlive the destroyed object.
    /// </summary>
    protected static string closedPageId;
    protected static string lastOnKillMessage;

    /// <summary>
    /// Sent in Go before either the task menu or the game start.
    /// </summary>
    public string onGoMessage;
    public AudioClip soundEnvironment;
    
    /// <summary>
    /// Used to look up a download URL when soundOnStart has no clip.
    /// </summary>
    public string soundOnStartKey;
	public AudioClipLocalized soundOnStart;
	
    public AudioClipLocalized soundOnWin;
    public AudioClipLocalized soundOnFail;
    
    public string messageToStart;
    /// <summary>
    /// CatchMessage's default branch compares incoming messages with this to trigger GameWin.
    /// </summary>
    public string messageToWin;
    public string messageToFail;
    
    public string onStartMessage;
    public string onFinishMessage;
    public string onWinMessage;
    public string onFailMessage;
    public string onKillMessage;
    /// <summary>
    /// Invoked in Kill after onKillMessage is sent; the Close(Action) overload sets it.
    /// </summary>
    public System.Action onKillAction;

    public InterfaceGame interfaceGame;
    /// <summary>
    /// On win, entries with an Animator stay active and get a "hide" or "show" trigger, and the
    /// rest are toggled directly.
    /// </summary>
    public List<GameObject> hideOnComplete;
    public List<GameObject> unhideOnComplete;
    
    /// <summary>
    /// Controls whether Start initialises interface progress and what SpendLife returns.
    /// </summary>
    public bool interfaceOn = true;
    
    /// <summary>
    /// Update defers Kill or Close until the AudioSource has stopped playing.
    /// </summary>
    protected bool killThis;
    protected bool closeThis;
    protected bool ready;
    protected bool finished;

    /// <summary>
    /// Fail limit taken from failsCooper, or 0 with no level. OutFail shows the remaining count, so
    /// a limit of 5 with 2 fails displays 3.
    /// </summary>
    protected int maxFailsCount { 
        get { 
            if(currLevel!=null)
                return currLevel.failsCooper;
            else
                return 0;
        } 
    }
    protected int steps;
    protected int steps_complete=-1;
    
    public static RecordQuest GetCurrQuest() { return currQuest; }
    public static void SetCurrQuest(RecordQuest quest) { currQuest=quest; }
    public static RecordLevel GetCurrLevel() { return currLevel; }
    
    protected string startLevelId;

    /// <summary>
    /// -1 until StartGame runs, and Update's timing checks require it to be at least 0. Each pause
    /// shifts it forward, so elapsed time leaves pauses out.
    /// </summary>
    protected float startTime=-1;
    private float pauseTime=-1;

    private int lastStars=-1;

    private bool started;
    public bool Ready() { return ready; }
    public bool Finished() { return finished; }
    public bool IsStarted() { return started; }
    
    private bool paused;
    private bool playVideo;
    
    /// <summary>
    /// Handle to the single pending poll coroutine. It is cleared when the poll fires and stopped
    /// in OnDestroy.
    /// </summary>
    private IEnumerator iePlayAudio;
    /// <summary>
    /// Set when the start sound ducks background volume to 0.3; Update restores full volume once
    /// the source goes quiet.
    /// </summary>
    private bool mutedSound;
    
    protected int failsCount;
    
    protected GameObject[] helpers;

    private System.Action afterCloseAction;
    private string openSceneVisual;
    //***** [additional queued sounds]
    private AudioSource _audioSource;
    /// <summary>
    /// Fetched lazily and cached after the first lookup.
    /// </summary>
    private AudioSource audioSource {
        get {
            if(_audioSource==null)
                _audioSource=GetComponent<AudioSource>();
            return _audioSource;
        }
    }
    /// <summary>
    /// FIFO queue of clips waiting for the current one to finish.
    /// </summary>
    private List<AudioClip> listAudioClips;
    public static AudioSource PlayAudio(GameObject obj, AudioClip clip)
    {   return ObjBase.PlayAudio(obj, clip);
    }
    /// <summary>
    /// An unqueued call, or any call made while nothing is playing, drops the queue and the pending
    /// poll and then plays at once. A queued call made while audio plays is appended and left to
    /// CheckPlayAudio.
    /// </summary>
    public void PlayAudio(AudioClip clip, bool queue=false)
    {   if(!queue || audioSource==null || !audioSource.isPlaying) {
            if(listAudioClips!=null)
                listAudioClips.Clear();
            listAudioClips=null;
            if(iePlayAudio!=null)
                StopCoroutine(iePlayAudio);
            iePlayAudio=null;
            ObjBase.PlayAudio(gameObject, clip);
        } else {
            if(listAudioClips==null)
                listAudioClips=new List<AudioClip>();
            listAudioClips.Add(clip);
            CheckPlayAudio();
        }
    }
    private IEnumerator IEPlayAudio(float delay)
    {   yield return new WaitForSeconds(delay);
        iePlayAudio=null;
        CheckPlayAudio();
    }
    /// <summary>
    /// While the source is playing, it starts one 0.5 s poll. Once the source is idle, it plays the
    /// head of the queue, then calls itself again if clips remain so they follow the same rule.
    /// </summary>
    private void CheckPlayAudio()
    {   if(audioSource!=null && audioSource.isPlaying) {
            if(iePlayAudio==null) {
                iePlayAudio=IEPlayAudio(0.5f);
                StartCoroutine(iePlayAudio);
            }
        } 
        else if(listAudioClips!=null && listAudioClips.Count>0) {
            AudioClip clip=listAudioClips[0];
            listAudioClips.RemoveAt(0);
            ObjBase.PlayAudio(gameObject, clip);
            if(listAudioClips.Count>0)
                CheckPlayAudio();
        }
    }
    //***** [queued sounds]
	
    private void Awake()
    {
        // ROOT must be initialised before the object is reparented under ROOT.Root further down.
        ROOT.initROOT();
        
        TouchObject.ClearLock();
        
        if(currLevel==null)
            currLevel=defineRecordLevel();
        
        Debug.Log("---- Game.Awake: current level: "+(currLevel!=null? currLevel.ToString() : "NULL"));
		// Camera cleanup happens before reparenting, while the scene's cameras are still in place.
		RemoveCameras();
        transform.parent=ROOT.Root.transform;
        if(currGame!=null)
            Destroy(currGame.gameObject);
        currGame=this;
        SoundManager.init();
        
        if(soundEnvironment!=null)
            SoundManager.MANAGER.startSound(soundEnvironment);
        
        if(ACCOUNT.GetMusicState()==false)
            SoundManager.MANAGER.Mute();
        
        // Subclass hook, run after sound setup and before helpers are hidden and ready is set.
        Init();
        
        // HELPER objects stay hidden until StartGame reactivates them.
        helpers=GameObject.FindGameObjectsWithTag("HELPER");
        if(helpers!=null) {
            foreach(GameObject go in helpers)
                go.SetActive(false);
        }
        
        ROOT.Root.CheckEventSystems();
        
        ready=true;
    }
	
    protected InterfaceGame GetInterface()
    {   if(interfaceGame==null)
            interfaceGame=InterfaceGame.Instance;
        return interfaceGame;
    }
    
    private void InitInterface()
    {   if(GetInterface()!=null)
            GetInterface().InitProgress(currLevel);
    }	
    
    /// <summary>
    /// The default looks up the level by the loaded scene name; subclasses can override it.
    /// </summary>
    protected virtual RecordLevel defineRecordLevel()
    {   return LEVELS.GetLevelByVisual(Application.loadedLevelName);
    }
    
    /// <summary>
    /// The interface is hidden until StartGame, and Go runs as the callback once the darkness has
    /// faded down.
    /// </summary>
    public void Start()
	{
        if(interfaceOn)
            InitInterface();
        if(interfaceGame!=null)
            interfaceGame.gameObject.SetActive(false);
        Darkness.downDarkness(Go);
    }
	
    protected string SoundStartURL()
    {   return LEVELS.GetPageDictorURL(soundOnStartKey);
    }
    
    /// <summary>
    /// A clip that is already assigned plays at once; otherwise it is loaded from a localized URL.
    /// </summary>
    protected void SoundStartPlay()
    {   if(soundOnStart!=null && soundOnStart.audioClip!=null) {
            SoundStartPlayClip(soundOnStart.audioClip);
        } else {
            StartCoroutine(IESoundStartPlay());
        }
    }
    
    /// <summary>
    /// Polls once per frame until localization is ready; a null URL plays nothing.
    /// </summary>
    private IEnumerator IESoundStartPlay()
    {   while(!RecordLocalization.IsReady()) {
            yield return null;
        }
        string url=SoundStartURL();
        if(url!=null)
            AudioLoader.Get(gameObject, url, SoundStartPlayClip);
    }
    
    /// <summary>
    /// Ducks background music while the clip plays; Update or OnDestroy sets the volume back to 1.
    /// </summary>
    protected void SoundStartPlayClip(AudioClip clip)
    {   if(clip!=null) {
            SoundManager.MANAGER.setVolume(0.3f);
            PlayAudio(clip);
            mutedSound=true;
        }
    }
    
	/// <summary>
	/// With intro text, the task menu decides between StartGame and GoToMain; without it, play
	/// starts directly.
	/// </summary>
	public virtual void Go()
	{   if(onGoMessage!=null)
            ObjBase.SendMessageUp(onGoMessage);
		if(currLevel!=null && currLevel.txt_intro!=null) {
            GameObject goMenu=Menu.OpenMenu("MENU-TASK");
			goMenu.GetComponent<MenuGameTask>().Set(currLevel, StartGame, GoToMain);
		} else {
			StartGame();
		}
	}
    
    protected void GoToMain()
    {   Close(ROOT.OpenMain);
    }
    
    protected virtual bool SpendLife()
    {   if(interfaceOn) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// pauseTime is reset along with startTime, and helpers and the interface become visible only
    /// from this point.
    /// </summary>
    protected virtual void StartGame()
    {   startTime=Time.time;
        pauseTime=Time.time;
        started=true;
        ObjBase.SendMessageUp(onStartMessage);
        SoundStartPlay();
        FLURRY.levelStart(currLevel);
        TouchObject.InitTouchObjectController();
        if(helpers!=null) {
            foreach(GameObject go in helpers)
                go.SetActive(true);
        }
        if(interfaceGame!=null)
            interfaceGame.gameObject.SetActive(true);
    }
   
    protected virtual string GetMenuFailName() { return "MENU-FAIL"; }
	
	protected virtual void Init()
	{
	}
    
    protected virtual void outMenuIntro()
    {   GameObject goMenu=Menu.OpenMenu("MENU-INTRO");
        MenuIntro menu=goMenu.GetComponent<MenuIntro>();
        menu.Set(currLevel, StartGame, null);
        menu.transform.parent=transform;
    }
    
    /// <summary>
    /// Delays the win menu by one second after GameWin.
    /// </summary>
    private IEnumerator outMenuWinIE(int stars, string strResult)
    {   yield return new WaitForSeconds(1);
        outMenuWin(stars, strResult);
    }
    
    /// <summary>
    /// Needs the interfaceGame field itself, because its Next and Replay handlers are passed to the
    /// menu; ShowNextReplay is the third callback.
    /// </summary>
    private void outMenuWin(int stars, string strResult)
    {   if(interfaceGame != null) {
            GameObject goMenu=Menu.OpenMenu("MENU-WIN");
            MenuGameWin menu=goMenu.GetComponent<MenuGameWin>();
            menu.Set(currLevel, stars, interfaceGame.OnButtonNext, interfaceGame.OnButtonReplay, ShowNextReplay);
        }
    }
    
    private void ShowNextReplay()
    {   if(GetInterface()!=null)
            GetInterface().GameCompleteReport();
    }
    
    /// <summary>
    /// At 125 s, m=2 and s=5, so dig gives "2:05" and the other form gives 2, the "min" string,
    /// then "05 sec". At 45 s, dig gives just "45".
    /// </summary>
    protected string getTimeMinSec(float time, bool dig)
    {   int m=Mathf.FloorToInt(time/60);
        int s=Mathf.FloorToInt(time-m*60);
        string secs=s.ToString();
        if(!dig)
            secs=secs+" "+RecordLocalization.getStringLoc("sec").getString();
        if(m>0) {
            if(s<10) 
                secs="0"+secs;
            if(dig) {
                secs=m.ToString()+":"+secs;
            } else {
                secs=m.ToString()+RecordLocalization.getStringLoc("min").getString()+" "+secs;
            }
        }
        return secs;
    }
    
    protected void OutTime(float time)
    {   if(GetInterface()!=null)
            GetInterface().SetProgress(time);
    }
    
    protected void OutFail(int fail)
    {   Debug.Log(". . . . . . OutFail: "+fail);
        if(GetInterface()!=null)
            GetInterface().SetProgress(maxFailsCount-fail);
    }
	
	/// <summary>
	/// A time limit takes precedence over a fail limit, and the result is 0 with no level or
	/// neither limit. Update calls this and ignores the result.
	/// </summary>
	protected virtual int currStars()
	{	if( currLevel!=null) {
            if(currLevel.timeCooper>0) {
                float dt=Time.time-startTime;
                return CurrStarsTime(dt);
            } else if(currLevel.failsCooper>0) {
                return CurrStarsFails(failsCount);
            }
        }
		return 0;
	}
	
	void Update ()
    {
        Update_This_Always();
        
        if(!killThis && startTime>=0)
            checkAndroidButtons();
        
        // Restores full volume once the ducking start sound has finished.
        if(mutedSound) {
            if(audioSource==null || !audioSource.isPlaying) {
                mutedSound=false;
                SoundManager.MANAGER.setVolume(1);
            }
        }
        
        // Example: with play started at 10, a pause from 20 to 26 moves startTime to 16, so at
        // time 30 the elapsed time is 14.
        if(!killThis && !closeThis) {
            //------- pause
            if(pauseCount>0 && !paused) {
                paused=true;
                pauseTime=Time.time;
                onPauseStart();
            }
            if(paused && pauseCount<=0) {
                float dt=Time.time-pauseTime;
                startTime=startTime+dt;
                paused=false;
                onPauseEnd();
            }
        }
        
        // While paused, nothing below runs, including deferred close or kill.
        if(!paused) {
            if(!killThis && !closeThis && started) {
                Update_This();
            }
            //------- close
            if((closeThis || killThis) && (GetComponent<AudioSource>()==null || !GetComponent<AudioSource>().isPlaying)) {
                if(killThis) {
                    Kill();
                    return;
                }
                closeThis=false;
                Close();
                return;
            }
            //------- check status
            if(started && startTime>=0 && currLevel!=null && !finished) {
                currStars();
                //------ check time
                if(currLevel.timeCooper>0) {
                    float dt=Time.time-startTime;
                    if(dt<=currLevel.timeCooper) {
                        OutTime(currLevel.timeCooper-dt);
                    }
                }
            }
        }
	}
    
    protected virtual void onPauseStart()
    {
    }
    protected virtual void onPauseEnd()
    {
    }
    
    protected virtual void Update_This_Always()
    {
    }
	
	protected virtual void Update_This()
	{
	}
	
	/// <summary>
	/// Clears killThis and stores the level id and kill message in statics. It plays the video when
	/// CatchMessage flagged one, then notifies listeners and destroys the object.
	/// </summary>
	public void Kill()
	{	killThis=false;
        
        if(currLevel!=null)
            Game.closedPageId=currLevel.id;
        else
            Game.closedPageId=null;
        Game.lastOnKillMessage=onKillMessage;
        
        if(playVideo && currLevel.video!=null && currLevel.video.Length>0)
            Handheld.PlayFullScreenMovie(currLevel.video, Color.white, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFill);
        
        ObjBase.SendMessageUp(onKillMessage);
        if(onKillAction!=null)
            onKillAction();
        
        Destroy(gameObject);
	}	
	
    //*****
	
    public void RemoveCameras()
    {   RemoveCameras(this.gameObject);
    }
    
    /// <summary>
    /// The first MainCamera-tagged camera under the object is moved to the root and made current.
    /// Every other MainCamera object is destroyed after its clear flags and culling mask are
    /// copied, so the last one processed sets those values.
    /// </summary>
    public static void RemoveCameras(GameObject gameObject)
    {   string MAIN_CAMERA_TAG="MainCamera";
        Transform first=Tools.FindObjectWithTag(gameObject.transform, MAIN_CAMERA_TAG);
        GameObject goMain=first!=null? first.gameObject : null;
        if(goMain!=null) {
            goMain.transform.SetParent(ROOT.Root.transform);
            Camera.SetupCurrent(goMain.GetComponent<Camera>());
            GameObject[] gos=GameObject.FindGameObjectsWithTag(MAIN_CAMERA_TAG);
            if(gos!=null && gos.Length>1) {
                for(int i=0; i<gos.Length; i++) {
                    GameObject go=gos[i];
                    if(go.gameObject!=goMain.gameObject) {
                        Camera camMain=goMain.GetComponent<Camera>();
                        Camera cam   =go.GetComponent<Camera>();
                        camMain.clearFlags=cam.clearFlags;
                        camMain.cullingMask=cam.cullingMask;
                        DestroyImmediate(go);
                    }
                }
            }
        }
        if(SceneManager.sceneCount>1) {
            string scene_last=SceneManager.GetSceneAt(SceneManager.sceneCount-1).name;
            List<string> scenes=null;
            for (int i = 0; i < SceneManager.sceneCount; ++i) {
                string scene=SceneManager.GetSceneAt(i).name;
                if(scene!=scene_last) {
                    if(scenes==null)
                        scenes=new List<string>();
                    scenes.Add(scene);
                }
            }
        }
    }
	
	//*****
	
	protected void setAnimation(GameObject obj, AnimationClip clip)
	{	setAnimation(obj, clip, 1f);
	}
	
	/// <summary>
	/// Adds the Animation component and clip if missing. A negative speed starts at the clip's end
	/// so it plays backwards.
	/// </summary>
	protected void setAnimation(GameObject obj, AnimationClip clip, float speed)
	{	Animation anim=obj.GetComponent<Animation>();
		if(anim==null)
			anim=obj.AddComponent<Animation>();
		if(anim.GetClip(clip.name)==null)
			anim.AddClip(clip, clip.name);
        anim.clip=clip;
		AnimationState animState=anim[clip.name];
		animState.speed=speed;
        if(speed>=0) {
		    animState.time=0;
        } else {
            animState.time=animState.length;
        }
		anim.Play();
	}	
	
	//*****
	
    private int CurrStarsTime(float dt)
    {   if(dt<=currLevel.timeGold)
            return 3; 
        else if(dt<=currLevel.timeSilver)
            return 2; 
        else if(dt<=currLevel.timeCooper)
            return 1;
        else
            return 1;
    }
	
    /// <summary>
    /// Thresholds are inclusive. With failsGold 0 and failsSilver 2, 0 fails gives 3 stars, 1 to 2
    /// fails gives 2, and anything more gives 1; the result never drops below 1.
    /// </summary>
    private int CurrStarsFails(int fails)
    {   if(fails<=currLevel.failsGold)
            return 3; 
        else if(fails<=currLevel.failsSilver)
            return 2; 
        else if(fails<=currLevel.failsCooper)
            return 1;
        else
            return 1;
    }
	
    /// <summary>
    /// Uses the same rule as currStars. With neither limit set, it awards 1 star and passes null
    /// result text; zero mistakes shows the localized "no".
    /// </summary>
    protected void GameWin()
    {   int stars=1;
        string strTime=null;
        float dt=Time.time-startTime;
        if(currLevel!=null) {
            if(currLevel.timeCooper>0) {
                stars=CurrStarsTime(dt);
                strTime=RecordLocalization.getStringLoc("time").getString()+": "+getTimeMinSec(dt,false);
            } else if(currLevel.failsCooper>0) {
                stars=CurrStarsFails(failsCount);
                string fails=failsCount>0? failsCount.ToString() : RecordLocalization.getStringLoc("no").getString();
                strTime=RecordLocalization.getStringLoc("mistakes").getString()+": "+fails;
            }
        }
        GameWin(stars, dt, strTime);
    }
    
	protected void GameWin(int stars, float dt)
	{   string strTime=RecordLocalization.getStringLoc("time").getString()+": "+getTimeMinSec(dt,false);
        GameWin(stars, dt, strTime);
	}
    
    /// <summary>
    /// A value of 0 shows the localized "no" instead of the digit.
    /// </summary>
    protected void GameWin(int stars, string strLocKey, int val)
    {   string strVal=val.ToString();
        if(val==0) 
            strVal=RecordLocalization.getStringLoc("no").getString();
        string strRes=RecordLocalization.getStringLoc(strLocKey).getString()+": "+strVal;
        GameWin(stars, Time.time-startTime, strRes);
    }
    
    protected void GameWin(int stars, string strRes)
    {   GameWin(stars, Time.time-startTime, strRes);
    }

    private void PlayAudio(AudioClipLocalized clip)
    {   if(clip!=null) {
            ObjBase.PlayAudio(gameObject, clip.audioClip);
        }
    }

    private void PlayAudio(AudioClip clip)
    {   if(clip!=null) {
            ObjBase.PlayAudio(gameObject, clip);
        }
    }
    
    protected void StopAudio()
    {   AudioSource audio=gameObject.GetComponent<AudioSource>();
        if(audio!=null)
            audio.Stop();
    }
    
    protected void GameWin(int stars, float time, string strRes)
    {   
        // finished guards against a second win.
        if(!finished) {
            // Clearing started stops Update_This and the countdown.
            started=false;
            finished=true;
            
            SetActive(hideOnComplete, false);
            SetActive(unhideOnComplete, true);
            
            // Results are saved before sounds and menus run, so the stars are kept even if the
            // player leaves during the one-second delay. With no current level there is no record
            // to save them under.
            if(currLevel!=null) {
                FLURRY.levelComplete(currLevel.id, stars);
                ACCOUNT.AddResults(currLevel.id, stars);
                ACCOUNT.Save();
            }
           
            // Queued, so it waits for any narration that is still playing.
            PlayAudio(soundOnWin.audioClip, true);
            
            // Listeners get the win message first, then the general finish message.
            ObjBase.SendMessageUp(onWinMessage);
            ObjBase.SendMessageUp(onFinishMessage);
            
            StartCoroutine(outMenuWinIE(stars, strRes));
            Debug.Log("GameWin: stars="+stars+" time="+time);
        } else {
            Debug.LogError("GameWin already started!");
        }
    }
    
    /// <summary>
    /// Objects with an Animator are activated and given a trigger, so "hiding" plays an animation
    /// instead of disabling them.
    /// </summary>
    private void SetActive(List<GameObject> items, bool active)
    {   if(items!=null && items.Count>0) {
            foreach(GameObject go in items) {
                if(go!=null) {
                    Debug.Log(go.name+" hide="+active);
                    Animator anim=go.GetComponent<Animator>();
                    if(anim!=null) {
                        go.SetActive(true);
                        anim.SetTrigger(active? "show":"hide");
                    } else {
                        go.SetActive(active);
                    }
                }
            }
        }
    }
    
    //*****
    
    public void Close(System.Action onKillAction)
    {   this.onKillAction=onKillAction;
        Close();
    }
    
    public void Close(string onKillMessage)
    {   this.onKillMessage=onKillMessage;
        Close();
    }
    
    /// <summary>
    /// Subclass hook first; Kill then runs once the darkness has fully risen.
    /// </summary>
    public void Close()
    {   OnClose();
        Darkness.riseDarkness(Kill);
    }
    
    protected virtual void OnClose()
    {
    }
    
    //*****
    
    void OnDestroy()
    {   if(iePlayAudio!=null)
            StopCoroutine(iePlayAudio);
        // Undoes any ducking left by the start sound.
        SoundManager.MANAGER.setVolume(1);
        ROOT.EnableRefreshMemory=true;
    }
    
    //*****
    
    public static Game GetCurrGame()
    {   return currGame;
    }
    
    protected int getStars()
    {   return -1;
    }

    protected void saveStars(int stars)
    {
    }

    public static bool isAvailable(int pageNumber)
    {   return false;
    }
    
    protected float simpleRate()
    {   return simpleRate(5);
    }
    
    /// <summary>
    /// Example: 3 fails in a row with failsMax 5 gives 0.6, and the result is capped at 1.
    /// </summary>
    protected float simpleRate(int failsMax)
    {   if(currLevel!=null) {
            int fails=ACCOUNT.GetFailsInRow(currLevel.id);
            return Mathf.Min(1, (float)fails/failsMax);
        }
        return 0;
    }
    
    /// <summary>
    /// 3 stars gives 0, 0 stars gives 1, and no level gives 1.
    /// </summary>
    protected float simpleRateStars()
    {   if(currLevel==null) {
            return 1;
        }
        int stars=ACCOUNT.GetStars(currLevel.id);
        return (3f-stars)/3f;
    }

    /// <summary>
    /// The scalar becomes a forward offset of dz.
    /// </summary>
    public static void RequestMenu(string menu_name, float dz)
    {   RequestMenu(null, Vector3.forward*dz, null, menu_name);
    }

    public static void RequestMenu(string menu_name, Vector3 dv)
    {   RequestMenu(null, dv, null, menu_name);
    }
    
    public static void RequestMenu(Transform parent, Vector3 dv, string menu_name)
    {   RequestMenu(parent, dv, null, menu_name);
    }

    public static void RequestMenu(Transform parent, Vector3 dv, Menu menu)
    {   RequestMenu(parent, dv, menu, null);
    }
    
    /// <summary>
    /// Either menu or menu_name may be null depending on which overload was used.
    /// </summary>
    public static void RequestMenu(Transform parent, Vector3 dv, Menu menu, string menu_name)
    {   if(requestedMenu==null) {
            requestedMenu=new List<MenuRequest>();
        }
        requestedMenu.Add(new MenuRequest() { menu=menu, menu_name=menu_name, parent=parent, dv=dv});
    }
    
    public static bool HasRequestedMenu()
    {   if(requestedMenu!=null && requestedMenu.Count>0)
            return true;
        return false;
    }

    /// <summary>
    /// The id is kept in a field so StartLevel, run as the kill action from Kill, can open it.
    /// </summary>
    public void OpenLevel(string level_id)
    {   started=false;
        startLevelId=level_id;
        Close(StartLevel);
    }
    private void StartLevel()
    {   if(startLevelId!=null)
            ROOT.OpenGame(startLevelId);
    }
    
    //***************

    public void OnAbout()
    {   OpenScene("about");
    }

    public void OnMovie()
    {   OpenScene("movie");
    }

    public void OnMain()
    {   OpenScene("main");
    }
    
    /// <summary>
    /// With a negative last index, or on a non-full account at or beyond the last free-level count,
    /// it shows the index menu instead of advancing. For example, if the last count is 10, index 10
    /// on a non-full account opens the index menu.
    /// </summary>
    public void OnGames()
    {   int levelIndex=LEVELS.GetLastLevelIndex();
        if(levelIndex<0 || 
            (!ACCOUNT.IsFull() && levelIndex>=ACCOUNT.FREE_LEVELS_COUNTS[ACCOUNT.FREE_LEVELS_COUNTS.Length-1])) {
            interfaceGame.menuIndex.Show();
        } else {
            Close(ROOT.OpenNextGame);
        }
    }

    /// <summary>
    /// Goes through darkness straight to the scene load without Close or Kill; the name waits in a
    /// field for DoOpenScene.
    /// </summary>
    private void OpenScene(string sceneVisual)
    {   openSceneVisual=sceneVisual;
        Darkness.riseDarkness(DoOpenScene);
    }
    
    private void DoOpenScene()
    {   ROOT.OpenScene(openSceneVisual);
    }

    #region  [check android buttons]
    protected virtual void onAndroidHome()
    {   Debug.Log("onAndroidHome");
    }

    /// <summary>
    /// Escape goes to the main scene only when no menu is open.
    /// </summary>
    protected virtual void onAndroidEscape()
    {   if(Menu.GetActiveMenues()==null || Menu.GetActiveMenues().Count<1)
            OnMain();
    }
    protected virtual void onAndroidMenu()
    {   Debug.Log("onAndroidMenu");
    }

    protected virtual void onKeyboardLeft()
    {   Debug.Log("onKeyboardLeft");
    }
    protected virtual void onKeyboardRight()
    {   Debug.Log("onKeyboardRight");
    }
    protected virtual void onKeyboardUp()
    {   Debug.Log("onKeyboardUp");
    }
    protected virtual void onKeyboardDown()
    {   Debug.Log("onKeyboardDown");
    }
    protected virtual void onKeyboardEnter()
    {   Debug.Log("onKeyboardEnter");
    }

    /// <summary>
    /// Update calls this only before a kill and after startTime is set.
    /// </summary>
    private void checkAndroidButtons()
    {   if(Input.GetKeyDown(KeyCode.Escape))
            onAndroidEscape();
        if(Input.GetKeyDown(KeyCode.Home))
            onAndroidHome();
        if(Input.GetKeyDown(KeyCode.Menu))
            onAndroidMenu();
        if(Input.GetKeyDown(KeyCode.LeftArrow))
            onKeyboardLeft();
        if(Input.GetKeyDown(KeyCode.RightArrow))
            onKeyboardRight();
        if(Input.GetKeyDown(KeyCode.UpArrow))
            onKeyboardUp();
        if(Input.GetKeyDown(KeyCode.DownArrow))
            onKeyboardDown();
        if(Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
            onKeyboardEnter();
    }
    #endregion
    
    //*****
    
    public static void StartScene(string visual)
    {   prevLevel=currLevel;
        // currLevel is set before the additive load so the new scene's Awake keeps it.
        currLevel=LEVELS.GetLevelByVisual(visual);
        Debug.Log("StartScene: prev="+(prevLevel!=null? prevLevel.ToString() : "NULL")+" curr="+(currLevel!=null? currLevel.ToString() : "NULL"));
        SceneManager.LoadScene(visual, LoadSceneMode.Additive);
    }
    
    //*****
    
    public virtual void Reset()
    {
    }
    
    //*****
	
	protected virtual void CatchMessage_This(string message)
	{
	}
	
	/// <summary>
	/// The menu messages set onKillMessage and close. MAIN reports an abort only if play had
	/// started, and the default branch wins on messageToWin unless already finished. The subclass
	/// hook runs after every message.
	/// </summary>
	protected void CatchMessage(string message)
	{	switch(message) {
            case "MENU_MESSAGE_START":
                {   SendMessage(onStartMessage);
                    SoundStartPlay();
                    StartGame();
                    break;
                }
            case "MENU_MESSAGE_NEXT":
                {   onKillMessage=MESSAGE_NEXT_GAME;
                    // Makes Kill play the level video before the next game.
                    playVideo=true;
                    Close();
                    break;
                }
            case "MENU_MESSAGE_REPLAY":
                {   onKillMessage=MESSAGE_RESTART_GAME;
                    Close();
                    break;
                }
            case "MENU_MESSAGE_MAIN":
                {   if(started)
                        FLURRY.levelAbort(currLevel);
                    onKillMessage=MESSAGE_INDEX_MENU;
                    Close();
                    break;
                }
            default:
                {   if(message==messageToWin && !finished) {
                        GameWin();
                    }
                    break;
                }
        }
		CatchMessage_This(message);
	}
}
