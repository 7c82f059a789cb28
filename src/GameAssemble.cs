/*
 * Runs a two-stage assembly minigame. First the player rolls each ball by dragging sideways and
 * drops the finished ball onto its place. Then the player dresses the figure by dragging menu
 * items onto slots that match their AssembleItem mode. Update_This drives only the rolling,
 * through UpdateRoll; ball placement and dressing are driven by ObjectDrag release callbacks. Each
 * inserted item is cloned onto its slot, replaces that slot in itemsSlots, and is recorded as mode
 * name to item name in a RecordAssemble, which is saved as XML on a win or on close after
 * finishing. On Start a saved record is replayed, so the dressed figure reappears and the game
 * ends straight away.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;

[System.Serializable]
public enum AssembleItem
{
  BallWhite,
  BallOrange,
  SupportLegClassic,
  SupportLegBon,
  SupportLegModern,
  SupportLegWinter,
  MustacheClassic,
  MustacheColeda,
  MustacheModern,
  MustacheGoggle,
  MustacheUgly,
  OutfitClassic,
  OutfitNaked,
  OutfitModern,
  OutfitAviator,
  OutfitSnow,
  EyesGlasses,
  EyesBulb,
  EyesMonocle,
  EyesTearing,
  HatWig,
  HatSanta,
  HatSailor,
  HatBeret,
  HatKosynka,
  HatCap
}
/// <summary>
/// Tags an object with a mode; the same component marks both the attachment slots on the assembled
/// figure and the draggable items in the menus.
/// </summary>
public class GameAssemble_AssembleItem : MonoBehaviour
{
  public AssembleItem mode;
}
public class GameAssemble : Game
{
	/// <summary>
	/// Name of the XML save file under XMLStoreClass.getPath(); when null or empty, nothing is
	/// loaded, saved or deleted.
	/// </summary>
	public string fileName;
	/// <summary>
	/// Only its Count is used: the dressing is complete once that many distinct modes have been
	/// placed.
	/// </summary>
	public List<AssembleItem> itemsRequired;
	/// <summary>
	/// Maximum 2D world distance between the finished ball and its place for the drop to count.
	/// </summary>
	public float placePrecision = 50;
	/// <summary>
	/// Maximum 2D world distance between a dragged item and its slot for insertion; also the drag
	/// length beyond which a missed drop counts as a fail.
	/// </summary>
	public float slotPrecision = 100;
  public bool stopItemsAnimation = true;
	public bool goToBack = true;
	public GameObject helperRoll;
	public List<GameAssemble_Roller> balls;
	public GameObject rollTrace;
	public Animator buttonsContainer;
	public List<GameAssemble_Button> buttons;
  public List<GameAssemble_AssembleItem> itemsSlots;

  public AudioClipLocalized audioAdviseRoll;
  public AudioClipLocalized audioAdvisePlace;
  public AudioClipLocalized audioDressComplete;
  public List<AudioClipLocalized> audioOk;
  public List<AudioClip> audioItemPlaced;
	

	/// <summary>
	/// Touch point from the previous rolling frame, or NULL_VECTOR2 when no touch was held, so the
	/// first frame of a touch only records the point.
	/// </summary>
	Vector2 placeFrom = TouchObject.NULL_VECTOR2;

	enum Mode
	{
		None,
		Roll,
		Place,
		Dress
	}

	/// <summary>
	/// Starts as Roll, but UpdateRoll does nothing until a touch moves; StartGame then picks Roll
	/// or Dress.
	/// </summary>
	Mode mode = Mode.Roll;

	int curr_ball_index = 0;
	/// <summary>
	/// Which frame in the current ball's rolls list is visible; it grows as the ball gets bigger.
	/// </summary>
	int curr_ball_roll_index = 0;
	/// <summary>
	/// Total horizontal drag length for the current ball, in the rolls' parent space; reset after
	/// each placed ball.
	/// </summary>
	float curr_dist = 0;
	float roll_angle = 0;

  public string onBallPlacedMessage;
  public string onBuildCompleteMessage;
  public string onItemPlacedMessage;
  public string onDressCompleteMessage;

  /// <summary>
  /// Distinct modes placed so far; compared against itemsRequired.Count to detect completion.
  /// </summary>
  List<AssembleItem> dressCounter;

  Randomizer rndAudioOk;

  /// <summary>
  /// Puts the scene in its pre-game state: menus hidden, only the first frame of the first ball
  /// visible, every roll collider off and every place hidden. The Randomizer is sized from
  /// audioOk.Count.
  /// </summary>
  protected override void Init()
	{
	  buttonsContainer.gameObject.SetActive(false);
	  if (helperRoll != null)
      helperRoll.SetActive(false);
	  if (balls != null && balls.Count > 0)
	  {
	    for (int i = 0; i < balls.Count; i++)
	    {
	      for (int j = 0; j < balls[i].rolls.Count; j++)
	      {
	        // A zero duration sets the alpha at once; the other frames stay transparent until
	        // UpdateRoll cross-fades them in.
	        iTween.FadeTo(balls[i].rolls[j], (j == 0 && i == 0) ? 1 : 0, 0);
	        Collider col = balls[i].rolls[j].GetComponent<Collider>();
	        if (col != null)
	          col.enabled = false;
	      }
	      balls[i].place.SetActive(false);
	    }
	  }
	  rndAudioOk = new Randomizer(audioOk.Count);
	  dressCounter = new List<AssembleItem>();
    // Turns off menu item animators so the items sit still while their menus are closed.
    if (stopItemsAnimation && buttons != null && buttons.Count > 0)
	  {
      foreach (GameAssemble_Button butt in buttons)
      {
        Animator[] animators = butt.container.GetComponentsInChildren<Animator>();
        if (animators != null && animators.Length > 0)
          foreach (Animator animator in animators)
            animator.enabled = false;
        butt.container.gameObject.SetActive(false);
      }
	  }

    TouchObject.InitTouchObjectController();
	}

  /// <summary>
  /// Record of the items inserted in this session or the restored one; created lazily by
  /// AddAssemble.
  /// </summary>
  RecordAssemble assemble;
  bool isRestoreComplete;
  
	/// <summary>
	/// RestoreAssemble runs here, before StartGame, so isRestoreComplete is already set when
	/// StartGame decides which phase to enter.
	/// </summary>
	void Start()
	{
    base.Start();
    RestoreAssemble();
	}

	/// <summary>
	/// A restored session skips play and goes straight to dressing and the result. Otherwise it
	/// rolls if there are balls and the game is not finished, and dresses if not.
	/// </summary>
	protected override void StartGame()
	{
	  base.StartGame();
    if (isRestoreComplete)
    {
      OnRestoreComplete();
      return;
    }
		if (balls != null && balls.Count > 0 && !finished)
			StartRoll(1f);
		else
		  StartDressing();
	}

	System.Collections.IEnumerator ieStartRoll;
  /// <summary>
  /// If an AudioSource is present, the delay is stretched to the length of its clip, so rolling
  /// starts only after that clip could have played.
  /// </summary>
  void StartRoll(float delay = 0.5f)
	{
    AudioSource src = GetComponent<AudioSource>();
    if (src != null)
      delay = Mathf.Max(delay, src.clip.length);
    // The handle is kept so StopRoll can cancel a start that is still waiting.
    ieStartRoll = IEStartRoll(delay);
    StartCoroutine(ieStartRoll);
  }

  /// <summary>
  /// During the wait the mode is still Place (or the initial Roll), so no roll input is taken until
  /// the delay ends. It then resets the frame index and fades in frame 0 of the current ball.
  /// </summary>
  System.Collections.IEnumerator IEStartRoll(float delay)
  {
    yield return new WaitForSeconds(delay);
    ieStartRoll = null;
    mode = Mode.Roll;
	  if (helperRoll != null)
      helperRoll.SetActive(true);
	  curr_ball_roll_index = 0;
	  iTween.FadeTo(balls[curr_ball_index].rolls[0], 1, 0.5f);
		PlayAudio(audioAdviseRoll.audioClip, false);
  }

	/// <summary>
	/// Converts horizontal finger movement into rolling. Each frame's x delta, taken in the rolls'
	/// parent space, is added as an absolute value to curr_dist, so back-and-forth dragging also
	/// counts.
	/// </summary>
	void UpdateRoll()
	{
	  Vector2 touch = TouchObject.getTouchPoint();
    if (TouchObject.isGlobalTouch() && touch != TouchObject.NULL_VECTOR2)
    {
      if (placeFrom != TouchObject.NULL_VECTOR2)
      {
        GameAssemble_Roller ball = balls[curr_ball_index];
        Vector2 diff = ball.rolls[0].transform.parent.InverseTransformPoint(touch) - ball.rolls[0].transform.parent.InverseTransformPoint(placeFrom);
        curr_dist += Mathf.Abs(diff.x);
        // max_dist is the travel needed to finish the ball: rollRange.x times rollTimes. With 5
        // frames, rollRange.x 200 and rollTimes 3, max_dist is 600. At curr_dist 300 the frame
        // index is floor(4 * 300 / 600) = 2, and the Min keeps it at 4 once curr_dist passes 600.
        float max_dist = ball.rollRange.x * ball.rollTimes;
        int new_ball_roll_index = Mathf.Min(ball.rolls.Count - 1, Mathf.FloorToInt((ball.rolls.Count-1) * curr_dist / max_dist));
        float new_x = ball.rolls[0].transform.localPosition.x;
        // The ball's x is clamped to the range -rollRange.x to +rollRange.x. The rotation is
        // derived from the clamped movement, so the ball stops spinning at the edges even though
        // curr_dist keeps growing.
        new_x = Mathf.Max(-ball.rollRange.x, Mathf.Min(ball.rollRange.x, new_x + diff.x));
        roll_angle = (new_x - ball.rolls[0].transform.localPosition.x) * ball.rollRate;
        // All frames are moved and rotated together, so a frame fading in already matches the pose
        // of the one fading out.
        for (int i = 0; i < ball.rolls.Count; i++)
        {
          GameObject roll = ball.rolls[i];
          Vector3 pos = roll.transform.localPosition;
          pos.x = new_x;
          roll.transform.localPosition = pos;
          roll.transform.Rotate(Vector3.back, roll_angle);
        }
        if (new_ball_roll_index != curr_ball_roll_index)
        {
          if (curr_ball_roll_index >= 0)
            iTween.FadeTo(ball.rolls[curr_ball_roll_index], 0, 0.5f);
          iTween.FadeTo(ball.rolls[new_ball_roll_index], 1, 0.5f);
          curr_ball_roll_index = new_ball_roll_index;
        }
        // The ball is complete. Switching to Place stops UpdateRoll. Only the last frame gets its
        // collider and a drag base at its current spot, so only it can be dragged to the place.
        if (curr_dist >= max_dist)
        {
          mode = Mode.Place;
          ball.place.SetActive(true);
          Animator anim = ball.place.GetComponent<Animator>();
          if (anim != null)
            anim.SetTrigger("show");
          GameObject last_roll = ball.rolls[ball.rolls.Count - 1];
          Collider col = last_roll.GetComponent<Collider>();
          if (col != null)
            col.enabled = true;
          ObjectDrag drag = last_roll.GetComponent<ObjectDrag>();
          if (drag != null)
          {
            drag.setBasePosition(drag.transform.localPosition);
            drag.onReleaseAction = OnRollRelease;
          }
					PlayAudio(audioAdvisePlace.audioClip, true);
        }
      }
      placeFrom = touch;
    }
	  else
    {
      placeFrom = TouchObject.NULL_VECTOR2;
    }
  }

  /// <summary>
  /// Called when the finished ball is released. A drop farther than placePrecision does nothing,
  /// and the player can drag again. A hit fixes the ball, then either starts the next ball or,
  /// after the last one, moves on to dressing.
  /// </summary>
  void OnRollRelease(int id)
  {
    if (curr_ball_index >= 0 && curr_ball_index < balls.Count)
    {
      GameAssemble_Roller ball = balls[curr_ball_index];
      GameObject roll = ball.rolls[ball.rolls.Count - 1];
      ObjectDrag drag = roll.GetComponent<ObjectDrag>();
      if (((Vector2)drag.transform.position - (Vector2)ball.place.transform.position).magnitude <= placePrecision)
      {
        PlaceBall(ball);
        curr_dist = 0;
        curr_ball_index++;
        if (curr_ball_index < balls.Count)
        {
          StartRoll();
          // The ball-placed message is sent only when another ball follows; after the last ball,
          // StartDressing sends onBuildCompleteMessage instead.
          ObjBase.SendMessageUp(onBallPlacedMessage);
        }
        else
        {
          StartDressing();
        }
				PlayAudio(audioOk[rndAudioOk.GetRandom()].audioClip, false);
			}
    }
  }

  /// <summary>
  /// Leaves only the last frame active and opaque, sets its drag base to the place position
  /// (converted into the drag's parent space) and turns its collider off so it can't be dragged
  /// again. With now true, as in restoring, it also snaps there at once instead of keeping its
  /// current position.
  /// </summary>
  void PlaceBall(GameAssemble_Roller ball, bool now = false)
  {
    for (int i = 0; i < ball.rolls.Count; i++)
    {
      ball.rolls[i].SetActive(i == ball.rolls.Count - 1);
      iTween.FadeTo(ball.rolls[i], (i == ball.rolls.Count - 1 ? 1 : 0), 0);
    }
    ObjectDrag drag = ball.rolls[ball.rolls.Count - 1].GetComponent<ObjectDrag>();
    Vector3 pos = drag.transform.parent.InverseTransformPoint(ball.place.transform.position);
    if (now)
      drag.transform.localPosition = pos;
    drag.setBasePosition(pos);
    drag.GetComponent<Collider>().enabled = false;
    Quaternion rot = ball.place.transform.rotation;
    iTween.RotateTo(drag.gameObject, rot.eulerAngles, 0.5f);

    Animator anim = ball.place.GetComponent<Animator>();
    if (anim != null)
      anim.SetTrigger("complete");
  }

  /// <summary>
  /// Cancels a pending IEStartRoll and hides the roll hint; safe to call when nothing is pending.
  /// </summary>
  void StopRoll()
	{
    if (ieStartRoll != null)
      StopCoroutine(ieStartRoll);
    if (helperRoll != null)
      helperRoll.SetActive(false);
    ieStartRoll = null;
	}

  /// <summary>
  /// Enters the dressing phase; reached after the last ball is placed, when there are no balls,
  /// when the game is already finished, or on restore.
  /// </summary>
  private void StartDressing()
	{
	  mode = Mode.Dress;
		ShowButtons();
		ObjBase.SendMessageUp(onBuildCompleteMessage);
		if (rollTrace != null)
		  iTween.FadeTo(rollTrace, 0, 0.5f);
		StopRoll();
	}

	void ShowButtons()
	{
		if (buttonsContainer != null)
		{
			buttonsContainer.gameObject.SetActive(true);
			buttonsContainer.SetTrigger("show");
		}

		// Opens the first menu, so buttons must hold at least one entry.
		OnButton(buttons[0].container);
	}

	Animator assMenu;
	/// <summary>
	/// Switches the open menu. Clicks are ignored while a previous switch is still waiting. The
	/// chosen button is scaled to 1.2 and the others to 0.9. The previously open container plays
	/// "hide" and has its items disabled, and the new one is shown 0.5 s later.
	/// </summary>
	public void OnButton(Animator container)
	{
		Debug.Log(container != null ? container.name : "NULL");

		if (ieShowCurrDressContainer != null)
			return;

		foreach (GameAssemble_Button butt in buttons)
		{
			float k = (butt.container == container) ? 1.2f : 0.9f;
			iTween.ScaleTo(butt.button, k * Vector3.one, 0.5f);

			if (butt.container == assMenu && butt.container != null)
			{
			  butt.container.enabled = true;
			  butt.container.SetTrigger("hide");
        EnableItems(butt, false);
			}
		}

		ieShowCurrDressContainer = IEShowCurrDressContainer();
		StartCoroutine(ieShowCurrDressContainer);
		// Set after StartCoroutine, yet the coroutine reads the new value, because it waits 0.5 s
		// before using assMenu.
		assMenu = container;
	}

	System.Collections.IEnumerator ieShowCurrDressContainer;
	System.Collections.IEnumerator IEShowCurrDressContainer()
	{
		yield return new WaitForSeconds(0.5f);
		ShowCurrDressContainer();
		ieShowCurrDressContainer = null;
	}

	/// <summary>
	/// Shows the menu held in assMenu. Any of its items whose name equals the name of the current
	/// slot for its mode is already on the figure, because an inserted clone keeps the item's name,
	/// so it is hidden with a zero scale.
	/// </summary>
	void ShowCurrDressContainer()
	{
		foreach (GameAssemble_Button butt in buttons)
		{
			if (butt.container == assMenu && butt.container != null)
			{
        butt.container.gameObject.SetActive(true);
				butt.container.enabled = true;
				butt.container.SetTrigger("show");

				List<GameAssemble_AssembleItem> items = CollectItems(butt.container.transform);
				if (items != null)
				{
				  for (int i = 0; i < items.Count; i++)
				  {
				    GameAssemble_AssembleItem current = items[i].gameObject.GetComponent<GameAssemble_AssembleItem>();
				    if (current != null)
				    {
				      GameAssemble_AssembleItem slot = GetItemSlot(current.mode);
				      if (slot != null && slot.name == current.name)
				      {
				        current.transform.localScale = Vector3.zero;;
              }
				    }
				  }
				}
			}
		}

		// Items become draggable only after a further 0.5 s, once the show animation has had time
		// to run.
		StartCoroutine(IEEnableItems(assMenu, true));
	}

	System.Collections.IEnumerator IEEnableItems(Animator menu, bool enabled)
	{
		yield return new WaitForSeconds(0.5f);
		EnableItems(menu, enabled);
	}

	/// <summary>
	/// The menu argument is not used; the per-button overload filters to the container held in
	/// assMenu.
	/// </summary>
	void EnableItems(Animator menu, bool enabled)
	{
		foreach (GameAssemble_Button butt in buttons)
		{
			EnableItems(butt, enabled);
		}
	}

	/// <summary>
	/// Acts only on the button whose container is assMenu. The container's Animator is turned off
	/// while its items are draggable and on otherwise. Each item's collider follows the enabled
	/// flag, and its rotation is reset to identity.
	/// </summary>
	void EnableItems(GameAssemble_Button button, bool enabled)
	{
		if (button.container != assMenu || button.container == null)
			return;

		List<GameAssemble_AssembleItem> items = CollectItems(button.container.transform);
		if (items != null)
		{
			for (int i = 0; i < items.Count; i++)
			{
				button.container.enabled = !enabled;
				GameObject obj = items[i].gameObject;

				Collider col = obj.GetComponent<Collider>();
				if (col != null)
					col.enabled = enabled;

				obj.transform.rotation = new Quaternion();

				// Enabling wires the touch and release callbacks and records the item's current
				// local position and scale as the base it returns to. targetToScale is the slot
				// for the item's mode.
				if (enabled)
				{
				  ObjectDrag drag = obj.GetComponent<ObjectDrag>();
				  if (drag != null)
				  {
				    drag.onTouchActionExternId = OnDressItemTouch;
				    drag.onReleaseAction = OnDressItemRelease;
				    drag.setBasePosition(drag.transform.localPosition);
				    drag.targetToScale = GetItemSlot(items[i].mode).transform;
				    drag.SetBaseScale();
				  }
				}
			}
		}
	}

	/// <summary>
	/// While one item is held, only that item's collider in the open menu stays on, so a second
	/// item can't be grabbed; OnDressItemRelease turns them all back on.
	/// </summary>
	void OnDressItemTouch(int id)
	{
		foreach (GameAssemble_Button button in buttons)
		{
			if (button.container == assMenu)
			{
				List<GameAssemble_AssembleItem> items = CollectItems(button.container.transform);
				if (items != null)
				{
					for (int i = 0; i < items.Count; i++)
					{
						GameObject obj = items[i].gameObject;
						Collider col = obj.GetComponent<Collider>();
						if (col != null)
						{
							col.enabled = (obj.GetInstanceID() == id);
						}
					}
				}
			}
		}
	}

  /// <summary>
  /// Searches every menu, not only the open one, and returns the first item whose GameObject name
  /// matches, or null.
  /// </summary>
  GameObject GetDressItem(string obj_name)
  {
    foreach (GameAssemble_Button button in buttons)
    {
      List<GameAssemble_AssembleItem> items = CollectItems(button.container.transform);
      if (items != null)
      {
        for (int i = 0; i < items.Count; i++)
        {
          GameObject obj = items[i].gameObject;
          if (obj.name == obj_name)
            return obj;
        }
      }    
    }
    return null;
  }

  /// <summary>
  /// With the default true, returns items whose GameAssemble_AssembleItem component is disabled;
  /// with false, the enabled ones. Returns null rather than an empty list when none match.
  /// </summary>
  List<GameAssemble_AssembleItem> GetDisabledDressItems(bool disabled=true)
  {
    List<GameAssemble_AssembleItem> items = null;
    foreach (GameAssemble_Button button in buttons)
    {
      List<GameAssemble_AssembleItem> _items = CollectItems(button.container.transform);
      if (_items != null)
      {
        for (int i = 0; i < _items.Count; i++)
        {
          GameAssemble_AssembleItem item = _items[i].GetComponent<GameAssemble_AssembleItem>();
          if (item != null && item.enabled == !disabled)
          {
            if (items == null)
              items = new List<GameAssemble_AssembleItem>();
            items.Add(item);
          };
        }
      }
    }
    return items;
  }

  /// <summary>
  /// Collects the component on parent and then on all its descendants in depth-first order, active
  /// or not, and returns null when none is found.
  /// </summary>
  List<GameAssemble_AssembleItem> CollectItems(Transform parent)
	{
    List<GameAssemble_AssembleItem> items = null;
		GameAssemble_AssembleItem cell = parent.GetComponent<GameAssemble_AssembleItem>();
		if (cell != null)
		{
			items = new List<GameAssemble_AssembleItem>();
			items.Add(cell);
		}
		if (parent.childCount > 0)
		{
			for (int i = 0; i < parent.childCount; i++)
			{
				List<GameAssemble_AssembleItem> child_items = CollectItems(parent.GetChild(i));
				if (child_items != null)
				{
					if (items == null)
						items = new List<GameAssemble_AssembleItem>();
					items.AddRange(child_items);
				}
			}
		}
		return items;
	}

	/// <summary>
	/// Handles a dropped menu item. It turns the open menu's colliders back on and tries to insert
	/// the released item. When nothing was inserted and the item was dragged farther than
	/// slotPrecision from its base position, a fail is counted, but only if the game is not
	/// finished and maxFailsCount is above zero.
	/// </summary>
	void OnDressItemRelease(int id)
	{
		Debug.Log("Assemble item released: id=" + id);

    List<GameAssemble_AssembleItem> items = null;
		GameObject triggeringItem = null;

		foreach (GameAssemble_Button button in buttons)
		{
			if (button.container == assMenu)
			{
				List<GameAssemble_AssembleItem> _items = CollectItems(button.container.transform);
				if (_items != null && _items.Count > 0)
				{
					for (int i = 0; i < _items.Count; i++)
					{
						GameObject obj = _items[i].gameObject;
						Collider col = obj.GetComponent<Collider>();
            if (col != null)
              col.enabled = true;
            if (obj.GetInstanceID() == id)
						{
              triggeringItem = obj;
							items = InsertItem(obj);						
						}
					}
				}
			}
		}

	  if (items == null)
	  {
		  if (triggeringItem != null)
		  {
		    ObjectDrag drag = triggeringItem.GetComponent<ObjectDrag>();
        Vector2 offset = (Vector2)drag.transform.localPosition - (Vector2)drag.getBasePosition();
        if (!finished && maxFailsCount > 0 && offset.magnitude > slotPrecision)
        {
          failsCount++;
          OutFail(failsCount);
        }
      }
      return;
	  }

    Debug.Log("Assemble item released: " + items.Count);

    bool complete = false;
		for (int i = 0; i < items.Count; i++)
		{
			GameAssemble_AssembleItem item = items[i];
			// Feedback plays once per drop, not once per inserted piece of a compound item.
			if (i == 0)
			{
        ObjBase.SendMessageUp(onItemPlacedMessage);
			  int rnd_clip_index = UnityEngine.Random.Range(0, audioItemPlaced.Count);
			  AudioClip clip = audioItemPlaced != null && audioItemPlaced.Count>0 ? audioItemPlaced[rnd_clip_index] : null;
			  PlayAudio(clip, false);
			}
			// Completion counts distinct modes only. Swapping one item for another of the same
			// mode adds nothing, and the game is won once the count reaches itemsRequired.Count.
			if (!dressCounter.Contains(item.mode))
			{
			  dressCounter.Add(item.mode);
			  if (!finished && dressCounter.Count >= itemsRequired.Count)
			    complete = true;
			}
		}

	  if (complete)
	  {
	    PlayAudio(audioDressComplete.audioClip, true);
      GameWin();
      SaveAssemble(assemble, fileName);
    }

    // Insertion replaced slot objects in itemsSlots, so the open menu's drag targets are pointed
    // again at the current slots.
    foreach (GameAssemble_Button button in buttons)
    {
      if (button.container == assMenu)
      {
        List<GameAssemble_AssembleItem> _items = CollectItems(button.container.transform);
        if (_items != null)
        {
          foreach (GameAssemble_AssembleItem item in _items)
          {
            ObjectDrag drag = item.GetComponent<ObjectDrag>();
            if (drag != null)
            {
              drag.targetToScale = GetItemSlot(item.mode).transform;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Tries the item and every GameAssemble_AssembleItem under it, each against the slot for its own
  /// mode. Pieces within slotPrecision of their slot, or all pieces when anyway is true as in
  /// restoring, are inserted. Returns the inserted pieces, or null when none fit.
  /// </summary>
  List<GameAssemble_AssembleItem> InsertItem(GameObject item, bool anyway = false)
	{
		// Вставить центральный предмет
	  List<GameAssemble_AssembleItem> res = null;

    List<GameAssemble_AssembleItem> _items = new List<GameAssemble_AssembleItem>();
		_items.Add(item.GetComponent<GameAssemble_AssembleItem>());
    GameAssemble_AssembleItem[] childItems = item.GetComponentsInChildren<GameAssemble_AssembleItem>();
    if (childItems != null)
	    foreach (GameAssemble_AssembleItem childItem in childItems)
	      _items.Add(childItem);

    for (int i=0; i<_items.Count; i++)
    {
      GameAssemble_AssembleItem _item = _items[i];
      GameAssemble_AssembleItem slot = GetItemSlot(_item.mode);
      if (slot != null)
      {
        Vector2 offset = (Vector2)slot.transform.position - (Vector2)_item.transform.position;
        if (anyway || offset.magnitude < slotPrecision)
        {
          InsertItem(_item, slot);
          if (res == null)
            res = new List<GameAssemble_AssembleItem>();
          res.Add(_item);
        }
      }
    }

    return res;
  }

  /// <summary>
  /// Places a copy of the menu item onto the slot with the slot's local transform, and keeps the
  /// original in the menu at zero scale with its drag disabled. Any item already shown on this slot
  /// is sent back to the menu. The slot is then replaced by the copy, so the next item of this mode
  /// swaps with the copy.
  /// </summary>
  void InsertItem(GameAssemble_AssembleItem dressItem, GameAssemble_AssembleItem slot)
  {
    GameObject _item = GameObject.Instantiate(dressItem.gameObject);
    _item.transform.SetParent(slot.transform.parent);
    _item.transform.localPosition = slot.transform.localPosition;
    _item.transform.localScale = slot.transform.localScale;
    _item.transform.localRotation = slot.transform.localRotation;
    _item.name = dressItem.name;
    Collider col = _item.GetComponent<Collider>();
    if (col != null)
      col.enabled = false;
    // оставить бутафорию на месте
    dressItem.transform.localScale = Vector3.zero;
    ObjectDrag drag = dressItem.GetComponent<ObjectDrag>();
    if (drag != null)
      drag.enabled = false;
    Animator anim = _item.GetComponent<Animator>();
    if (anim != null)
      anim.enabled = false;
    // The copy is inert: besides its collider and animator, every other MonoBehaviour on it except
    // its GameAssemble_AssembleItem is disabled.
    MonoBehaviour[] monos = _item.gameObject.GetComponents<MonoBehaviour>();
    SpriteRenderer spr = _item.GetComponent<SpriteRenderer>();
    GameAssemble_AssembleItem item = _item.GetComponent<GameAssemble_AssembleItem>();
    foreach (MonoBehaviour mono in monos)
    {
      if (mono != spr && mono != item)
        mono.enabled = false;
    }

		List <GameAssemble_AssembleItem> items = new List<GameAssemble_AssembleItem>();
    // The item shown on this slot before has the slot's name, because earlier copies keep the name
    // of the menu item. It is returned to the menu together with any item whose assemble component
    // is disabled.
    GameObject slotDressItem = GetDressItem(slot.name);
    if (slotDressItem != null)
    {
      GameAssemble_AssembleItem slot_item = slotDressItem.GetComponent<GameAssemble_AssembleItem>();
      if (slot_item != null) 
        items.Add(slot_item);
    }
    List<GameAssemble_AssembleItem> disabled_items = GetDisabledDressItems(true);
    if (disabled_items != null)
      items.AddRange(disabled_items);
    if (items != null)
    {
	    foreach (GameAssemble_AssembleItem menuItem in items)
	    {
	      // Skipping items with the inserted item's name keeps the new item hidden in the menu.
	      // The others start from the slot and either animate back to their base, or snap back and
	      // grow from zero when goToBack is false.
	      if (menuItem.name != dressItem.name)
	      {
	        ObjectDrag menuItemDrag = menuItem.GetComponent<ObjectDrag>();
	        if (menuItemDrag != null)
	        {
	          menuItemDrag.enabled = true;
	          menuItemDrag.transform.position = slot.transform.position;
	          if (goToBack)
	          {
	            menuItemDrag.goToBasePosition();
	          }
	          else
	          {
	            menuItemDrag.transform.localPosition = menuItemDrag.getBasePosition();
	            menuItemDrag.transform.localScale = Vector3.zero;
	            iTween.ScaleTo(menuItemDrag.gameObject, menuItemDrag.GetBaseScale(), 0.5f);
	          }
	        }
	      }
	    }
    }

		// The clone's component takes the slot's place, so GetItemSlot and later swaps find the
		// clone.
		itemsSlots.Remove(slot);
		GameObject.Destroy(slot.gameObject);
		itemsSlots.Add(item);

    // Records mode name to item name; a later item of the same mode uses the same key, which
    // RestoreAssemble reads back.
    if (slot != null && dressItem != null)
	    AddAssemble(slot.mode.ToString(), dressItem.name);

    // A compound clone keeps only the children of its own mode; pieces of other modes are inserted
    // as separate clones.
    GameAssemble_AssembleItem[] childItems = _item.GetComponentsInChildren<GameAssemble_AssembleItem>();
	  if (childItems != null)
	    foreach (GameAssemble_AssembleItem childItem in childItems)
	      if (childItem.mode != dressItem.mode) 
	        Destroy(childItem.gameObject);
	}

	/// <summary>
	/// Returns the first slot whose mode matches, or null. If itemsSlots is empty, it is first
	/// filled from the direct children of each ball's last roll frame.
	/// </summary>
	GameAssemble_AssembleItem GetItemSlot(AssembleItem mode)
	{
		if (itemsSlots == null || itemsSlots.Count < 1)
		{
			// Принудительно инициализировать отсутствующие места для крепления предметов
			if (itemsSlots == null)
				itemsSlots = new List<GameAssemble_AssembleItem>();
			foreach (GameAssemble_Roller ball in balls)
			{
				GameObject roll = ball.rolls[ball.rolls.Count - 1];
				if (roll.transform.childCount > 0)
				{
					for (int i = 0; i < roll.transform.childCount; i++)
					{
						GameAssemble_AssembleItem item = roll.transform.GetChild(i).GetComponent<GameAssemble_AssembleItem>();
						if (item != null)
							itemsSlots.Add(item);
					}
				}
			}
		}
		foreach (GameAssemble_AssembleItem item in itemsSlots)
		{
			if (item != null && item.mode == mode) return item;
		}
		return null;
	}

	void AddAssemble(string key, string val)
  {
    if (assemble == null)
      assemble = new RecordAssemble();
    assemble.AddItem(key, val);
  }

  /// <summary>
  /// Ends a restored game by passing the level's threshold for the saved star count to OutTime or
  /// OutFail. For example, with timeCooper 60 and timeSilver 40, two stars gives OutTime(20). A
  /// level with timeCooper 0 uses fail counts instead, and a missing result stops after the
  /// completion report.
  /// </summary>
  private void StopGame()
  {
    finished = true;
    if (InterfaceGame.Instance != null)
      InterfaceGame.Instance.GameCompleteReport();
    RecordResult result = ACCOUNT.GetResults(currLevel.id);
    Debug.Log("StopGame: result=" + (result != null ? result.ToString() : "null"));
    if (result == null)
      return;
    switch (result.stars)
    {
      case 2:
      {
        if (currLevel.timeCooper > 0)
          OutTime(currLevel.timeCooper - currLevel.timeSilver);
        else
          OutFail(currLevel.failsSilver);
          break;
        }
      case 3:
      {
        if (currLevel.timeCooper > 0)
          OutTime(currLevel.timeCooper - currLevel.timeGold);
        else
          OutFail(currLevel.failsGold);
          break;
        }
      default:
      {
        if (currLevel.timeCooper > 0)
          OutTime(0);
        else
          OutFail(currLevel.failsCooper);
        break;
        }
    }
  }
  
  /// <summary>
  /// Puts every ball straight onto its place without animation.
  /// </summary>
  private void RestoreBuild()
  {
    if (balls != null && balls.Count > 0)
    {
      foreach (GameAssemble_Roller ball in balls)
        PlaceBall(ball, true);
    }
  }

  /// <summary>
  /// If a save exists, it looks up the saved item name for each AssembleItem value and inserts that
  /// item with anyway set, ignoring distance. Modes with no matching menu item are skipped.
  /// isRestoreComplete is set only when a save was loaded.
  /// </summary>
  private void RestoreAssemble()
  {
    RecordAssemble saved = LoadAssemble(fileName);
    if (saved != null)
    {
      foreach (AssembleItem mode in (AssembleItem[])Enum.GetValues(typeof(AssembleItem)))
      {
        string modeKey = mode.ToString();
        string itemName = saved.GetItem(modeKey);
        GameObject item = GetDressItem(itemName);
        if (item != null)
        {
          ObjectDrag drag = item.GetComponent<ObjectDrag>();
          if (drag != null)
            drag.SetBaseScale();
          InsertItem(item, true);
        }
      }
      RestoreBuild();

      isRestoreComplete = true;
    }
  }

  private void OnRestoreComplete()
  {
    StartDressing();
    StopGame();
  }
  
  private RecordAssemble LoadAssemble(string fileName)
  {
    if (!String.IsNullOrEmpty(fileName))
      return (RecordAssemble)XMLStoreClass.LoadFromXml(typeof(RecordAssemble), fileName);
    return null;
  }

  private void SaveAssemble(RecordAssemble assemble, string fileName)
  {
    if (!String.IsNullOrEmpty(fileName) && assemble != null)
      XMLStoreClass.SaveToXml(assemble, fileName);
  }

  /// <summary>
  /// Deletes the save file and drops the in-memory record, so the next start begins without a
  /// restore.
  /// </summary>
  public override void Reset()
  {
    if (!String.IsNullOrEmpty(fileName))
      File.Delete(XMLStoreClass.getPath() + fileName);
    assemble = null;
  }

  /// <summary>
  /// Saves only a finished game, then cancels any pending roll start.
  /// </summary>
  protected override void OnClose()
  {
    if (finished)
      SaveAssemble(assemble, fileName);
    StopRoll();
  }

	/// <summary>
	/// Only rolling is polled each frame; the place and dress phases run from drag callbacks.
	/// </summary>
	protected override void Update_This()
	{
		if (mode == Mode.Roll)
		{
			UpdateRoll();
		}
	}
}
