/*
 * Runs a tap game over several rounds in which each round fills the cells with a slice of correct
 * items and random wrong ones, and the player must tap the correct ones. Correct cells are
 * remembered by the cell's instance ID, and a tap clears and disables that cell whatever its
 * content. A correct tap advances the progress bar, and finding all correct items in a round
 * either starts the next round after a second or, after the last round, wins. A wrong tap plays a
 * wrong sound and counts a fail.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameFoodNofood : Game
{
    // sets of items
    public List<GameObject> correctItems;
    public List<GameObject> wrongItems;

    public List<TouchObject> cells;

    public Animator cellsContainer;

    public List<AudioClipLocalized> soundsCorrect;
    public List<AudioClipLocalized> soundsWrong;

    public ProgressBar progress;

    public int rounds = 3;

    private Randomizer rndWrong;

    /// <summary>
    /// Start of the next slice of correctItems; it grows by countInRound after each round.
    /// </summary>
    private int curr_index;
    /// <summary>
    /// Instance IDs of the cells that hold a correct item in the current round; each is removed
    /// when tapped.
    /// </summary>
    private List<int> correct_ids;
    private int curr_count;

    private int curr_round;

    /// <summary>
    /// Correct items per round, from integer division: for example 10 correct items and 3 rounds
    /// give 3 per round, and one item is never shown.
    /// </summary>
    private int countInRound {
        get {
            return Mathf.FloorToInt(correctItems.Count / rounds);
        }
    }

    protected override void Init()
    {
        // setup progressbar
        progress.Set(0, countInRound * rounds);

        foreach (var cell in cells)
        {
            cell.onTapActionExternId = OnItemTap;
        }

        rndWrong = new Randomizer(wrongItems.Count);

        // Cells take no taps until the first round has filled them.
        CellsEnable(false);
    }

    protected override void StartGame()
    {
        base.StartGame();
        StartRound();
    }

    private void CellsEnable(bool enable)
    {
        foreach(var cell in cells)
        {
            cell.GetComponent<Collider>().enabled = enable;
        }
    }

    /// <summary>
    /// Destroy takes effect after the current frame, so childCount stays the same while this loop
    /// runs and every old child is reached.
    /// </summary>
    private void Insert(GameObject proto, GameObject cell)
    {
        if (cell.transform.childCount > 0) {
            for(int i = 0; i < cell.transform.childCount; ++i)
            {
                Destroy(cell.transform.GetChild(i).gameObject);
            }
        }

        var item = Instantiate(proto);
        item.transform.SetParent(cell.transform);
        // The new item sits at the cell's origin moved one unit toward negative z.
        item.transform.localPosition = Vector3.back;
        item.transform.localScale = Vector3.one;
    }

    private IEnumerator IEStartRound(float delay)
    {
        yield return new WaitForSeconds(delay);
        StartRound();
    }

    /// <summary>
    /// Refills every cell for a new round; the first countInRound cells drawn from the Randomizer
    /// receive the current slice of correct items, and the rest get random wrong items.
    /// </summary>
    private void StartRound()
    {
        curr_count = 0;
        if(correct_ids == null)
        {
            correct_ids = new List<int>();
        }
        else
        {
            correct_ids.Clear();
        }
        var rndCell = new Randomizer(cells.Count);
        for (int i = 0; i < cells.Count; ++i)
        {
            var index = rndCell.GetRandom();
            if (i < countInRound) { 
                // The cell, not the item, is recorded, because taps report the cell's instance ID.
                correct_ids.Add(cells[index].gameObject.GetInstanceID());
            }

            var item = i < countInRound ? correctItems[curr_index + i] : wrongItems[rndWrong.GetRandom()];
            Insert(item, cells[index].gameObject) ;
        }

        // Cells are shown and re-enabled here, which also undoes the per-cell disabling from taps
        // in the previous round.
        cellsContainer.SetTrigger("show");
        CellsEnable(true);
    }

    /// <summary>
    /// Finds the cell whose GameObject has the given instance ID, or returns null if none does.
    /// </summary>
    private GameObject GetCell(int id)
    {
        foreach (var cell in cells)
        {
            if (cell.gameObject.GetInstanceID() == id) return cell.gameObject;
        }

        return null;
    }

    private void ClearCell(GameObject cell)
    {
        if(cell != null)
        {
            if(cell.transform.childCount > 0)
            {
                for(int i = 0; i < cell.transform.childCount; ++i)
                {
                    Destroy(cell.transform.GetChild(i).gameObject);
                }
            }
        }
    }

    private void PlayRandomAudio(List<AudioClipLocalized> clips)
    {
        if(clips != null)
        {
            // Picks a random index; a null entry at that index plays nothing.
            var rnd = Random.Range(0, clips.Count);
            if (clips[rnd] != null)
            {
                PlayAudio(clips[rnd].audioClip);
            }
        }
    }

    private void OnItemTap(int id)
    {
        Debug.Log("cell tapped: id=" + id);
        // The tapped cell is emptied whether the tap was correct or wrong, and takes no more taps
        // until the next round.
        var tapped = GetCell(id);
        ClearCell(tapped);
        if (tapped != null) tapped.GetComponent<Collider>().enabled = false;
        // Remove returns true only if the ID was still in the list, so a correct cell counts once.
        if (correct_ids != null && correct_ids.Remove(id))
        {
            Debug.Log("--- correct ---");

            curr_count++;
            // Total correct items so far: for example in the second round (curr_round 1) with 3
            // per round, the second correct tap gives 1 * 3 + 2 = 5.
            int count = curr_round * countInRound + curr_count;
            Debug.Log(count);
            progress.Set(count);
            if(curr_count >= countInRound)
            {
                // The next round takes the following slice of correctItems.
                curr_index += countInRound;
                curr_round++;

                cellsContainer.SetTrigger("hide");
                CellsEnable(false);

                if(curr_round >= rounds)
                {
                    GameWin();
                }
                else
                {
                    PlayRandomAudio(soundsCorrect);
                    // The next round starts after one second, once the hide trigger has been sent.
                    StartCoroutine(IEStartRound(1f));
                }
            }
        }else
        {
            Debug.Log("--- wrong ---");

            PlayRandomAudio(soundsWrong);

            // A wrong tap leaves the round running, since only correct taps can end it.
            failsCount++;
            OutFail(failsCount);
        } 
    }
}
