using UnityEngine;
using System.Collections;

/// <summary>
/// A screen cover for level changes: FadeScreenProcess ends once the cover has reached its color and
/// held it, so the caller loads its level under the cover; the cover then clears by itself.
/// </summary>
public class AutoFade : MonoBehaviour
{
    public Color CoverColor;

    public static IEnumerator FadeScreenProcess(float fadeOut, float wait, float fadeIn, Color color)
    {
        AutoFade fade = new GameObject("AutoFade").AddComponent<AutoFade>();
        DontDestroyOnLoad(fade.gameObject);

        for (float time = 0; time < fadeOut; time += Time.deltaTime)
        {
            fade.CoverColor = new Color(color.r, color.g, color.b, color.a * time / fadeOut);
            yield return null;
        }
        fade.CoverColor = color;

        yield return new WaitForSeconds(wait);

        fade.StartCoroutine(fade.Clear(fadeIn));
    }

    IEnumerator Clear(float fadeIn)
    {
        float alpha = CoverColor.a;
        for (float time = 0; time < fadeIn; time += Time.deltaTime)
        {
            CoverColor.a = alpha * (1 - time / fadeIn);
            yield return null;
        }
        Destroy(gameObject);
    }
}
