// Stand-in for the NGUI user interface library: its widgets and tweens as plain fields. Its
// renderer is not rebuilt.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot
    {
        Left,
        Center,
        Right
    }

    public int depth;
    public Color color = Color.white;
    public float alpha = 1;
    public Pivot pivot = Pivot.Center;
}

public class UISprite : UIWidget
{
}

public class UILabel : UIWidget
{
    public enum Overflow
    {
        ShrinkContent,
        ResizeFreely
    }

    public string text = string.Empty;
    public UIFont bitmapFont;
    public Overflow overflowMethod;
}

public class UIFont : MonoBehaviour
{
}

public class UITweener : MonoBehaviour
{
    public enum Style
    {
        Once,
        PingPong
    }

    public Style style;
    public float duration = 1;
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;
}
