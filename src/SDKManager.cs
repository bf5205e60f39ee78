/*
 * Connects the game to the hosting Android activity through Unity's JNI wrappers: each call
 * fetches UnityPlayer's currentActivity and invokes a named method on it, passing a code for
 * interstitials. Off Android these calls do nothing, except QuitGame, which falls back to
 * Application.Quit. Rewarded videos are shown as interstitial code 4, and AdResult grants the
 * coins when a "4" result arrives, counting claims per day.
 */
using System;
using UnityEngine;

public class SDKManager : MonoBehaviour
{
    private void Awake()
    {
    }

    void Start()
    {
        RequestInterstitial();
        RequestRewardedVideo();
    }

    private void RequestInterstitial()
    {
    }

    /// <summary>
    /// Matches the EventHandler signature so it can be attached to an ad's closed event; it queues
    /// the next interstitial.
    /// </summary>
    public void HandleOnAdClosed(object sender, EventArgs args)
    {
        RequestInterstitial();
    }

    /// <summary>
    /// The code tells the activity where the ad was requested: 1 for the pirate shop, 2 for death,
    /// 3 for going home and 4 for a rewarded video.
    /// </summary>
    public void ShowInterstitial(int code)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            if (jc != null)
            {
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                if (jo != null)
                {
                    jo.Call("ShowInterstitialAd", code);
                }
            }
        }
    }

    private void RequestRewardedVideo()
    {
    }

    public void ShowRewardedVideo()
    {
        // The key combines the local date with "_count", so each new day reads a fresh key that
        // starts at 0; claims stop after 100 in one day.
        int count = PlayerPrefs.GetInt(getTime() + "_count");
        if (count < 100)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                ShowInterstitial(4);
            }
        }
        else
        {
            MakeToast("今日免费金币领取已达上限，请明日再来领取吧！");
        }
    }

    public string getTime()
    {
        // Year-month-day format, which gives one PlayerPrefs key per calendar day.
        return DateTime.Now.ToString("yyyy-MM-dd");
    }

    public void ShowBannerAd()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            if (jc != null)
            {
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                if (jo != null)
                {
                    jo.Call("ShowBannerAd");
                }
            }
        }
    }

    public void CloseBannerAd()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            if (jc != null)
            {
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                if (jo != null)
                {
                    jo.Call("CloseBannerAd");
                }
            }
        }
    }

    public void QuitGame()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            if (jc != null)
            {
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                if (jo != null)
                {
                    jo.Call("Quit");
                }
            }
        }
        else
        {
            Application.Quit();
        }
    }

    //原生弹框方式，支持android;
    public void MakeToast(string info)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaClass Toast = new AndroidJavaClass("android.widget.Toast");
            // Android only lets toasts be created on the UI thread, so the call is posted there.
            currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                Toast.CallStatic<AndroidJavaObject>("makeText", currentActivity, info, Toast.GetStatic<int>("LENGTH_LONG")).Call("show");
            }));
        }
    }

    // 接受unity接口调用的返回值并打印
    public void AdResult(string result = "")
    {
        // The result string selects the action; only "4" runs code, crediting the reward.
        print("接口回调--result：" + result);
        switch (result)
        {
            case "1":

                break;
            case "2":

                break;
            case "3":
                break;
            case "4":
                try
                {
                    int count = PlayerPrefs.GetInt(getTime() + "_count");
                    // Coins and the day's counter are saved before the label refresh, so an
                    // exception from UpdateCoinText is printed and the reward is kept.
                    PlayerPrefs.SetInt("coin", PlayerPrefs.GetInt("coin") + Constants.REWARDED_VIDEO_COIN);
                    PlayerPrefs.SetInt(getTime() + "_count", count + 1);
                    PlayerPrefs.Save();

                    GameController.Instance.UpdateCoinText();
                }
                catch (Exception e)
                {
                    print("接口回调--Exception：" + e);
                }
                break;
            case "5":

                break;
            case "6":

                break;
            default: break;
        }
    }
}
