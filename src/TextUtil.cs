/*
 * Recursively gives defaultFont to every UI Text on the descendants of a transform, deepest levels
 * first; the Text on the starting transform itself is left unchanged.
 */
using UnityEngine;
using UnityEngine.UI;


public class TextUtil
{

    public static Font defaultFont;

    public static void SetAllDefaultFont(Transform t)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            SetAllDefaultFont(t.GetChild(i));
        }
        for (int i = 0; i < t.childCount; i++)
        {
            Text tt = t.GetChild(i).GetComponent<Text>();
            if (tt != null)
            {
                tt.font = defaultFont;
            }
        }
    }

}
