using UnityEngine;

// On a widget: hands the press and the click that the UI sends it on to the methods named here on the target.
public class GTUIEventDispatcher : MonoBehaviour
{
    public class Event
    {
        public bool press_is_down;
    }

    public GameObject target;
    public string pressFunction;
    public string clickFunction;

    void OnPress(bool isDown)
    {
        if (target != null && !string.IsNullOrEmpty(pressFunction))
        {
            Event e = new Event();
            e.press_is_down = isDown;
            target.SendMessage(pressFunction, e);
        }
    }

    void OnClick()
    {
        if (target != null && !string.IsNullOrEmpty(clickFunction))
        {
            target.SendMessage(clickFunction);
        }
    }
}
