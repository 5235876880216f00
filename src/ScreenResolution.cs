using UnityEngine;

public class ScreenResolution
{
    public const float m_design_width = 1280f;
    public const float m_design_height = 720f;

    // The UI keeps its height, so a screen narrower than the design would cut the panel's sides: shrink it to fit.
    public static float setResolution()
    {
        float scale = (Screen.width / m_design_width) / (Screen.height / m_design_height);
        return scale < 1f ? scale : 1f;
    }
}
