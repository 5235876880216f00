using UnityEngine;

// The App Store build's listener for the application's events; create() puts it in the scene.
public class GTAppListener : MonoBehaviour
{
    public static GTAppListener create()
    {
        GameObject go = new GameObject("GTAppListener");
        return go.AddComponent<GTAppListener>();
    }
}
