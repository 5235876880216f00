// Stand-in for the publisher's SDK (ZSInterface, ZSTalkingData): its settings and init calls, no service behind them.
using UnityEngine;

public static class ZSInterface
{
    public static bool isAppstore = false;   // the App Store build: only a test sets it
    public static string channelName = "default";

    public static void init(AndroidJavaObject activity)
    {
    }

    // What iOS gives when ad tracking is limited.
    public static string getIosIDFA()
    {
        return "00000000-0000-0000-0000-000000000000";
    }
}

public static class ZSTalkingData
{
    public static string appId;   // set once init has run

    public static void init(string appId, string channelId)
    {
        ZSTalkingData.appId = appId;
    }
}
