using UnityEngine;

public class GTResourceManagerBase
{
    // Where the resources are extracted to; empty when the device has no storage.
    public static string GetExtPath()
    {
        return Application.persistentDataPath;
    }

    // Where the built-in asset bundles lie.
    public static string GetDataPath()
    {
        return Application.streamingAssetsPath;
    }

    public static string GetPlatformFolderForAssetBundles(RuntimePlatform platform)
    {
        switch (platform)
        {
            case RuntimePlatform.Android:
                return "Android";
            case RuntimePlatform.IPhonePlayer:
                return "iOS";
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
                return "Windows";
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.OSXEditor:
                return "OSX";
            default:
                return null;
        }
    }
}
