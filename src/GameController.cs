/*
 * Runs the menus and one round of the climbing game from a single scene component. Start loads
 * coins and the chosen pirate from PlayerPrefs, finds or creates the persistent SDKManager and
 * BgMusic objects, and animates the menu in. PlayBtn tweens the pirate into place and then sets
 * start, which Update uses to grow the score and speed up the falling ship. PirateController
 * reports coins and deaths through the static Instance, and Die saves coins, best score and an ad
 * counter before showing the dead screen. Shop buttons read and write per-pirate ownership keys
 * and redraw the list through CheckPirates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour
{
    public static GameController Instance;

    public GameObject menuRect;
    public GameObject gameRect;
    public GameObject deadRect;
    public GameObject piratesRect;

    public GameObject pirate;

    public GameObject adsControllerPrefab;
    public GameObject bgMusicPrefab;

    public Rigidbody2D shipRb;
    public SpriteRenderer backgroundImg;
    public Sprite[] backgrounds;
    public Sprite[] pirates;

    public Image musicImg;
    public Sprite musicOn;
    public Sprite musicOff;
    public Sprite select;
    public Sprite buy;

    public Text coinText;
    public Text coinTextGame;
    public Text coinTextShop;
    public Text scoreText;

    AudioSource coinAS;

    /// <summary>
    /// Read by MastSpawner and set only once the PlayBtn tween finishes; Die clears it, which
    /// freezes the score and the fall-speed ramp.
    /// </summary>
    public bool start;

    int coin;
    int currentPirate;

    float score;
    float shipFallSpeed;

    GameObject bgMusic;

    void Awake()
    {
        // The first instance to wake keeps the slot; a later one leaves it unchanged and is not
        // destroyed.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    void Start()
    {
        // Pirate 0 is marked owned on every launch, so the default skin never has to be bought.
        PlayerPrefs.SetInt("pirate0", 1);
        PlayerPrefs.Save();

        backgroundImg.sprite = backgrounds[Random.Range(0, backgrounds.Length)];

        // Missing keys read as 0, so a first run starts with no coins and pirate 0.
        coin = PlayerPrefs.GetInt("coin");
        currentPirate = PlayerPrefs.GetInt("currentPirate");
        coinText.text = coin.ToString();
        coinTextGame.text = coin.ToString();
        coinTextShop.text = coin.ToString();
        pirate.GetComponent<SpriteRenderer>().sprite = pirates[currentPirate];

        coinAS = transform.GetChild(0).GetComponent<AudioSource>();

        // These objects are found by name, so the name must be set on creation; DontDestroyOnLoad
        // keeps them alive when HomeBtn reloads the scene, and the lookup stops a reload from
        // making a second copy.
        GameObject sdk = GameObject.Find("SDKManager");
        if (sdk == null)
        {
            sdk = Instantiate(adsControllerPrefab, Vector3.zero, Quaternion.identity);
            sdk.name = "SDKManager";
        }
        DontDestroyOnLoad(sdk);

        bgMusic = GameObject.Find("BgMusic");
        if (bgMusic == null)
        {
            bgMusic = Instantiate(bgMusicPrefab, Vector3.zero, Quaternion.identity);
            bgMusic.name = "BgMusic";
        }
        DontDestroyOnLoad(bgMusic);

        // Must follow the BgMusic lookup, because CheckMusic mutes or unmutes bgMusic's
        // AudioSource.
        CheckMusic();
        CheckPirates();

        // Delay uses the child index, so non-button children still take a slot: child 0 starts at
        // once and child 3 starts after 0.6 seconds.
        for (int i = 0; i < menuRect.transform.childCount; i++)
        {
            if (menuRect.transform.GetChild(i).GetComponent<Button>() != null)
            {
                LeanTween.scale(menuRect.transform.GetChild(i).gameObject, Vector2.one, 0.3f).setDelay(i * 0.2f);
            }
        }

        FindObjectOfType<SDKManager>().ShowBannerAd();
    }

    void Update()
    {
        if (start)
        {
            // Score grows 3 metres per second of play, so 10 seconds shows "30m".
            score += Time.deltaTime * 3;
            scoreText.text = (int)score + "m";

            // Speed starts at 3.5 in PlayBtn and rises 0.1 per second, reaching the 6 cap after 25
            // seconds of play.
            shipFallSpeed = Mathf.MoveTowards(shipFallSpeed, Constants.SHIP_MAX_FALL_SPEED, Time.deltaTime * 0.1f);
        }

        // Applied every frame, even outside play: before PlayBtn the speed is 0 so the ship holds
        // still, and after Die it keeps its last value.
        shipRb.velocity = new Vector2(0, -shipFallSpeed);

        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (menuRect.active)
            {
                FindObjectOfType<SDKManager>().QuitGame();
            }
        }
    }

    void CheckMusic()
    {
        // A "sound" value of 0, which is also the default when the key is missing, means sound on.
        if (PlayerPrefs.GetInt("sound") == 0)
        {
            musicImg.sprite = musicOn;
            transform.GetChild(0).GetComponent<AudioSource>().mute = false;
            pirate.GetComponent<AudioSource>().mute = false;
            bgMusic.GetComponent<AudioSource>().mute = false;
        }
        else
        {
            musicImg.sprite = musicOff;
            transform.GetChild(0).GetComponent<AudioSource>().mute = true;
            pirate.GetComponent<AudioSource>().mute = true;
            bgMusic.GetComponent<AudioSource>().mute = true;
        }
    }

    public void UpdateCoin()
    {
        // Only the in-memory count and the in-game label change here; the total reaches
        // PlayerPrefs in Die.
        coin++;
        coinTextGame.text = coin.ToString();
        coinAS.PlayOneShot(coinAS.clip);
    }

    public void Die()
    {
        start = false;

        // Every death adds one to "die"; when it reaches SHOW_INTERSTITIAL_AT (2) the counter
        // resets, so an interstitial shows on every second death.
        PlayerPrefs.SetInt("die", PlayerPrefs.GetInt("die") + 1);
        PlayerPrefs.SetInt("coin", coin);
        PlayerPrefs.Save();

        if (PlayerPrefs.GetInt("die") >= Constants.SHOW_INTERSTITIAL_AT)
        {
            PlayerPrefs.SetInt("die", 0);
            PlayerPrefs.Save();

            FindObjectOfType<SDKManager>().ShowInterstitial(2);
        }

        if (PlayerPrefs.GetInt("best") < (int)score)
        {
            PlayerPrefs.SetInt("best", (int)score);
            PlayerPrefs.Save();
        }

        // The coroutine waits one second before the dead screen appears.
        StartCoroutine(ShowDeadScreen());
    }

    IEnumerator ShowDeadScreen()
    {
        yield return new WaitForSeconds(1);

        deadRect.SetActive(true);
        // Children 3 and 4 of deadRect are expected to hold the score and best-score Text
        // components.
        deadRect.transform.GetChild(3).GetComponent<Text>().text = (int)score + "m";
        deadRect.transform.GetChild(4).GetComponent<Text>().text = "最佳得分: " + PlayerPrefs.GetInt("best") + "m";
        LeanTween.move(deadRect, Vector2.zero, 1);
    }

    public void HomeBtn()
    {
        // Reloading the scene rebuilds this controller and resets the round; only the persistent
        // ad and music objects carry over.
        SceneManager.LoadScene("Game");
        FindObjectOfType<SDKManager>().ShowInterstitial(3);

        FindObjectOfType<SDKManager>().CloseBannerAd();
    }

    public void PlayBtn()
    {
        menuRect.SetActive(false);
        gameRect.SetActive(true);

        FindObjectOfType<SDKManager>().ShowBannerAd();

        pirate.GetComponent<Animator>().enabled = true;
        // Animator states are numbered from 1, so pirate index 2 plays "Pirate3Climb".
        pirate.GetComponent<Animator>().Play("Pirate" + (currentPirate + 1) + "Climb");
        pirate.GetComponent<SpriteRenderer>().sprite = pirates[currentPirate];

        shipFallSpeed = Constants.SHIP_MIN_FALL_SPEED;
        shipRb.gravityScale = 1;

        // PirateController and start stay off until the one-second move ends, so taps, scoring and
        // mast spacing wait for the pirate to reach y = 0.
        LeanTween.move(pirate, new Vector2(pirate.transform.position.x, 0), 1).setOnComplete(() =>
        {
            pirate.GetComponent<PirateController>().enabled = true;
            start = true;
        });
    }

    public void RateBtn()
    {
        // Opens the app's own store page, built from the running application's identifier.
        Application.OpenURL("https://play.google.com/store/apps/details?id=" + Application.identifier);
    }

    public void MusicBtn()
    {
        if (PlayerPrefs.GetInt("sound") == 0)
        {
            PlayerPrefs.SetInt("sound", 1);
            PlayerPrefs.Save();
        }
        else
        {
            PlayerPrefs.SetInt("sound", 0);
            PlayerPrefs.Save();
        }

        CheckMusic();
    }

    public void PiratesBtn()
    {
        piratesRect.SetActive(true);

        FindObjectOfType<SDKManager>().ShowInterstitial(1);

        CheckPirates();
    }

    void CheckPirates()
    {
        // The list rows sit three levels under the panel's fifth child; row i is tied to
        // PlayerPrefs key "pirate" + i.
        Transform scroll = piratesRect.transform.GetChild(4).GetChild(0).GetChild(0);

        for (int i = 0; i < scroll.childCount; i++)
        {
            if (PlayerPrefs.GetInt("pirate" + i) == 1)
            {
                scroll.GetChild(i).GetChild(0).GetComponent<Image>().color = Color.white;
                scroll.GetChild(i).GetChild(1).GetComponent<Image>().sprite = select;
                scroll.GetChild(i).GetChild(1).GetChild(0).GetComponent<Text>().text = string.Empty;
            }
            else
            {
                scroll.GetChild(i).GetChild(0).GetComponent<Image>().color = Color.black;
                scroll.GetChild(i).GetChild(1).GetComponent<Image>().sprite = buy;
                scroll.GetChild(i).GetChild(1).GetChild(0).GetComponent<Text>().text = Constants.PIRATE_PRICE.ToString();
            }
        }
    }

    /// <summary>
    /// currentPirate changes before the ownership check. A purchase deducts the price but saves no
    /// choice; only selecting an owned pirate saves it, and PirateBackBtn restores the saved index.
    /// </summary>
    public void SelectPirateBtn(int id)
    {
        currentPirate = id;

        if (PlayerPrefs.GetInt("pirate" + currentPirate) == 1)
        {
            PlayerPrefs.SetInt("currentPirate", currentPirate);
            PlayerPrefs.Save();

            pirate.GetComponent<SpriteRenderer>().sprite = pirates[currentPirate];

            piratesRect.SetActive(false);
        }
        else
        {
            // The check uses the stored balance rather than the in-memory count, which collected
            // coins only reach through Die; with 250 stored, a purchase leaves 150.
            if (PlayerPrefs.GetInt("coin") >= Constants.PIRATE_PRICE)
            {
                PlayerPrefs.SetInt("pirate" + currentPirate, 1);
                PlayerPrefs.SetInt("coin", PlayerPrefs.GetInt("coin") - Constants.PIRATE_PRICE);
                PlayerPrefs.Save();

                UpdateCoinText();

                pirate.GetComponent<SpriteRenderer>().sprite = pirates[currentPirate];

                CheckPirates();

                FindObjectOfType<SDKManager>().ShowInterstitial(1);
            }
            else
            {
                FindObjectOfType<SDKManager>().MakeToast("金币不足");
            }
        }
    }

    public void PirateBackBtn()
    {
        currentPirate = PlayerPrefs.GetInt("currentPirate");
        piratesRect.SetActive(false);
    }

    public void UpdateCoinText()
    {
        // Overwrites the in-memory count with the stored balance, so it is called after
        // PlayerPrefs changes, as after a purchase or a rewarded video.
        coin = PlayerPrefs.GetInt("coin");
        coinText.text = coin.ToString();
        coinTextGame.text = coin.ToString();
        coinTextShop.text = coin.ToString();
    }

    public void EarnMoney()
    {
        FindObjectOfType<SDKManager>().ShowRewardedVideo();
    }
}
