using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Имеет прогрессбар, кнопки "следующая игра", "меню", управление перезагрузкой игры, возвращением к списку игр и сообщением об успешном прохождении
/// </summary>
public class InterfaceGame : MonoBehaviour {

    public static InterfaceGame Instance;

    public ProgressBar progress;

    public ProgressBar progressFails;

    public MenuIndex menuIndex;

    public GameObject buttonNext;
    public GameObject buttonReplay;

    public GameObject gameModeContainer;

    Game game;

    /// <summary>
    /// Получить текущую активную игру (синглетон)
    /// </summary>
    Game GetGame()
    {
        // Caches the first non-null game; while GetCurrGame returns null, each call asks again.
        if (game == null)
            game = Game.GetCurrGame();

        return game;
    }

    void Start()
    {
        Instance = this;

        if (buttonNext != null)
            buttonNext.SetActive(false);
        if (buttonReplay != null)
            buttonReplay.SetActive(false);
    }

    private void OnDestroy()
    {
        if (ieCheckGameComplete != null)
            StopCoroutine(ieCheckGameComplete);
    }

    private void OnDisable()
    {
        if (ieCheckGameComplete != null)
            StopCoroutine(ieCheckGameComplete);
    }

    IEnumerator ieCheckGameComplete = null;
    IEnumerator IECheckGameComplete()
    {
        yield return new WaitForSeconds(1.0f);

        // Cleared before the check so that OnDisable or OnDestroy never try to stop a routine that
        // has already finished; CheckGameComplete may store a new one here.
        ieCheckGameComplete = null;

        CheckGameComplete();
    }

    /// <summary>
    /// Проверка окончания игры. Если игра завершена то отображает сообщение о завершении игры.
    /// </summary>
    void CheckGameComplete()
    {
        if (GetGame() != null && GetGame().Finished())
        {
            GameCompleteReport();
        }
        else
        {
            // Polls again after one second until the game reports Finished, so at most one poll
            // routine is held in ieCheckGameComplete at a time.
            ieCheckGameComplete = IECheckGameComplete();
            StartCoroutine(ieCheckGameComplete);
        }
    }

    /// <summary>
    /// Инициализация параметров наступления состояния перекрытия на шкале времени с учетом текущей мини игры
    /// </summary>
    public void InitProgress(global::RecordLevel level)
    {
        if (level != null)
        {
            if (level.timeCooper > 0.0f)    // TIMER
            {
                progress.gameObject.SetActive(true);
                progressFails.gameObject.SetActive(false);

                progress.Set(level.timeCooper, level.timeCooper);
                // Star marks are offsets from the start of a bar that begins full at timeCooper.
                // With timeCooper 60, timeSilver 40 and timeGold 20, the marks sit at 0, 20 and
                // 40.
                progress.SetStars(0.0f, level.timeCooper - level.timeSilver, level.timeCooper - level.timeGold);
            }

            // Runs after the timer block, so if a level sets both limits the fails bar wins and
            // the time bar stays hidden.
            if (level.failsCooper > 0)   // FAILS
            {
                progress.gameObject.SetActive(false);
                progressFails.gameObject.SetActive(true);

                progressFails.Set(level.failsCooper, level.failsCooper);
                // Same offset rule as the timer: failsCooper 5, failsSilver 3, failsGold 1 gives
                // marks at 0, 2 and 4.
                progressFails.SetStars(0.0f, level.failsCooper - level.failsSilver, level.failsCooper - level.failsGold);
                progressFails.Set(level.failsCooper, level.failsCooper);
            }
        }
    }

    /// <summary>
    /// Установить текущее значение для шкалы общей оценки
    /// </summary>
    public void SetProgress(float val)
    {
        // Only the bar that InitProgress made visible takes the value; if neither is active, the
        // call does nothing.
        if (progress != null && progress.gameObject.activeSelf)
            progress.Set(val);

        if (progressFails != null && progressFails.gameObject.activeSelf)
            progressFails.Set(val);
    }

    /// <summary>
    /// Вызывается по завершению игры если игра предусматривает завершение
    /// </summary>
    public void GameCompleteReport()
    {
        if (this.buttonNext != null && !this.buttonNext.activeSelf)
            this.buttonNext.SetActive(true);

        if (this.buttonReplay != null && !this.buttonReplay.activeSelf)
            this.buttonReplay.SetActive(true);
    }

    /// <summary>
    /// Кнопка закрытия текущей игры
    /// </summary>
    public void OnButtonClose()
    {
        if (GetGame() != null)
            GetGame().Close(ROOT.OpenMain);
    }

    /// <summary>
    /// Кнопка МЕНЮ
    /// </summary>
    public void OnButtonMenu()
    {
        if (menuIndex != null)
            menuIndex.Show();
    }

    /// <summary>
    /// Кнопка к след игре (если игра завершена)
    /// </summary>
    public void OnButtonNext()
    {
        if (GetGame() != null)
        {
            global::RecordLevel curLevel = Game.GetCurrLevel();
            Debug.Log("OnButtonNext: " + (curLevel == null ? "NULL" : curLevel.ToString()));
            // A level with a video goes to that video first; otherwise it goes straight to the
            // next game.
            if (curLevel != null && curLevel.video != null)
            {
                GetGame().Close(ROOT.OpenNextVideo);
            }
            else
            {
                GetGame().Close(ROOT.OpenNextGame);
            }
        }
    }

    /// <summary>
    /// Кнопка повторного запуска текущей игры (если игра завершена)
    /// </summary>
    public void OnButtonReplay()
    {
        if (GetGame() != null)
        {
            // Reset comes before Close so the replayed game starts from its initial state.
            GetGame().Reset();
            GetGame().Close(ROOT.ReplayGame);
        }
    }

    string selected_level_id;

    void OpenSelectedGame()
    {
        if (selected_level_id != null)
            ROOT.OpenGame(selected_level_id);
        else
            ROOT.OpenMain();

        // Cleared after use so a later close with no new choice returns to the main screen.
        selected_level_id = null;
    }

    /// <summary>
    /// Закрыть текущую игру
    /// </summary>
    void CloseGame()
    {
        // Asks Game for the current game directly instead of using the cached one.
        Game.GetCurrGame().Close(OpenSelectedGame);
    }

    /// <summary>
    /// Осуществляется в случае выбора пользователем новой игры.
    /// </summary>
    public void OpenGame(string level_id)
    {
        // Must be set before CloseGame, because the close callback reads it.
        selected_level_id = level_id;
        menuIndex.Hide();
        CloseGame();
    }

    /// <summary>
    /// Установить фон, который рисуется на полуэкрана на время игры. Используется в играх с джойстиком
    /// </summary>
    public void SetGameMode(bool enabled = true)
    {
        gameModeContainer.SetActive(enabled);
    }

}
