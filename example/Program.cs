// The start: does the engine's part. It builds the Game scene, runs frames and passes on the player's commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        Open();
        // Stops at end of input or once Application.Quit has set Engine.quit. The flag is checked
        // before the next read, so no further line is awaited.
        for (string line; !Engine.quit && (line = Console.ReadLine()) != null;) Do(line);
    }

    // Loads the Game scene, as Unity does at the start, and runs its first frame.
    public static void Open()
    {
        Time.deltaTime = 1 / 60f;
        Application.identifier = "com.example.pirates";
        // SceneManager.LoadScene destroys the roots and then calls this hook, so any scene name
        // rebuilds this same Game scene.
        Engine.buildScene = name => BuildGame();
        BuildGame();
        Engine.Frame();
    }

    public static void Do(string line)
    {
        // The appended empty word makes word[1] always exist. A bare "select" or "wait" then fails
        // its guard and is reported as unknown, and a blank line returns at case "".
        var word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Append("").ToArray();
        var game = GameController.Instance;
        switch (word[0])
        {
            case "": return;
            case "play": game.PlayBtn(); break;
            case "pirates": game.PiratesBtn(); break;
            // The id must index game.pirates, so with three sprites "select 3" or "select -1" is
            // reported as unknown.
            case "select" when int.TryParse(word[1], out var id) && id >= 0 && id < game.pirates.Length: game.SelectPirateBtn(id); break;
            case "back": game.PirateBackBtn(); break;
            case "music": game.MusicBtn(); break;
            case "rate": game.RateBtn(); break;
            case "earn": game.EarnMoney(); break;
            case "home": game.HomeBtn(); break;
            // Flags set here are read by the Engine.Frame call at the end of Do, which then clears
            // them.
            case "tap": Engine.mouseDown = true; break;
            case "escape": Engine.keyUp = KeyCode.Escape; break;
            case "wait" when float.TryParse(word[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds):
                // Rounds to whole frames and returns without the extra frame below: "wait 1.1"
                // runs 1.1 / (1/60) = 66 frames, while "wait 0" or a negative time runs none.
                for (int i = (int)Math.Round(seconds / Time.deltaTime); i > 0; i--) Engine.Frame();
                return;
            case "coin" or "hit":
                // Once the pirate climbs, the contact that physics reports with the first active coin or obstacle.
                var touched = Shown().FirstOrDefault(t => t.tag == (word[0] == "coin" ? "Coin" : "Obstacle"))?.GetComponent<Collider2D>();
                // Touching is refused while the pirate's climbing script is disabled, as BuildGame
                // leaves it.
                if (touched == null || !game.pirate.GetComponent<PirateController>().enabled) { Console.WriteLine("nothing to touch"); return; }
                // Engine.Frame moves bodies but reports no contacts, so the contact reaches the
                // pirate's scripts through SendMessage instead.
                if (word[0] == "coin") game.pirate.SendMessage("OnTriggerEnter2D", touched);
                else game.pirate.SendMessage("OnCollisionEnter2D", new Collision2D { collider = touched });
                break;
            case "ad" when word[1] != "": GameObject.Find("SDKManager").SendMessage("AdResult", word[1]); break;
            case "show": Show(); return;
            default: Console.WriteLine("unknown command: " + line.Trim()); return;
        }
        // Each command that reaches here runs one frame, so its effects show before the next
        // command.
        Engine.Frame();
    }

    // Every active object, each parent before its children.
    static IEnumerable<Transform> Shown() => Engine.roots.SelectMany(o => Shown(o.transform));

    /// <summary>
    /// An inactive object hides its whole subtree; otherwise the object is prepended to its
    /// children's results, which gives depth-first order with parents first.
    /// </summary>
    static IEnumerable<Transform> Shown(Transform t) => !t.gameObject.activeSelf ? Enumerable.Empty<Transform>() :
        Enumerable.Range(0, t.childCount).SelectMany(i => Shown(t.GetChild(i))).Prepend(t);

    static void Show()
    {
        foreach (var t in Shown())
        {
            var line = t.name + " at " + t.position;
            // Indents two spaces per ancestor: a Coin under Pack0, Coins, Mast1 and Ship gets
            // eight.
            for (var p = t.parent; p != null; p = p.parent) line = "  " + line;
            if (t.localScale.x != 1) line += " scale " + t.localScale;
            if (t.GetComponent<Text>() is Text text) line += $" text \"{text.text}\"";
            if (t.GetComponent<Image>() is Image image) line += $" sprite {image.sprite?.name} colour {image.color}";
            if (t.GetComponent<SpriteRenderer>() is SpriteRenderer s) line += $" sprite {s.sprite?.name}" + (s.flipX ? " flipped" : "");
            Console.WriteLine(line);
        }
    }

    static GameObject Obj(string name, GameObject parent = null, float x = 0, float y = 0, params string[] children)
    {
        var o = new GameObject(name);
        // The parent is set first, so x and y are local to it; name-only children sit at the
        // parent's origin.
        o.transform.parent = parent?.transform;
        o.transform.localPosition = new Vector3(x, y);
        foreach (var child in children) Obj(child, o);
        return o;
    }

    static T Add<T>(string name, GameObject parent) where T : Component, new() => Obj(name, parent).AddComponent<T>();
    static Sprite Art(string name) => new Sprite { name = name };
    static AudioClip Sound(string name) => new AudioClip { name = name };

    static void Collider(GameObject o, string tag) { o.tag = tag; o.AddComponent<BoxCollider2D>(); }

    // A mast: child 0 its top, child 1 its coin packs (dark), and an obstacle.
    static GameObject Mast(string name, GameObject parent, int packs)
    {
        var mast = Obj(name, parent);
        Obj("Top", mast, 0, 10);
        var coins = Obj("Coins", mast);
        for (int i = 0; i < packs; i++)
        {
            // Packs alternate sides and rise by 3: pack 0 sits at (-1.2, 2), pack 1 at (1.2, 5)
            // and pack 2 at (-1.2, 8), each with coins one unit apart above it.
            var pack = Obj("Pack" + i, coins, i % 2 == 0 ? -1.2f : 1.2f, 2 + 3 * i);
            for (int c = 0; c < 3; c++) Collider(Obj("Coin", pack, 0, c), "Coin");
            // An inactive pack hides its coins from Shown, and so from the coin command, until
            // something turns the pack on.
            pack.SetActive(false);
        }
        Collider(Obj("Obstacle", mast, 1.2f, 6), "Obstacle");
        return mast;
    }

    // The Game scene: what the scripts look up or are handed.
    static void BuildGame()
    {
        // Objects under this inactive root are inactive in the hierarchy, so their behaviours
        // never wake and GameObject.Find skips them. Instantiate copies them out as active roots
        // because each child's own activeSelf is true.
        var prefabs = Obj("Prefabs"); // kept out of the scene
        prefabs.SetActive(false);

        var controller = Obj("GameController");
        var game = controller.AddComponent<GameController>();
        var spawner = controller.AddComponent<MastSpawner>();
        Add<AudioSource>("CoinSound", controller).clip = Sound("coin");

        var canvas = Obj("Canvas");
        game.menuRect = Obj("Menu", canvas);
        // The buttons are created in this order, so Music is child 2, and each starts at zero
        // scale.
        foreach (var name in new[] { "Play", "Pirates", "Music", "Rate", "Earn" })
            Add<Button>(name, game.menuRect).transform.localScale = Vector3.zero;
        game.musicImg = game.menuRect.transform.GetChild(2).gameObject.AddComponent<Image>();
        game.coinText = Add<Text>("Coins", game.menuRect);

        game.gameRect = Obj("GamePanel", canvas);
        game.coinTextGame = Add<Text>("Coins", game.gameRect);
        game.scoreText = Add<Text>("Score", game.gameRect);
        game.gameRect.SetActive(false);

        // Home, Title and Coin come first, so the Score and Best texts added next are children 3
        // and 4.
        game.deadRect = Obj("Dead", canvas, 0, 20, "Home", "Title", "Coin");
        Add<Text>("Score", game.deadRect);
        Add<Text>("Best", game.deadRect);
        game.deadRect.SetActive(false);

        game.piratesRect = Obj("PirateShop", canvas, 0, 0, "Back", "Title", "CoinIcon");
        game.coinTextShop = Add<Text>("Coins", game.piratesRect);
        // Scroll becomes child 4 of the shop, after Back, Title, CoinIcon and Coins. Each list
        // item holds Picture at 0 and Button at 1, and the Button's child 0 is the Price text.
        var list = Obj("List", Obj("Viewport", Obj("Scroll", game.piratesRect)));
        for (int i = 0; i < 3; i++)
        {
            var item = Obj("Pirate" + i, list);
            Add<Image>("Picture", item);
            Add<Text>("Price", Add<Image>("Button", item).gameObject);
        }
        game.piratesRect.SetActive(false);

        game.backgroundImg = Add<SpriteRenderer>("Background", null);
        game.backgrounds = new[] { Art("background1"), Art("background2") };
        game.pirates = new[] { Art("pirate1"), Art("pirate2"), Art("pirate3") };
        game.musicOn = Art("musicOn");
        game.musicOff = Art("musicOff");
        game.select = Art("select");
        game.buy = Art("buy");

        // The pirate starts on the left side at x -1.2. Its script and animator stay disabled, and
        // being kinematic it gets no gravity from Engine.Frame.
        var pirate = game.pirate = Obj("Pirate", null, -1.2f, -4);
        pirate.AddComponent<SpriteRenderer>();
        pirate.AddComponent<AudioSource>();
        pirate.AddComponent<Animator>().enabled = false;
        var climber = pirate.AddComponent<PirateController>();
        climber.enabled = false;
        climber.side = Sound("side");
        climber.die = Sound("die");
        pirate.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        // The offset is +0.3 on the left side; the tap test expects -0.3 after a switch to the
        // right.
        pirate.AddComponent<BoxCollider2D>().offset = new Vector2(0.3f, 0);

        var ship = Obj("Ship");
        game.shipRb = ship.AddComponent<Rigidbody2D>();
        game.shipRb.bodyType = RigidbodyType2D.Kinematic;
        spawner.ship = ship.transform;
        spawner.pirate = pirate.transform;
        spawner.lastMast = Mast("Mast1", ship, 2).transform;
        spawner.mastPrefabs = new[] { Mast("Mast1", prefabs, 2), Mast("Mast2", prefabs, 3), Mast("Mast3", prefabs, 2) };
        game.adsControllerPrefab = Add<SDKManager>("SDKManager", prefabs).gameObject;
        var music = Add<AudioSource>("BgMusic", prefabs);
        music.clip = Sound("music");
        game.bgMusicPrefab = music.gameObject;
    }
}
