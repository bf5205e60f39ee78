// The game's jobs, through the example's scene as the start drives it. One class: xunit runs its tests one at a time.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameTests
{
    /// <summary>
    /// The constructor routes Console to this writer, so Said holds all that the stubs print:
    /// Android calls, opened URLs, Quit and unknown commands.
    /// </summary>
    readonly StringWriter output = new StringWriter();
    string Said => output.ToString();
    static GameController Game => GameController.Instance;
    static Transform Ship => Game.shipRb.transform;
    static Sprite PirateSprite => Game.pirate.GetComponent<SpriteRenderer>().sprite;
    /// <summary>
    /// The day string that prefixes SDKManager's daily rewarded-ad count key.
    /// </summary>
    static string Today => UnityEngine.Object.FindObjectOfType<SDKManager>().getTime();

    /// <summary>
    /// xunit builds a new instance for each test. Each test therefore starts with empty output, and
    /// Engine.Reset has destroyed every root (kept ones included), cleared PlayerPrefs and restored
    /// Android and quit.
    /// </summary>
    public GameTests()
    {
        Console.SetOut(output);
        Engine.Reset();
    }

    static void Open(params string[] commands)
    {
        Program.Open();
        Do(commands);
    }

    static void Do(params string[] commands) => Array.ForEach(commands, Program.Do);
    /// <summary>
    /// Follows child indexes down from the panel: (piratesRect, 4, 0, 0, 1, 1) goes through Scroll,
    /// Viewport, List and Pirate1 to Button.
    /// </summary>
    static T Part<T>(GameObject panel, params int[] path) => path.Aggregate(panel.transform, (t, i) => t.GetChild(i)).GetComponent<T>();
    /// <summary>
    /// The menu, game and shop coin labels must all show the same value.
    /// </summary>
    static void AssertCoins(string coins) => Assert.All(new[] { Game.coinText, Game.coinTextGame, Game.coinTextShop }, t => Assert.Equal(coins, t.text));

    // Lights a pack of the first mast, which MastSpawner leaves dark; the pirate touches its first coin.
    static GameObject TouchCoin()
    {
        // Ship child 0 is the mast that BuildGame placed, and its child 1 holds the packs. Pack
        // 0's first coin is then the first active Coin in Shown order, so "coin" touches it.
        var pack = Ship.GetChild(0).GetChild(1).GetChild(0);
        pack.gameObject.SetActive(true);
        var coin = pack.GetChild(0).gameObject;
        Do("coin");
        // Returned so that a test can check the coin was destroyed.
        return coin;
    }

    [Fact]
    public void OpeningShowsTheSavedCoinsAndPirateAndMakesAdsAndMusicOnce()
    {
        PlayerPrefs.SetInt("coin", 42);
        PlayerPrefs.SetInt("currentPirate", 2);
        // "wait 1.2" runs 72 frames before the checks.
        Open("wait 1.2");
        Assert.Equal(1, PlayerPrefs.GetInt("pirate0"));
        AssertCoins("42");
        Assert.Same(Game.pirates[2], PirateSprite);
        Assert.Single(Engine.roots, o => o.name == "SDKManager");
        Assert.Single(Engine.roots, o => o.name == "BgMusic");
        Assert.Contains("currentActivity.ShowBannerAd()", Said);
        Assert.All(Enumerable.Range(0, 5), i => Assert.Equal(1, Game.menuRect.transform.GetChild(i).localScale.x));
    }

    [Fact]
    public void PlayShowsTheGameAndTheChosenPirateClimbsToTheStart()
    {
        Open("play");
        Assert.False(Game.menuRect.activeSelf);
        Assert.True(Game.gameRect.activeSelf);
        Assert.Equal("Pirate1Climb", Game.pirate.GetComponent<Animator>().state);
        Do("wait 1.1");
        Assert.Equal(0, Game.pirate.transform.position.y);
        Assert.True(Game.start);
    }

    [Fact]
    public void TheRunScoresThreeMetresASecondAndTheShipFallsFaster()
    {
        Open("play", "wait 1.1");
        int Score() => int.Parse(Game.scoreText.text.TrimEnd('m'));
        var (score, fall) = (Score(), -Game.shipRb.velocity.y);
        Do("wait 2");
        // Two seconds at three metres a second gives 6, and the range allows for whole-metre
        // rounding.
        Assert.InRange(Score() - score, 5, 7);
        Assert.True(fall >= Constants.SHIP_MIN_FALL_SPEED);
        // The fall speed must grow by at least 0.1 over the two seconds without passing the
        // maximum.
        Assert.InRange(-Game.shipRb.velocity.y, fall + 0.1f, Constants.SHIP_MAX_FALL_SPEED);
    }

    [Fact]
    public void EachNewMastStandsOnTheOneBeforeAndLightsFewerCoinPacksThanItHolds()
    {
        Open("play", "wait 1.1");
        for (int i = 1; i < Ship.childCount; i++)
        {
            var mast = Ship.GetChild(i);
            var packs = mast.GetChild(1);
            var lit = Enumerable.Range(0, packs.childCount).Count(p => packs.GetChild(p).gameObject.activeSelf);
            // Compared to three decimal places: each mast's base sits at the height of the
            // previous mast's Top.
            Assert.Equal(Ship.GetChild(i - 1).GetChild(0).position.y, mast.position.y, 3);
            Assert.True(mast.name.StartsWith("Mast1") ? lit == 0 : lit < packs.childCount);
        }
    }

    [Fact]
    public void ATapSwitchesSidesButATapOnTheInterfaceDoesNot()
    {
        Open("play", "wait 1.1");
        var pirate = Game.pirate.transform;
        // Set directly, since no command makes a tap over the interface; the frame reads both
        // flags and then clears them.
        Engine.mouseDown = Engine.pointerOverUI = true;
        Engine.Frame();
        Assert.Equal(-1.2f, pirate.position.x);
        Do("tap");
        // Switching to the right moves the pirate to x 1.2 and mirrors the collider offset from
        // 0.3.
        Assert.Equal((1.2f, -0.3f), (pirate.position.x, Game.pirate.GetComponent<BoxCollider2D>().offset.x));
        Assert.True(Game.pirate.GetComponent<SpriteRenderer>().flipX);
    }

    [Fact]
    public void ATouchedCoinIsGoneAndCounted()
    {
        Open("play", "wait 1.1");
        // The Unity-like == treats a destroyed object as null; Assert.Null would not, since the
        // reference itself is not null.
        Assert.True(TouchCoin() == null);
        Assert.Equal("1", Game.coinTextGame.text);
    }

    [Fact]
    public void AnObstacleEndsTheRunOnceAndEverySecondDeathShowsAnInterstitial()
    {
        Open("play", "wait 2");
        TouchCoin();
        // Two hits in a row must still count as one death, as the die and coin checks below show.
        Do("hit", "hit");
        Assert.False(Game.deadRect.activeSelf);
        // The dead panel appears only after a delay, hence the further wait.
        Do("wait 1.1");
        var best = PlayerPrefs.GetInt("best");
        Assert.True(best > 0);
        Assert.Equal((1, 1), (PlayerPrefs.GetInt("coin"), PlayerPrefs.GetInt("die")));
        Assert.Equal(best + "m", Part<Text>(Game.deadRect, 3).text);
        Assert.Equal("最佳得分: " + best + "m", Part<Text>(Game.deadRect, 4).text);
        Assert.DoesNotContain("ShowInterstitialAd(2)", Said);
        // The second death, after home and a new run, is the one expected to show
        // ShowInterstitialAd(2).
        Do("home", "play", "wait 1.1", "hit");
        Assert.Contains("currentActivity.ShowInterstitialAd(2)", Said);
    }

    [Fact]
    public void HomeLoadsTheSceneAgainWithTheSavedCoinsAndTheSameAdsBridge()
    {
        PlayerPrefs.SetInt("coin", 5);
        Open("play", "wait 1.1", "hit", "home");
        Assert.True(Game.menuRect.activeSelf);
        AssertCoins("5");
        Assert.Single(Engine.roots, o => o.name == "SDKManager");
        Assert.Contains("ShowInterstitialAd(3)", Said);
        Assert.Contains("CloseBannerAd()", Said);
    }

    [Fact]
    public void RateOpensTheGamesStorePage()
    {
        Open("rate");
        Assert.Contains("https://play.google.com/store/apps/details?id=" + Application.identifier, Said);
    }

    [Fact]
    public void MusicMutesAndUnmutesEverySoundWithItsIcon()
    {
        Open("music");
        // The three sources are CoinSound (child 0 of the controller), the pirate's own source and
        // BgMusic.
        var sounds = new[] { Game.transform.GetChild(0).gameObject, Game.pirate, GameObject.Find("BgMusic") }.Select(o => o.GetComponent<AudioSource>());
        Assert.All(sounds, s => Assert.True(s.mute));
        Assert.Same(Game.musicOff, Game.musicImg.sprite);
        Do("music");
        Assert.All(sounds, s => Assert.False(s.mute));
        Assert.Same(Game.musicOn, Game.musicImg.sprite);
    }

    [Fact]
    public void TheShopShowsOwnedPiratesToSelectAndTheOthersToBuy()
    {
        PlayerPrefs.SetInt("pirate2", 1);
        Open("pirates");
        foreach (var (i, owned) in new[] { (0, true), (1, false), (2, true) })
        {
            // Owned pirates show a white picture, the select sprite and an empty price. The others
            // show a black picture, the buy sprite and the price.
            Assert.Equal(owned ? Color.white : Color.black, Part<Image>(Game.piratesRect, 4, 0, 0, i, 0).color);
            Assert.Same(owned ? Game.select : Game.buy, Part<Image>(Game.piratesRect, 4, 0, 0, i, 1).sprite);
            Assert.Equal(owned ? "" : Constants.PIRATE_PRICE.ToString(), Part<Text>(Game.piratesRect, 4, 0, 0, i, 1, 0).text);
        }
    }

    [Fact]
    public void BuyingTakesThePriceTooFewCoinsOnlyToastAndSelectingSavesThePirate()
    {
        PlayerPrefs.SetInt("coin", 150);
        Open("pirates", "select 1");
        // 150 coins less the price leave 50, so the price works out at 100, and the 50 left are
        // too few for pirate 2.
        AssertCoins("50");
        Assert.Same(Game.select, Part<Image>(Game.piratesRect, 4, 0, 0, 1, 1).sprite);
        Do("select 2");
        Assert.Contains("android.widget.Toast.makeText(com.unity3d.player.UnityPlayer.currentActivity, 金币不足", Said);
        Assert.Equal((0, 50), (PlayerPrefs.GetInt("pirate2"), PlayerPrefs.GetInt("coin")));
        // Selecting an owned pirate saves it as current, dresses the pirate and closes the shop.
        Do("select 1");
        Assert.Equal(1, PlayerPrefs.GetInt("currentPirate"));
        Assert.Same(Game.pirates[1], PirateSprite);
        Assert.False(Game.piratesRect.activeSelf);
    }

    [Fact]
    public void BackKeepsTheSavedPirate()
    {
        // With no coins, "select 2" cannot buy, so after back the game still plays pirate 0.
        Open("pirates", "select 2", "back", "play");
        Assert.False(Game.piratesRect.activeSelf);
        Assert.Same(Game.pirates[0], PirateSprite);
    }

    [Fact]
    public void ARewardedAdGivesCoinsAndCountsForTheDayUpToAHundred()
    {
        // "ad 4" feeds AdResult the string "4" after the earn button asked for ad 4.
        Open("earn", "ad 4");
        Assert.Contains("currentActivity.ShowInterstitialAd(4)", Said);
        AssertCoins(Constants.REWARDED_VIDEO_COIN.ToString());
        Assert.Equal(1, PlayerPrefs.GetInt(Today + "_count"));
        // Forcing the day's count to 100 reaches the limit. Clearing the output lets the next
        // checks see only the second earn.
        PlayerPrefs.SetInt(Today + "_count", 100);
        output.GetStringBuilder().Clear();
        Do("earn");
        Assert.Contains("今日免费金币领取已达上限", Said);
        Assert.DoesNotContain("ShowInterstitialAd(4)", Said);
    }

    [Fact]
    public void EscapeQuitsOnlyFromTheMenuThroughAndroidOrElseTheApplication()
    {
        Open("play", "escape");
        Assert.DoesNotContain("Quit", Said);
        Do("home", "escape");
        Assert.Contains("currentActivity.Quit()", Said);
        // On a platform other than Android, escape from the menu goes to Application.Quit, which
        // sets Engine.quit.
        Application.platform = RuntimePlatform.LinuxPlayer;
        Do("escape");
        Assert.True(Engine.quit);
    }
}
