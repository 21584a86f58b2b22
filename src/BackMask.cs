/*
 * Cycles the child Text through dot strings once a second while this object exists: six dots for
 * the first second, then one to five dots. At six seconds the timer restarts.
 */
using UnityEngine;
using UnityEngine.UI;
using XLAF.Extension;
using XLAF.Public;

public class BackMask : MonoBehaviour
{
    private Text text;
    private float startTime;

    void Start()
    {
        text = transform.GetChild<Text>("Text");
        startTime = Time.time;
    }

    void Update()
    {
        if(text == null)
            return;

        // Example: a span of 3.4 shows "...". Once the span reaches 6, startTime is reset, so the
        // next frames fall back into the six-dot band.
        var span = Time.time - startTime;

        if (span >= 6f)
        {
            startTime = Time.time;
            text.text = "......";
        }
        else if (span >= 5f)
        {
            text.text = ".....";
        }
        else if (span >= 4f)
        {
            text.text = "....";
        }
        else if (span >= 3f)
        {
            text.text = "...";
        }
        else if (span >= 2f)
        {
            text.text = "..";
        }
        else if (span >= 1f)
        {
            text.text = ".";
        }
        else
        {
            text.text = "......";
        }
    }
}
