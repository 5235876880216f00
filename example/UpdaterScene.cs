// The example's scene: the objects that GTLogoAndUpdater.Start() finds, built as the engine would load them.
using System.Collections.Generic;
using UnityEngine;

public class UpdaterScene
{
    /// <summary>
    /// Every path given to Find, Text and Add is relative to this object, and GTLogoAndUpdater is
    /// attached here, so the dispatcher's messages reach it.
    /// </summary>
    public readonly GameObject root = new GameObject("logo_and_updater");
    public readonly GTLogoAndUpdater updater;
    /// <summary>
    /// Maps each entry name to the text the last Changes call saw; Changes compares against it so
    /// only new or altered entries come out.
    /// </summary>
    private readonly Dictionary<string, string> m_shown = new Dictionary<string, string>();

    public UpdaterScene()
    {
        // Labels whose path contains "beauty" get the beauty font and all others the normal one;
        // only label_button_beauty matches.
        Font normal = new Font { name = "normal" }, beauty = new Font { name = "beauty" };
        Add<UITexture>("Camera/logo/cover");
        Add<UITexture>("Camera/update/cover");
        foreach (string label in new[] { "label_state", "dialog/label_0", "dialog/label_1", "dialog/label_2", "dialog/label_3",
            "dialog/label_button_beauty", "progress/label_ver_progress", "progress/label_ver_0", "progress/label_ver_1" })
        {
            Add<UILabel>("Camera/update/" + label).trueTypeFont = label.Contains("beauty") ? beauty : normal;
        }
        Add<UITexture>("Camera/update/progress/progress").width = 600;
        Add<UITexture>("Camera/update/progress/poly");
        Add<UITexture>("Camera/update/dialog/button").mainTexture = Resources.Load<Texture2D>("ui/update/button");
        // The dispatcher turns the button's OnPress and OnClick into OnPressButton and
        // OnClickButton messages sent to root.
        GTUIEventDispatcher dispatcher = Find("Camera/update/dialog/button").AddComponent<GTUIEventDispatcher>();
        dispatcher.target = root;
        dispatcher.pressFunction = "OnPressButton";
        dispatcher.clickFunction = "OnClickButton";
        // The update panel and its dialog and progress groups start hidden, so Changes skips their
        // labels and Tap does nothing until the script shows them.
        Find("Camera/update").SetActive(false);
        Find("Camera/update/dialog").SetActive(false);
        Find("Camera/update/progress").SetActive(false);
        // Its Start runs on the next Player.Frame, after the whole hierarchy above exists.
        updater = root.AddComponent<GTLogoAndUpdater>();
    }

    public GameObject Find(string path)
    {
        Transform found = root.transform.Find(path);
        return found == null ? null : found.gameObject;
    }

    public string Text(string path)
    {
        // Throws when the path or its UILabel is missing.
        return Find(path).GetComponent<UILabel>().text;
    }

    private T Add<T>(string path) where T : Component
    {
        Transform parent = root.transform;
        // Existing segments are reused, so a second "Camera/update/..." path adds only its new
        // tail; the component lands on the last segment.
        foreach (string name in path.Split('/'))
        {
            Transform child = parent.Find(name);
            if (child == null)
            {
                child = new GameObject(name).transform;
                child.parent = parent;
            }
            parent = child;
        }
        return parent.gameObject.AddComponent<T>();
    }

    // The user taps the dialog's button: pressed, released, clicked. False when no dialog is shown.
    public bool Tap()
    {
        GameObject button = Find("Camera/update/dialog/button");
        if (!button.activeInHierarchy)
        {
            return false;
        }
        // Same order as a real tap, each message handled by the button's GTUIEventDispatcher.
        button.SendMessage("OnPress", true);
        button.SendMessage("OnPress", false);
        button.SendMessage("OnClick");
        return true;
    }

    // What the screen shows that it did not show before: the visible labels, the native dialog and a URL opened.
    public List<string> Changes()
    {
        Dictionary<string, string> now = new Dictionary<string, string>();
        foreach (UILabel label in root.GetComponentsInChildren<UILabel>(false))
        {
            // Empty labels are skipped, so a label cleared to empty is not reported; its entry
            // just drops out.
            if (!string.IsNullOrEmpty(label.text))
            {
                now[label.gameObject.name] = label.text;
            }
        }
        if (Find("Camera/update/dialog").activeInHierarchy)
        {
            now["dialog"] = "[tap]";
        }
        string native = UnityPlayerActivity.myActivity.dialogMessage;
        if (native != null)
        {
            now["native dialog"] = native;
        }
        if (Player.openedURL != null)
        {
            now["opened"] = Player.openedURL;
        }
        List<string> changes = new List<string>();
        foreach (KeyValuePair<string, string> shown in now)
        {
            string before;
            // Example: "label_state: A" is reported once and a later identical "A" is not, but
            // after the dialog hides and shows again "dialog: [tap]" is reported anew.
            if (!m_shown.TryGetValue(shown.Key, out before) || before != shown.Value)
            {
                changes.Add(shown.Key + ": " + shown.Value);
            }
        }
        // Replaced whole rather than merged, so entries that vanished are forgotten and are
        // reported again when they return.
        m_shown.Clear();
        foreach (KeyValuePair<string, string> shown in now)
        {
            m_shown[shown.Key] = shown.Value;
        }
        return changes;
    }
}
