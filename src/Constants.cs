/// <summary>
/// Shared tuning values: the price of a pirate, the bounds of the ship's fall speed, ad unit IDs,
/// how many deaths between interstitials, and the coins a rewarded video pays.
/// </summary>
public static class Constants
{
    public static int PIRATE_PRICE = 100;

    public static float SHIP_MIN_FALL_SPEED = 3.5f;
    public static float SHIP_MAX_FALL_SPEED = 6f;

    public static string ADMOB_INTERSTITIAL_ID = "YOUR_ADMOB_INTERSTITIAL_ID";
    public static string ADMOB_REWARDED_VIDEO_ID = "YOUR_ADMOB_REWARDED_VIDEO_ID";

    public static int SHOW_INTERSTITIAL_AT = 2;
    public static int REWARDED_VIDEO_COIN = 100;
}
