/*
 * Keeps the game's localized texts as StringLocalized entries, each holding a key plus an English
 * (en) and a Russian (ru) text. The constructor fills a built-in table, then starts IELoad as a
 * coroutine on the given MonoBehaviour. IELoad downloads an XML table, stores it as a local file
 * and calls the instance Init, which reads the stored file, merges it over the built-in entries
 * and raises the ready flag. Callers go through the static Init first, which creates the shared
 * instance in the static field record on its first call. getStringLoc and Version then read that
 * instance's list, so lookups made before the merge finishes see only the built-in texts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RecordLocalization
{
    /// <summary>
    /// Key of the entry whose English text Version reports. The built-in table writes the same key
    /// as a literal when it adds the version entry, so a rename has to change both places.
    /// </summary>
    public const string VERSION_KEY = "version_key";
    /// <summary>
    /// Shared instance assigned by the static Init on its first call. It stays null until then, and
    /// Version returns null while it is null.
    /// </summary>
    static RecordLocalization record;
    /// <summary>
    /// False from the moment the static Init starts building the instance until the instance Init
    /// finishes merging. It turns true even when nothing was loaded, so it marks that the load
    /// attempt has ended, not that it succeeded.
    /// </summary>
    static bool isReady;
    /// <summary>
    /// The lookup table. It starts as the built-in entries from the constructor, and Init later
    /// replaces or extends them with entries read from the stored XML file. getStringLoc scans it
    /// front to back, so list order decides which entry wins when two entries could match.
    /// </summary>
    List<StringLocalized> strs ;
    /// <summary>
    /// Scans the shared instance's list for the first entry keyed VERSION_KEY and returns its
    /// English text. It returns null before the static Init has run, or when no such entry exists.
    /// After a merge, a downloaded version entry replaces the built-in one, so the value then
    /// reflects the stored file.
    /// </summary>
    public static string Version
    {
        get
        {
            if (RecordLocalization.record != null && RecordLocalization.record.strs != null)
            {
                foreach (StringLocalized i in RecordLocalization.record.strs)
                {
                    if (i.key == VERSION_KEY)
                        return i.en;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Reports the isReady flag, which Init sets to true once the stored table has been merged or
    /// found empty.
    /// </summary>
    public static bool IsReady()
    {
        return isReady;
    }
    /// <summary>
    /// Base name used twice: in the download URL and in the local file name that IELoad writes and
    /// Init reads. Changing it moves both together, and any file saved under the old name is no
    /// longer read.
    /// </summary>
    static string FileName
    {
        get
        {
            return "studio.rendanor.snowman.localization";
        }
    }
    /// <summary>
    /// Builds the built-in table, installs it as strs and then starts the download coroutine on
    /// parent. The parent has to be a live, active MonoBehaviour, because Unity runs the coroutine
    /// on that object.
    /// </summary>
    public RecordLocalization(MonoBehaviour parent)
    {
        List<StringLocalized> strs_ = new List<StringLocalized>();
        // Built-in version entry read by Version until a downloaded table replaces it.
        strs_.Add(new StringLocalized(){key="version_key", en="1.0", ru="1.0"});
        strs_.Add(new StringLocalized(){key="txt_parent_ads", 
            en="I agree with displaying of advertising and unlimited access to the Internet",
            ru="Я согласен с показом рекламы и неограниченным доступом в интернет"
        });
        strs_.Add(new StringLocalized(){key="txt_parent_purchase", 
            en="I agree to buy the full version of the game",
            ru="Я согласен купить полную версию игры"
        });
        strs_.Add(new StringLocalized(){key="txt_ads_pause", en="advertisement", ru="рекламная пауза"});
        strs_.Add(new StringLocalized(){key="txt_good!", en="good!", ru="хорошо!"});
        strs_.Add(new StringLocalized(){key="txt_start", en="start", ru="старт"});
        strs_.Add(new StringLocalized(){key="txt_next", en="next", ru="дальше"});
        strs_.Add(new StringLocalized(){key="txt_replay", en="replay", ru="ещё раз"});
        strs_.Add(new StringLocalized(){key="txt_full_version", en="full version", ru="полная версия"});
        strs_.Add(new StringLocalized(){key="txt_free_version", en="free version", ru="бесплатная версия"});
        strs_.Add(new StringLocalized(){key="txt_language", en="language", ru="язык"});
        // Each language name has the same text in both columns, so the option shows in its own
        // language whatever language is selected.
        strs_.Add(new StringLocalized(){key="txt_language_russian", en="русский", ru="русский"});
        strs_.Add(new StringLocalized(){key="txt_language_english", en="english", ru="english"});
        strs_.Add(new StringLocalized(){key="txt_parent_ask", en="Ask", ru="Спроси"});
        strs_.Add(new StringLocalized(){key="txt_parent_your", en="your", ru="своих"});
        strs_.Add(new StringLocalized(){key="txt_parent_parents", en="parents!", ru="родителей!"});
        strs_.Add(new StringLocalized(){key="txt_parent_wrong", en="WRONG!", ru="НЕ ВЕРНО!"});
        strs_.Add(new StringLocalized(){key="txt_parent_ok", en="CORRECT!", ru="ПРАВИЛЬНО!" });
        strs_.Add(new StringLocalized(){key="txt_contents", en="contents", ru="оглавление" });
        strs_.Add(new StringLocalized() { key = "txt_yes", en = "yes", ru = "да" });
        strs_.Add(new StringLocalized() { key = "txt_no", en = "no", ru = "нет" });
        // The key txt_for is added here and added again further down. getStringLoc returns the
        // first one it meets. Init removes only the first built-in entry that matches a downloaded
        // key, so the second copy stays in the list.
        strs_.Add(new StringLocalized() { key = "txt_for", en = "for", ru = "за" });
        // A request for "for" never reaches this entry through the first pass of getStringLoc. The
        // txt_for entry above comes earlier and its English text is also "for", so it matches
        // first. Both entries carry the same Russian text, so the result is the same. The same
        // happens with "no", which first matches txt_no through its English text.
        strs_.Add(new StringLocalized() { key = "for", en = "for", ru = "за" });
        strs_.Add(new StringLocalized() { key = "cost", en = "cost", ru = "цена" });
        strs_.Add(new StringLocalized() { key = "time", en = "time", ru = "время" });
        strs_.Add(new StringLocalized() { key = "mistakes", en = "mistakes", ru = "ошибки" });
        strs_.Add(new StringLocalized() { key = "missed", en = "missed", ru = "пропущено" });
        strs_.Add(new StringLocalized() { key = "min", en = "min", ru = "мин" });
        strs_.Add(new StringLocalized() { key = "sec", en = "sec", ru = "сек" });
        strs_.Add(new StringLocalized() { key = "no", en = "no", ru = "нет" });
        strs_.Add(new StringLocalized() { key = "locked", en = "locked", ru = "закрыто" });
        // The newlines are part of the text, so the label is shown over three lines.
        strs_.Add(new StringLocalized() {key= "full-version",  
            en = "FULL\nVERSION\nONLY", 
            ru = "ДОСТУПНО\nВ ПОЛНОЙ\nВЕРСИИ" });
        // The # marker is returned unchanged by getStringLoc, so whatever shows this text gets the
        // marker as is.
        strs_.Add(new StringLocalized(){key= "missing-coins", 
            en = "YOU MISSING # COINS", 
            ru = "ВАМ НЕ ХВАТАЕТ # МОНЕТ"
        });
        strs_.Add(new StringLocalized() { key = "txt_coins_about", 
            en = "Coins is ingame currency to buy weapon", 
            ru = "Монеты - игровая валюта, на которую вы можете покупать оружие" });
        strs_.Add(new StringLocalized() { key = "txt_buy_coins", 
            en = "buy coins",
            ru = "купите монеты"});
        strs_.Add(new StringLocalized() { key = "txt_money_receive", 
            en = "you received",
            ru = "на ваш счёт поступило"});
        strs_.Add(new StringLocalized() { key = "txt_purchase_failed", 
            en = "purchase failed!", 
            ru = "покупка не удалась!" });
        strs_.Add(new StringLocalized() { key = "txt_error", 
            en = "error!",
            ru = "ошибка!" });
        strs_.Add(new StringLocalized() { key = "txt_task",
            en = "task",
            ru = "задача"});
        strs_.Add(new StringLocalized() { key = "txt_daily_task", 
            en = "daily task",
            ru = "задача на сегодня"});
        strs_.Add(new StringLocalized() { key = "txt_daily_task_info", 
            en = "In one of the cities mutants built a bank! Find and destroy it!",
            ru = "В одном из городов мутанты построили банк! Найдите и уничтожьте его!"});
        strs_.Add(new StringLocalized() { key = "txt_sinners", 
            en = "mutants",
            ru = "мутантов"});
        strs_.Add(new StringLocalized() { key = "txt_collected", 
            en = "killed", 
            ru = "убито" });
        strs_.Add(new StringLocalized() { key = "txt_ready",
            en = "READY",
            ru = "ОТКРЫТ" });
        strs_.Add(new StringLocalized() {key = "txt_close",
            en = "CLOSE",
            ru = "ЗАКРЫТ" });
        // The % marker here and in the next two entries is likewise left in place by this class.
        strs_.Add(new StringLocalized() { key = "txt_required_mutants",
            en = "(required % muatns)",
            ru = "(нужно % мутантов)" });
        strs_.Add(new StringLocalized() { key = "txt_to_open_this_city", 
            en = "to open this city\nlacks\n% mutants\n",
            ru = "чтобы открыть город\nне хватает\n% мутантов" });
        strs_.Add(new StringLocalized() { key = "txt_destroy_to_open",
            en = "destroy\n%\nto open this city",
            ru = "чтобы открыть\nнадо разрушить город\n%" });
        strs_.Add(new StringLocalized() { key = "txt_again", 
            en = "TRY AGAIN", 
            ru = "ЕЩЁ РАЗ" });
        strs_.Add(new StringLocalized() { key = "txt_min.",
            en = "min.",
            ru = "мин."});
        strs_.Add(new StringLocalized() { key = "txt_h.",
            en = "h.",
            ru = "ч." });
        strs_.Add(new StringLocalized() { key = "txt_take", 
            en = "take",
            ru = "забрать"});
        strs_.Add(new StringLocalized() { key = "txt_congratulations", 
            en = "congratulations!",
            ru = "поздравляем!"});
        strs_.Add(new StringLocalized() { key = "txt_for",
            en = "for",
            ru = "за" });
        // Upper-case keys like this one take part in getStringLoc like any other key. An exact
        // match returns the entry's texts exactly as written here.
        strs_.Add(new StringLocalized() { key = "TXT_CONTINUE", 
            en = "CONTINUE",
            ru = "ПРОДОЛЖИТЬ"});
        strs_.Add(new StringLocalized() { key = "txt_with_ads", 
            en = "with advertisement",
            ru = "с просмотром рекламы" });
        strs_.Add(new StringLocalized() { key = "TXT_BUY", 
            en = "BUY", 
            ru = "КУПИТЬ" });
        strs_.Add(new StringLocalized() { key = "txt_full_version_a",
            en = "full version",
            ru = "полную версию" });
        strs_.Add(new StringLocalized() { key = "TXT_RESTORE",
            en = "RESTORE PURCHASE",
            ru = "ВОССТАНОВИТЬ ПОКУПКУ" });
        strs_.Add(new StringLocalized() { key = "txt_award",
            en = "award",
            ru = "награда" });
        strs_.Add(new StringLocalized() { key = "TXT_WIN", 
            en = "GREAT!", 
            ru = "ОТЛИЧНО!" });
        strs_.Add(new StringLocalized() { key = "TXT_ATTANTION", 
            en = "ATTANTION!", 
            ru = "ВНИМАНИЕ!" });
        strs_.Add(new StringLocalized() { key = "txt_exterms_over", 
            en = "exterminators are over!",
            ru = "у вас закончилось оружие!"});
        strs_.Add(new StringLocalized() { key = "txt_dear_friend", 
            en = "dear friend!",
            ru = "дорогой друг!" });
        strs_.Add(new StringLocalized() { key = "txt_must_buy", 
            en = "You should buy full version of this game to continue!",
            ru = "Чтобы пройти дальше, тебе надо купить полную версию игры" });
        strs_.Add(new StringLocalized() { key = "txt_please_purchase", 
            en = "Remember, that purchasing full version you don't only get access to the all resources but also rewards the developers for they work.\nTHANK YOU.",
            ru = "Дорогой друг! Покупая полную версию игры, вы не только получаете доступ ко всем уровням, но и благодарите разработчиков за работу.\nСПАСИБО!" });
        strs_.Add(new StringLocalized() { key = "txt_loading", 
            en = "loading...",
            ru = "загрузка..." });
        strs_.Add(new StringLocalized() { key = "txt_turn", 
            en = "turn your device, please!",
            ru = "переверните ваше устройство!" });
        strs_.Add(new StringLocalized() { key = "txt_init", 
            en = "initializing...",
            ru = "подготовка..." });
        strs_.Add(new StringLocalized() { key = "txt_quit_the_game", 
            en = "Quit the game?",
            ru = "Уже уходите?" });
        strs_.Add(new StringLocalized() { key = "txt_select_winter_items",
            en = "Help Kit and Kate select items for winter",
            ru = "Помоги котикам выбрать предметы для зимы" });
        strs_.Add(new StringLocalized() { key = "txt_select_winter_result",
            en = "You helped Kit and Kate\nselect items for winter",
            ru = "Ты помог Коте и Кате правильно\nвыбрать предметы для зимы!" });
        strs_.Add(new StringLocalized() { key = "txt_the_end",
            en = "the end",
            ru = "Конец" });
        strs_.Add(new StringLocalized() { key = "txt_the_end_message",
            en = "Kit, Kate and ducklings had a wonderful time at the North Pole and returned home happy and contented! And they are very grateful for your help in the adventure!",
            ru = "Котя, Катя и утята чудесно провели время на Северном Полюсе и вернулись домой счастливые и довольные. И они очень благодарны тебе за помощь в приключении!" });

        // Credits block: each role caption is followed by the entries for the names under that
        // role.
        strs_.Add(new StringLocalized() { key = "txt_author_persons", 
            en = "Art director,\ncharacters design:",
            ru = "Художественный руководитель,\nавтор персонажей:" });
        strs_.Add(new StringLocalized() { key = "txt_victor_lansky", 
            en = "Victor Lansky",
            ru = "Виктор Ланской" });
        strs_.Add(new StringLocalized() { key = "txt_producer", 
            en = "Producer:",
            ru = "Продьюсер:" });
        strs_.Add(new StringLocalized() { key = "txt_gleb_orlin", 
            en = "Gleb Orlin",
            ru = "Глеб Орлин" });
        strs_.Add(new StringLocalized() { key = "txt_game_producer", 
            en = "Video Game Producer:",
            ru = "Продьюсер игр:" });
        strs_.Add(new StringLocalized() { key = "txt_igor_lansky", 
            en = "Igor Lansky",
            ru = "Игорь Ланской" });
        strs_.Add(new StringLocalized() { key = "txt_executive_producer", 
            en = "Executive\nProducer:",
            ru = "Исполнительный\nпродьюсер:" });
        strs_.Add(new StringLocalized() { key = "txt_peter_hollis", 
            en = "Peter Hollis",
            ru = "Питер Холлис" });
        strs_.Add(new StringLocalized() { key = "txt_co_producers", 
            en = "Co-producers:",
            ru = "Со-продьюсеры:" });
        strs_.Add(new StringLocalized() { key = "txt_roman_belyakov", 
            en = "Roman Belyakov",
            ru = "Роман Беляков" });
        strs_.Add(new StringLocalized() { key = "txt_denis_zorin", 
            en = "Denis Zorin",
            ru = "Денис Зорин" });
        strs_.Add(new StringLocalized() { key = "txt_game_designers", 
            en = "Game designers:",
            ru = "Гейм-дизайнеры:" });
        strs_.Add(new StringLocalized() { key = "txt_olga_kuzmina", 
            en = "Olga Kuzmina",
            ru = "Ольга Кузьмина" });
        strs_.Add(new StringLocalized() { key = "txt_programming", 
            en = "Programming:",
            ru = "Разработка:" });
        strs_.Add(new StringLocalized() { key = "txt_design", 
            en = "Artwork and Style:",
            ru = "Дизайн:" });
        strs_.Add(new StringLocalized() { key = "txt_irina_voronina", 
            en = "Irina Voronina",
            ru = "Ирина Воронина" });
        strs_.Add(new StringLocalized() { key = "txt_yuri_lapin", 
            en = "Yuri Lapin",
            ru = "Юрий Лапин" });
        strs_.Add(new StringLocalized() { key = "txt_animation", 
            en = "Animation:",
            ru = "Анимация:" });
        strs_.Add(new StringLocalized() { key = "txt_sergei_drozdov", 
            en = "Sergei Drozdov",
            ru = "Сергей Дроздов" });
        strs_.Add(new StringLocalized() { key = "txt_theme_song", 
            en = "Theme song:",
            ru = "Авторы\nзаглавной песни" });
        strs_.Add(new StringLocalized() { key = "txt_tom_brennan", 
            en = "Tom Brennan",
            ru = "Том Бреннан" });
        strs_.Add(new StringLocalized() { key = "txt_nina_fedorova", 
            en = "Nina Fedorova",
            ru = "Нина Федорова" });
        strs_.Add(new StringLocalized() { key = "txt_music_and_sound", 
            en = "Music and sound design:",
            ru = "Звук:" });
        strs_.Add(new StringLocalized() { key = "txt_theme_song_arrangement", 
            en = "Theme song\narrangement:",
            ru = "Аранжировка\nзаглавной песни" });
        strs_.Add(new StringLocalized() { key = "txt_leonid_sokolov", 
            en = "Leonid Sokolov",
            ru = "Леонид Соколов" });

        // Notification texts. They come in title and message pairs per interval, apart from this
        // single push-level message.
        strs_.Add(new StringLocalized() { key = "push-level", 
            en = "Come back soon! Kittens are waiting for you to continue their adventures!",
            ru = "Скорее возвращайся! Котики ждут тебя, чтобы продолжить свои приключения!" });

        strs_.Add(new StringLocalized() { key = "push-day3-title", 
            en = "You have not been long!",
            ru = "Тебя давно не было!" });
        strs_.Add(new StringLocalized() { key = "push-day3-message", 
            en = "Rather, go into the game! Kittens can not wait to continue their adventures!",
            ru = "Скорее заходи в игру! Котикам не терпится продолжить свои приключения!" });

        strs_.Add(new StringLocalized() { key = "push-day7-title", 
            en = "Where you are?",
            ru = "Куда ты пропал?" });
        strs_.Add(new StringLocalized() { key = "push-day7-message", 
            en = "Kittens really miss you! Rather, go back to the game!",
            ru = "Котики совсем соскучились без тебя! Скорее возвращайся в игру!" });
        
        strs_.Add(new StringLocalized() { key = "push-day14-title", 
            en = "You have not been for a long time!",
            ru = "Тебя очень давно не было!" });
        strs_.Add(new StringLocalized() { key = "push-day14-message", 
            en = "The kittens are completely bored ... Rather, return to the game to help your friends!",
            ru = "Котики совсем заскучали... Скорее возвращайся в игру, чтобы помочь своим друзьям!" });

        // From here the en and ru columns hold media addresses instead of display text, and
        // getStringLoc treats them like any other text. A request with a different casing of the
        // key, such as MOVIE_URL, matches in the second pass, and ChangeRegister would then return
        // the address in upper case.
        strs_.Add(new StringLocalized() { key = "movie_url", 
            en = "http://media.cartoon-studio.example/media/EP11_ENG.mp4",
            ru = "http://media.cartoon-studio.example/media/EP11_RUS.mp4"
        });

        // The initializer sets ru before en. Property order in an object initializer does not
        // matter, and each value still lands in its named field.
        strs_.Add(new StringLocalized() { key = "dictor-url-start", 
            ru = "http://media.cartoon-studio.example/media/ep11-dictor-kit-n-kate-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-dictor-kit-n-kate-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "dictor-url-main", 
            ru = "http://media.cartoon-studio.example/media/ep11-dictor-title-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-dictor-title-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "dictor-url-purchase", 
            ru = "http://media.cartoon-studio.example/media/ep11-dictor-purchase-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-dictor-purchase-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "dictor-url-end", 
            ru = "http://media.cartoon-studio.example/media/ep11-dictor-end-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-dictor-end-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "dictor-url-parent-gate", 
            ru = "http://media.cartoon-studio.example/media/ep11-dictor-parent-gate-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-dictor-parent-gate-en.ogg"
        });

        // Each scene number has an intro text, a finish text and -intro-audio and -finish-audio
        // entries. Scenes 6, 7, 12, 14, 15 and 1 have no -video entry. Lookups depend only on
        // keys, so the order of the scene blocks has no effect.
        strs_.Add(new StringLocalized() { key = "scene-2-intro", 
            ru = "Помоги Коте и Кате отыскать в коробке предметы для нового приключения",
            en = "Help Kit and Kate find a things they need in the box for a new adventure!"
        });
        strs_.Add(new StringLocalized() { key = "scene-2-finish", 
            ru = "Отлично!\nТы помог друзьям найти все нужные предметы!",
            en = "Great job!\nYou helped your friends find everething they need!"
        });
        strs_.Add(new StringLocalized() { key = "scene-2-video", 
            ru = "http://media.cartoon-studio.example/media/ep11-2-ru.mp4",
            en = "http://media.cartoon-studio.example/media/ep11-2-en.mp4"
        });
        strs_.Add(new StringLocalized() { key = "scene-2-intro-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene2-intro-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene2-intro-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-2-finish-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene2-finish-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene2-finish-en.ogg"
        });

        strs_.Add(new StringLocalized() { key = "scene-3-intro", 
            ru = "Собери воздушный шар, на котором Котя, Катя и утята смогут отправиться на Северный Полюс",
            en = "Build a balloon for Kit, Kate and a ducks to flying to the North Pole!"
        });
        strs_.Add(new StringLocalized() { key = "scene-3-finish", 
            ru = "Ты помог друзьям построить прекрасный воздушный шар для полёта на Северный Полюс!",
            en = "You helped your friends build a great balloon they can flying to the North Pole!"
        });
        strs_.Add(new StringLocalized() { key = "scene-3-video", 
            ru = "http://media.cartoon-studio.example/media/ep11-3-ru.mp4",
            en = "http://media.cartoon-studio.example/media/ep11-3-en.mp4"
        });
        strs_.Add(new StringLocalized() { key = "scene-3-intro-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene3-intro-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene3-intro-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-3-finish-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene3-finish-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene3-finish-en.ogg"
        });

        strs_.Add(new StringLocalized() { key = "scene-4-intro", 
            ru = "Поверни компас так, чтобы красная стрелка совпала со значком Северного Полюса",
            en = "Turn a compass so that the red arrow points in a direction of the North Pole."
        });
        strs_.Add(new StringLocalized() { key = "scene-4-finish", 
            ru = "Молодец!\nТы помог Кате правильно повернуть компас и найти направление на Северный Полюс!",
            en = "Well done!\nYou helped Kate turn a compass in a direction of the North Pole!"
        });
        strs_.Add(new StringLocalized() { key = "scene-4-video", 
            ru = "http://media.cartoon-studio.example/media/ep11-4-ru.mp4",
            en = "http://media.cartoon-studio.example/media/ep11-4-en.mp4"
        });
        strs_.Add(new StringLocalized() { key = "scene-4-intro-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene4-intro-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene4-intro-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-4-finish-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene4-finish-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene4-finish-en.ogg"
        });

        strs_.Add(new StringLocalized() { key = "scene-5-intro", 
            ru = "Нажимая пальцем на компас и на препятствия, не дай мышкам забрать компас у Кати",
            en = "Stop the mice from picking of the compass by pressing your finger on the compass and the obstacles"
        });
        strs_.Add(new StringLocalized() { key = "scene-5-finish", 
            ru = "Замечательно!\nТы не дал мышкам забрать компас у Кати! Но он попал в пруд. Что же делать?",
            en = "Wonderful!\nYou didn't let the mice pick up Kate's compass! But it fell into the pond. What she to do?"
        });
        strs_.Add(new StringLocalized() { key = "scene-5-video", 
            ru = "http://media.cartoon-studio.example/media/ep11-5-ru.mp4",
            en = "http://media.cartoon-studio.example/media/ep11-5-en.mp4"
        });
        strs_.Add(new StringLocalized() { key = "scene-5-intro-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene5-intro-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene5-intro-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-5-finish-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene5-finish-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene5-finish-en.ogg"
        });

        strs_.Add(new StringLocalized() { key = "scene-6-intro", 
            ru = "Помоги котикам и утятам правильно разместиться в воздушном шаре",
            en = "Help Kit, Kate and the ducks sit properly to the balloon"
        });
        strs_.Add(new StringLocalized() { key = "scene-6-finish", 
            ru = "Ты правильно рассадил друзей в воздушном шаре и они могут отправляться на Северный Полюс!",
            en = "You did it! You put your friends in a balloon what they belong, so they can fly to the North Pole!"
        });
        strs_.Add(new StringLocalized() { key = "scene-6-intro-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene6-intro-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene6-intro-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-6-finish-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene6-finish-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene6-finish-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-7-intro", 
            ru = "Показывай пальцем картинки, на которых нарисована история, рассказанная Катей",
            en = "Touch the pictures that shows story the way Kate told it"
        });
        strs_.Add(new StringLocalized() { key = "scene-7-finish", 
            ru = "Ты правильно указал картинки, поясняющие истории, рассказанные Катей. Молодец!",
            en = "Right! You picked the pictures that shows story the way Kate told it"
        });
        strs_.Add(new StringLocalized() { key = "scene-7-intro-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene7-intro-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene7-intro-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-7-finish-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene7-finish-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene7-finish-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-8-intro", 
            ru = "Нажимая пальцем на деревья и тучки, помоги воздушному шару миновать препятствия",
            en = "Help the ballon fly passed all of the trouble by pressing on the trees and the other things in it's way"
        });
        strs_.Add(new StringLocalized() { key = "scene-8-finish", 
            ru = "Отлично!\nТы помог воздушному шару миновать препятствия. Но что же произошло дальше? ",
            en = "Well done!\nYou helped the balloon fly passed all of the trouble! But what will heppen next?"
        });
        strs_.Add(new StringLocalized() { key = "scene-8-video", 
            ru = "http://media.cartoon-studio.example/media/ep11-6-ru.mp4",
            en = "http://media.cartoon-studio.example/media/ep11-6-en.mp4"
        });
        strs_.Add(new StringLocalized() { key = "scene-8-intro-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene8-intro-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene8-intro-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-8-finish-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene8-finish-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene8-finish-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-9-intro", 
            ru = "Помоги папе котиков переодеться в таинственного незнакомца",
            en = "Help a kittens dad change into a mysterious stranger"
        });
        strs_.Add(new StringLocalized() { key = "scene-9-finish", 
            ru = "Ты помог папе котиков переодеться. Интересно, узнают ли его Котя и Катя?",
            en = "You helped a kitten's dad put on his costume. I wonder if Kit and Kate will recognize him?"
        });
        strs_.Add(new StringLocalized() { key = "scene-9-video", 
            ru = "http://media.cartoon-studio.example/media/ep11-7-ru.mp4",
            en = "http://media.cartoon-studio.example/media/ep11-7-en.mp4"
        });
        strs_.Add(new StringLocalized() { key = "scene-9-intro-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene9-intro-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene9-intro-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-9-finish-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene9-finish-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene9-finish-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-10-intro", 
            ru = "Нажимая пальцем на препятствия и на компас, помоги ему побыстрее скатиться вниз",
            en = "Help a compass roll passed all of the trouble by pressong all the things on it's way"
        });
        strs_.Add(new StringLocalized() { key = "scene-10-finish", 
            ru = "Компас опять попал в пруд! Интересно, признается ли Катя, что опять потеряла компас?",
            en = "The compass fell into pond again! I wonder if Kate will admit she lost the compass this time?"
        });
        strs_.Add(new StringLocalized() { key = "scene-10-video", 
            ru = "http://media.cartoon-studio.example/media/ep11-8-ru.mp4",
            en = "http://media.cartoon-studio.example/media/ep11-8-en.mp4"
        });
        strs_.Add(new StringLocalized() { key = "scene-10-intro-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene10-intro-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene10-intro-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-10-finish-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene10-finish-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene10-finish-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-11-intro", 
            ru = "Нажимая на кнопки помоги утёнку ловить пузыри с воздухом, чтобы доплыть до компаса",
            en = "Press the buttons to help the duck catch the air bubbles so he can dive down to the compass"
        });
        strs_.Add(new StringLocalized() { key = "scene-11-finish", 
            ru = "Ты помог утёнку достать компас со дна пруда. Молодец!",
            en = "You helped to the duck get a compass from the bottom of the pond. Great job!"
        });
        strs_.Add(new StringLocalized() { key = "scene-11-video", 
            ru = "http://media.cartoon-studio.example/media/ep11-9-ru.mp4",
            en = "http://media.cartoon-studio.example/media/ep11-9-en.mp4"
        });
        strs_.Add(new StringLocalized() { key = "scene-11-intro-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene11-intro-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene11-intro-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-11-finish-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene11-finish-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene11-finish-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-12-intro", 
            ru = "Помоги воздушному шару огибать препятствия и долететь до Северного Полюса",
            en = "Use the buttons to help the balloon go around the trouble and reach the North Pole."
        });
        strs_.Add(new StringLocalized() { key = "scene-12-finish", 
            ru = "Прекрасно!\nС твоей помощью Катя, Котя и утята смогли быстро добраться до Северного Полюса!",
            en = "Super!\nYour helped Kate, Kit and the ducks reach the North Pole!"
        });
        strs_.Add(new StringLocalized() { key = "scene-12-intro-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene12-intro-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene12-intro-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-12-finish-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene12-finish-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene12-finish-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-13-intro", 
            ru = "Помоги друзьям выбрать предметы, которые им пригодятся на Северном Полюсе",
            en = "Help your friends choose things that will be useful at the North Pole"
        });
        strs_.Add(new StringLocalized() { key = "scene-13-finish", 
            ru = "Ты помог Коте и Кате выбрать предметы, которые им действительно очень пригодятся на Северном Полюсе!",
            en = "You helped Kit and Kate choose things that will be very useful for them at the North Pole!"
        });
        strs_.Add(new StringLocalized() { key = "scene-13-video", 
            ru = "http://media.cartoon-studio.example/media/ep11-10-ru.mp4",
            en = "http://media.cartoon-studio.example/media/ep11-10-en.mp4"
        });
        strs_.Add(new StringLocalized() { key = "scene-13-intro-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene13-intro-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene13-intro-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-13-finish-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene13-finish-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene13-finish-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-15-intro", 
            ru = "Помоги Коте, Кате и утятам слепить большую снежную мышь",
            en = "Help Kit, Kate and the ducks build a snow mouse!"
        });
        strs_.Add(new StringLocalized() { key = "scene-15-finish", 
            ru = "Ты прекрасно справился с задачей! Снежная мышь получилась очень красивой!",
            en = "You did a great job! The snow mouse is beautiful!"
        });
        strs_.Add(new StringLocalized() { key = "scene-15-intro-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene15-intro-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene15-intro-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-15-finish-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene15-finish-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene15-finish-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-14-intro", 
            ru = "Перемещая Котю в стороны, помоги ему ловить снежки, которые кидают Катя и утята",
            en = "Move Kit so he can catch all of the snowballs Kate and the ducks are throwing to hit"
        });
        strs_.Add(new StringLocalized() { key = "scene-14-finish", 
            ru = "Ты помог Коте поймать все снежки, которые кидали ему друзья. Отлично!",
            en = "You helped Kit catch all the snowballs that it's friends threw to him. Excellent!"
        });
        strs_.Add(new StringLocalized() { key = "scene-14-intro-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene14-intro-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene14-intro-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-14-finish-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene14-finish-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene14-finish-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-1-intro", 
            ru = "Помоги Коте, Кате и утятам слепить и украсить снеговика",
            en = "Help Kit and Kate build and decorate a snowman!"
        });
        strs_.Add(new StringLocalized() { key = "scene-1-finish", 
            ru = "Прекрасно! Ты помог друзьям слепить замечательного снеговика!!",
            en = "Great job! You helped your friends build a wonderful snowman!"
        });
        strs_.Add(new StringLocalized() { key = "scene-1-intro-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene1-intro-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene1-intro-en.ogg"
        });
        strs_.Add(new StringLocalized() { key = "scene-1-finish-audio", 
            ru = "http://media.cartoon-studio.example/media/ep11-scene1-finish-ru.ogg",
            en = "http://media.cartoon-studio.example/media/ep11-scene1-finish-en.ogg"
        });


        // The list must be in place before the coroutine starts, because Init merges into strs.
        strs = strs_;
        // StartCoroutine runs IELoad up to its first yield before returning. Init is only reached
        // after the download completes, by which time the static Init has already stored this
        // instance in record.
        parent.StartCoroutine(IELoad());
    }

    /// <summary>
    /// Downloads the XML table and, when the response looks valid, saves its raw bytes to local
    /// storage. It then always hands control to Init, whether the download failed or not, so a copy
    /// saved by an earlier run is still used.
    /// </summary>
    IEnumerator IELoad()
    {
        // This variable is never assigned, so Init always receives null and reads the table back
        // from the stored file.
        List<StringLocalized> res = null;
        // The address is the fixed base plus FileName, ".xml" and whatever suffix
        // Tools.DefaultURLSfx returns.
        string url = "http://data.kids-apps.example/data-apps/" + FileName + ".xml" + Tools.DefaultURLSfx();
        // The using block disposes the WWW request once the response has been handled, on both the
        // error branch and the save branch.
        using (WWW www = new WWW(url))
        {
            // Suspends the coroutine until the request finishes, successfully or not.
            yield return www;
            // && binds tighter than ||, so this reads as: an error is reported, or the body is
            // non-empty and contains "not found" in any casing. For example, a server page saying
            // "404 Not Found" with no error set still counts as a failure, and nothing is saved.
            if (string.IsNullOrEmpty(www.error) == false || !string.IsNullOrEmpty(www.text) && www.text.ToLower().Contains("not found"))
            {
                Debug.Log("! ! ! localization doesn't loaded ! ! ! " + url + " can't load error=" + www.error + " text=" + www.text);
            }
            else
            {
                // Local target path, built from XMLStoreClass.getPath() plus the same file name
                // that Init later passes to XMLStoreClass.LoadFromXml.
                string path = XMLStoreClass.getPath()+ FileName + ".xml";
                // Any previous copy is removed before the new bytes are written.
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
                // The bytes are written without being parsed here. A malformed body only shows up
                // when Init tries to load it.
                System.IO.File.WriteAllBytes(path, www.bytes);
            }
        }
        // Reached after both branches. On failure, any file saved by an earlier run is still
        // loaded.
        Init(res);
    }


    /// <summary>
    /// Merges entries into strs. With buff null, it first loads the list from the stored XML file
    /// through XMLStoreClass.LoadFromXml. Each loaded entry replaces the first existing entry with
    /// the same key, and entries with new keys are added. The ready flag is set true at the end in
    /// every case.
    /// </summary>
    void Init(List<StringLocalized> buff)
    {
        if (buff == null)
        {
            // The cast assumes LoadFromXml returns a List<StringLocalized> or null.
            buff = (List<StringLocalized>)XMLStoreClass.LoadFromXml(typeof(List<StringLocalized>), FileName + ".xml");
        }
        // An empty list is handled like a missing one: nothing is merged and only a log line is
        // written.
        if (buff != null && buff.Count > 0)
        {
            foreach (StringLocalized item in buff)
            {
                // Finds and drops the first entry with the same key. The break right after Remove
                // is required, because continuing a foreach over a list that has just been
                // modified throws InvalidOperationException. If the loaded list holds a key twice,
                // the second copy removes the first copy appended earlier, so the last one wins.
                foreach (StringLocalized old in strs)
                {
                    if (old.key == item.key)
                    {
                        strs.Remove(old);
                        break;
                    }
                }
                // The item is appended at the end. A replaced key therefore moves to the end of
                // the list, and a key that is new is simply added.
                strs.Add(item);
            }
        }
        else
        {
            Debug.Log("! ! ! ! ! nothing loaded from " + FileName);
        }
        // Set only after the merge loop, so IsReady can turn true only once strs holds its final
        // contents.
        isReady = true;
    }
    /// <summary>
    /// Returns str with casing chosen from key. If key equals its own upper-case form, the whole
    /// text is upper-cased, and if it equals its lower-case form, the whole text is lower-cased. A
    /// key with no letters, such as "123", counts as upper case. Any other key only capitalizes the
    /// first character and leaves the rest as it is. For example, key "Txt_Start" and text "старт"
    /// give "Старт". str must be non-empty, because the mixed-case path indexes str[0].
    /// </summary>
    static string ChangeRegister(string key, string str)
    {
        if (key == key.ToUpper())
        {
            return str.ToUpper();
        }
        if (key == key.ToLower())
        {
            return str.ToLower();
        }
        // Replaces the first character with its upper-case form and keeps every other character as
        // it was.
        string first = str[0].ToString().ToUpper();
        str = str.Remove(0, 1);
        str = str.Insert(0, first);
        return str;
    }
    /// <summary>
    /// Looks up a key in two passes over the shared list. It needs the static Init to have run,
    /// because record is dereferenced directly. It never returns null: an unknown key comes back as
    /// an entry whose key, en and ru all equal the request.
    /// </summary>
    public static StringLocalized getStringLoc(string strKey)
    {
        // First pass: exact, case-sensitive match against either the key or the English text. The
        // stored entry itself is returned, not a copy. For example, "start" and "txt_start" both
        // return the txt_start entry.
        if (record.strs != null)
        {
            foreach (StringLocalized item in record.strs)
            {
                if (item.key == strKey || item.en == strKey)
                {
                    return item;
                }
            }
        }
        // Second pass, reached only when nothing matched exactly: it compares key and English text
        // ignoring case and adapts both texts through ChangeRegister. For example, "TXT_START"
        // matches txt_start and yields en "START" and ru "СТАРТ", while "Start" matches through
        // the English text and yields "Start" and "Старт".
        foreach (StringLocalized item in record.strs)
        {
            if (item.key.ToLower() == strKey.ToLower() || item.en.ToLower() == strKey.ToLower())
            {
                string en = ChangeRegister(strKey, item.en);
                string ru = ChangeRegister(strKey, item.ru);
                // A new entry is built on every such call and is not added to the list. The
                // requested key is kept, not the stored one.
                return new StringLocalized() { key = strKey, en = en, ru = ru };
            }
        }
        // Fallback for an unknown key: the request is echoed in both languages, so the raw key
        // shows up as the text.
        return new StringLocalized() { key = strKey, en = strKey, ru = strKey };
    }


    /// <summary>
    /// Entry point for callers. Only the first call builds the instance and starts the download;
    /// later calls return without doing anything, even when given a different parent.
    /// </summary>
    public static void Init(MonoBehaviour parent)
    {
        if (record == null)
        {
            // Cleared before construction, so IsReady reports false while the table is loading.
            isReady=false;
            // record is assigned only after the constructor returns. Static lookups made from
            // inside the constructor would still see the previous value of record.
            record = new RecordLocalization(parent);
        }
    }

}
