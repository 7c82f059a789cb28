/*
 * Runs a matching game: a set of tappable items is placed at fixed cell positions, each with a
 * target object, and tapping an item carries it to its target. Init picks which items appear,
 * places their targets at the cell positions, optionally swaps target positions at random, and
 * hides the items not picked. A tap disables all items, moves the transporter from the item to its
 * target with iTween, and the completion callback destroys the item, plays the target's "ok"
 * animation and either wins or re-enables the items. count tracks finished deliveries against the
 * number of picked items.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GameHiddenObjects_Item
{
    /// <summary>
    /// Where the item must be delivered; its Animator, if any, receives the "ok" trigger on
    /// delivery.
    /// </summary>
    public GameObject target;
    public TouchObject item;
}

public class GameHiddenObjects : Game
{
    public List<Transform> cellPlacesList;
    public List<GameHiddenObjects_Item> itemsList;
    public Animator transporter;
    public float timeToTarget = 0.5f;
    public string onOkMessage;
    /// <summary>
    /// When true each picked item's target swaps positions with a randomly chosen picked target,
    /// possibly itself.
    /// </summary>
    public bool remixTargets = true;

    private List<GameHiddenObjects_Item> items;
    /// <summary>
    /// Local positions copied from cellPlacesList at Init; their count sets how many items are
    /// used.
    /// </summary>
    private List<Vector3> cellPlaces;

    private int count = 0;

    protected override void Init()
    {
        // get places
        cellPlaces = new List<Vector3>();
        for(int i = 0; i < cellPlacesList.Count; ++i)
        {
            cellPlaces.Add(cellPlacesList[i].localPosition);
        }

        // create 
        items = new List<GameHiddenObjects_Item>();
        var rndItem = new Randomizer(itemsList.Count);
        // On a level with no stars yet the first items are used in list order; otherwise they are
        // drawn from a Randomizer over itemsList.
        var forceAll = ACCOUNT.GetStars(currLevel.id) < 1;
        for(int i = 0; i < cellPlaces.Count; ++i)
        {
            var index = forceAll ? i : rndItem.GetRandom();
            items.Add(itemsList[index]);

            // Item i's target is placed at cell position i.
            itemsList[index].target.transform.localPosition = cellPlaces[i];
        }

        // hide another
        foreach(var item in itemsList)
        {
            // Items not picked lose their target and their tap collider, so they cannot be
            // delivered.
            if (!items.Contains(item))
            {
                item.target.SetActive(false);
                var collider = item.item.GetComponent<Collider>();
                if(collider != null)
                {
                    collider.enabled = false;
                }
            }
        }

        // enable all and add actions
        foreach (var item in items)
        {
            // check collider
            var collider = item.item.GetComponent<Collider>();
            if(collider == null)
            {
                // A BoxCollider is added when an item has none, since taps need a collider; it
                // stays disabled until StartGame.
                collider = item.item.gameObject.AddComponent<BoxCollider>();
            }
            collider.enabled = false;

            // random set target transform
            if (remixTargets)
            {
                int index = UnityEngine.Random.Range(0, items.Count);
                var pos = item.target.transform.localPosition;
                    item.target.transform.localPosition = items[index].target.transform.localPosition;
                items[index].target.transform.localPosition = pos;
            }
         
            item.item.onTapActionExternId = OnTapItem;
        }
    }

    private void EnableItems(bool enable)
    {
        foreach(var item in items)
        {
            // Delivered items have been destroyed and compare equal to null, so they are skipped
            // when items are re-enabled.
            if(item != null && item.item != null)
            {
                item.item.GetComponent<Collider>().enabled = enable;
            }
        }
    }

    protected override void StartGame()
    {
        EnableItems(true);
        base.StartGame();
    }

    private GameHiddenObjects_Item GetItem(int item_id)
    {
        foreach(var item in items)
        {
            if(item != null && item.item != null && item.item.gameObject.GetInstanceID() == item_id)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Taps are matched by the item's instance ID; an ID that is not among the picked items is
    /// ignored.
    /// </summary>
    private void OnTapItem(int id)
    {
        var item = GetItem(id);
        if(item != null)
        {
            // All items are disabled while one is in flight, so only one delivery runs at a time.
            EnableItems(false);

            // The transporter keeps its own z for the trip; only its starting position is taken
            // from the item.
            float prevZ = transporter.transform.position.z;
            transporter.transform.position = item.item.transform.position;
            item.item.transform.SetParent(transporter.transform.GetChild(0)); // first child of transporter by convention 
            item.item.transform.localPosition = Vector3.zero;

            var target = item.target.transform.position;
            target.z = prevZ;
            // iTween calls OnTransporterComplete on this GameObject with the item once the linear
            // move of timeToTarget seconds ends.
            iTween.MoveTo(transporter.gameObject, iTween.Hash(
                "position", target,
                "time", timeToTarget,
                "easetype", "linear",
                "oncompletetarget", gameObject,
                "oncomplete", "OnTransporterComplete",
                "oncompleteparams", item
                ));
            transporter.SetTrigger("go");
        }
    }

    private void OnTransporterComplete(GameHiddenObjects_Item item)
    {
        // destroy moving item
        Destroy(item.item.gameObject);

        // update target animation
        var anime = item.target.GetComponent<Animator>();
        if(anime != null)
        {
            anime.SetTrigger("ok");
        }

        count++;
        // The game is won when every picked item has been delivered; otherwise items are enabled
        // again and onOkMessage is sent upward.
        if(count >= items.Count)
        {
            GameWin();
        }
        else
        {
            EnableItems(true);
            ObjBase.SendMessageUp(onOkMessage);
        }

    }
}
