// The game's scene, built in code as the engine would load it, with the fields the scripts read set
// as the inspector would; the player's commands; and a text view of what the screen shows.
// Placeholder art and sounds are blank and carry only a name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// Builds the game's scene from code, plays text commands on it and prints the result. Start
    /// resets the engine and creates and wires every object before Engine.Load wakes the scripts;
    /// Run and Show then read the managers' Instance fields, so Start must come first. Run turns a
    /// command into a manager method call, a simulated drag of the current card, a key press, a
    /// pause or a quit, settles the frames and returns Show's text. Cards are found only by world
    /// position: a pile is the column of active cards at its x, at or below its y.
    /// </summary>
    public static class Scene
    {
        /// <summary>
        /// Each value names a pool and, through int.Parse, gives its prefab's cardValue; Name
        /// prints the first two as flame and wild.
        /// </summary>
        static readonly string[] CardValues = { "-2", "-1", "2", "4", "8", "16", "32", "64", "128", "256", "512", "1024", "2048" };
        static readonly string[] Sounds = { "chain", "back", "sound 2", "drop", "flame", "level up", "sound 6", "discard" };
        /// <summary>
        /// Only these method names are accepted by tap; any other falls through to the
        /// unknown-command error.
        /// </summary>
        static readonly string[] Buttons =
        {
            "PlayGame", "RestartGame", "DiscardRewarded", "OpenStore", "CloseStore", "RateApp", "RateAppMain",
            "ClickCardSet", "BuySet", "GetStars", "StopTweener"
        };
        /// <summary>
        /// No collider built here spans this point: piles sit at y 3, and the discard and start
        /// cards span y -4.7 to -3.3. A release here finds only the dragged card, which
        /// DropCarriable skips, so the card is sent back to the start.
        /// </summary>
        static readonly Vector3 Away = new Vector3(0, -7);

        /// <summary>A start of the app: the scene is built and loaded, and its first frames run.</summary>
        public static void Start()
        {
            // Reset comes first, destroying an earlier run's objects and rereading PlayerPrefs;
            // Load wakes the scripts, and Settle runs their Start and whatever it begins.
            Engine.Reset();
            Build();
            Engine.Load();
            Engine.Settle();
        }

        static GameObject Make(string name, GameObject parent = null, bool active = true, Vector3 position = default)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent?.transform);
            go.transform.position = position;
            go.SetActive(active);
            return go;
        }

        static GameObject Box(string name, Vector3 position, GameObject parent = null)
        {
            GameObject go = Make(name, parent, true, position);
            // A point hits the box when it lies within 0.5 of its x and 0.7 of its y; e.g. pile 2
            // at (1, 3) spans x 0.5 to 1.5.
            go.AddComponent<BoxCollider2D>().size = new Vector2(1, 1.4f);
            return go;
        }

        static Text Label(string name, GameObject parent) => Make(name, parent).AddComponent<Text>();

        static Sprite[] Sprites(string name, int count) =>
            Enumerable.Range(0, count).Select(i => new Sprite { name = name + " " + i }).ToArray();

        static GameObject CardPrefab(string value)
        {
            GameObject prefab = Box("Card " + value, Vector3.zero);
            // Inactive, so Load wakes none of its scripts and neither FindObjectsOfType nor
            // Physics2D sees it.
            prefab.SetActive(false);
            Card card = prefab.AddComponent<Card>();
            card.cardValue = int.Parse(value);
            card.setRenderer = prefab.AddComponent<SpriteRenderer>();
            card.setRenderer.sprite = new Sprite { name = "card set 0" };
            card.valueRenderer = Make("Value", prefab).AddComponent<SpriteRenderer>();
            card.Glow = Make("Glow", prefab, false);
            return prefab;
        }

        static void Build()
        {
            Make("Main Camera").AddComponent<Camera>();

            GameManager game = Make("Game").AddComponent<GameManager>();
            // Piles stand at x -3, -1, 1 and 3, at y 3. These x values differ from those of the
            // start places and the discard, so CardsAt keeps the columns apart.
            game.pileTransforms = Enumerable.Range(0, 4).Select(i => Box("Pile " + i, new Vector3(-3 + 2 * i, 3)).transform).ToArray();
            game.firstStartPlace = Make("First start place", position: new Vector3(0, -4)).transform;
            game.secondStartPlace = Make("Second start place", position: new Vector3(2.5f, -4)).transform;
            game.discardObject = Box("Discard", new Vector3(-2.5f, -4));
            game.discardObject.SetActive(false);
            game.discardRenderer = game.discardObject.AddComponent<SpriteRenderer>();
            game.discardSprites = Sprites("discards used", 3);

            ScreensManager screens = Make("Screens").AddComponent<ScreensManager>();
            screens.mainScreen = Make("Main screen");
            screens.gameScreen = Make("Game screen", active: false);
            screens.endScreen = Make("End screen", active: false);
            // Left active, so Load reaches and wakes the StoreContent beneath it.
            screens.storeScreen = Make("Store screen");
            screens.rateUsPanel = Make("Rate panel", active: false);
            screens.levelUpPanel = Make("Level panel", active: false);
            screens.gameScreenScore = Label("Score", screens.gameScreen);
            screens.gameScreenBestScore = Label("Best", screens.gameScreen);
            screens.gameScreenStarText = Label("Stars", screens.gameScreen);
            screens.endScreenScore = Label("Score", screens.endScreen);
            screens.endScreenBestScore = Label("Best", screens.endScreen);
            screens.storeScreenStarText = Label("Stars", screens.storeScreen);
            screens.levelUpText = Label("Level text", screens.levelUpPanel);
            GameObject xpBar = Make("XP bar");
            screens.levelUpFreeImage = Make("XP free", xpBar).AddComponent<Image>();
            screens.levelUpFullImage = Make("XP full", xpBar).AddComponent<Image>();
            screens.freeImages = Sprites("xp free", 4);
            screens.fullImages = Sprites("xp full", 4);

            SoundManager sound = Make("Sound").AddComponent<SoundManager>();
            sound.clips = Sounds.Select(s => new AudioClip { name = s }).ToArray();

            GameObject mult = Make("Mult", active: false);
            Label("Mult text", mult);
            var pools = CardValues.Select(v => new ObjectPool.Pool { name = v, size = 12, prefab = CardPrefab(v) }).ToList();
            pools.Add(new ObjectPool.Pool { name = "Mult", size = 3, prefab = mult });
            ObjectPool pool = Make("Pool").AddComponent<ObjectPool>();
            // pools is non-public, so it is set by reflection; if the field is renamed, GetField
            // gives null and this line throws.
            typeof(ObjectPool).GetField("pools", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(pool, pools);

            StoreContent store = Make("Store content", screens.storeScreen).AddComponent<StoreContent>();
            foreach (Sprite set in Sprites("set", 4))
                Make(set.name, store.gameObject).AddComponent<Image>().sprite = set;
            store.setSprites = Sprites("card set", 4);
            store.setPanel = Make("Buy panel", screens.storeScreen, false);
            Make("Title", store.setPanel);
            Make("Preview", store.setPanel).AddComponent<Image>();
            Make("Buy button", store.setPanel);
            store.getStarsPanel = Make("Get stars panel", screens.storeScreen, false);
        }

        /// <summary>Plays one command, runs frames until nothing moves, and returns what the screen shows.</summary>
        public static string Run(string command)
        {
            // A missing word makes the indexing throw, which the caller prints as an error.
            string[] words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (words[0])
            {
                // Words after the name are parsed as ints and passed as arguments, so 'tap
                // ClickCardSet 2' passes 2.
                case "tap" when Buttons.Contains(words[1]):
                    Tap(words[1], words.Skip(2).Select(w => (object)int.Parse(w)).ToArray());
                    break;
                case "drag" when words[1] == "pile":
                    List<Card> pile = Pile(int.Parse(words[2]));
                    // Aims at the pile's top card, which is its lowest, or at its base when the
                    // pile is empty; DropCarriable tells the two apart by what it hits.
                    Drag(pile.Count > 0 ? pile.Last().transform.position : GameManager.Instance.pileTransforms[int.Parse(words[2])].position);
                    break;
                case "drag" when words[1] == "discard":
                    Drag(GameManager.Instance.discardObject.transform.position);
                    break;
                case "drag" when words[1] == "away":
                    Drag(Away);
                    break;
                case "key" when words[1] == "escape":
                    Engine.PressKey(KeyCode.Escape);
                    break;
                case "pause":
                    Engine.Pause();
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    throw new ArgumentException("unknown command: " + command);
            }
            // Settling lets coroutines and tweens finish before Show compares positions exactly.
            Engine.Settle();
            return Show();
        }

        /// <summary>The tap on the button whose OnClick calls that method.</summary>
        static void Tap(string method, object[] args)
        {
            // The first manager with a public method of that name wins; if none has one, First
            // throws.
            MonoBehaviour[] targets = { GameManager.Instance, ScreensManager.Instance, StoreContent.Instance };
            MonoBehaviour target = targets.First(t => t.GetType().GetMethod(method) != null);
            // DoNotWrapExceptions lets an exception from the game method reach the caller as
            // itself, with its own message.
            target.GetType().GetMethod(method).Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        /// <summary>Mouse press on the current card, drag, and release over the target.</summary>
        static void Drag(Vector3 target)
        {
            // The press lands on the current card, and the first frame drags it where it already
            // is. The frame after Move carries it to the target, and Release drops it at the
            // mouse.
            Engine.Press(GameManager.Instance.firstStartPlace.position);
            Engine.Frame();
            Engine.Move(target);
            Engine.Frame();
            Engine.Release();
        }

        /// <summary>
        /// A card counts in a column only when its x equals the column's exactly, so a card still
        /// moving is left out; the highest y comes first.
        /// </summary>
        static Card[] CardsAt(float x) =>
            UnityEngine.Object.FindObjectsOfType<Card>().Where(c => c.transform.position.x == x).OrderByDescending(c => c.transform.position.y).ToArray();

        /// <summary>The cards that lie on a pile, bottom to top.</summary>
        static List<Card> Pile(int index)
        {
            Vector3 pile = GameManager.Instance.pileTransforms[index].position;
            // Cards lie at or below the pile's y, so the list runs from that y downward.
            return CardsAt(pile.x).Where(c => c.transform.position.y <= pile.y).ToList();
        }

        static string Name(Card card) => card == null ? "-" : card.cardValue == -1 ? "wild" : card.cardValue == -2 ? "flame" : card.cardValue.ToString();

        static string At(Transform place) => Name(CardsAt(place.position.x).FirstOrDefault(c => c.transform.position.y == place.position.y));

        public static string Show()
        {
            GameManager game = GameManager.Instance;
            ScreensManager screens = ScreensManager.Instance;
            var lines = new List<string>();
            GameObject[] shown = { screens.mainScreen, screens.gameScreen, screens.endScreen, screens.storeScreen };
            lines.Add("screen: " + string.Join(", ", shown.Where(s => s.activeSelf).Select(s => s.name)));
            // activeInHierarchy, since the store panels sit under the store screen and show only
            // while it is active too.
            GameObject[] panels = { screens.rateUsPanel, screens.levelUpPanel, StoreContent.Instance.setPanel, StoreContent.Instance.getStarsPanel };
            foreach (GameObject panel in panels.Where(p => p.activeInHierarchy))
                lines.Add("panel: " + panel.name);
            // Every active Text in creation order, as 'name: text', e.g. 'Score: 12'.
            lines.AddRange(UnityEngine.Object.FindObjectsOfType<Text>().Select(t => t.gameObject.name + ": " + t.text));
            lines.Add($"xp: {screens.levelUpFullImage.fillAmount:0.00}");
            // The board is listed only while the game or end screen is shown.
            if (screens.gameScreen.activeSelf || screens.endScreen.activeSelf)
            {
                if (game.discardObject.activeSelf)
                    lines.Add("discard: " + game.discardRenderer.sprite.name);
                for (int i = 0; i < game.pileTransforms.Length; i++)
                    lines.Add($"pile {i}:" + string.Concat(Pile(i).Select(c => " " + Name(c))));
                lines.Add($"current: {At(game.firstStartPlace)}, next: {At(game.secondStartPlace)}");
            }
            return string.Join("\n", lines);
        }
    }
}
