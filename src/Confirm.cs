using UnityEngine.UI;
using XLAF.Extension;
using XLAF.Public;

/// <summary>
/// Confirm popup driven by a ConfirmConfig: a title, a content text and up to three buttons, each
/// shown only when its label is not empty. A tap hides the popup first, then calls back with the
/// button's number 1, 2 or 3.
/// </summary>
public class Confirm : Storyboard
{
    private ConfirmConfig config;

    public override void OnUIEvent(XLAF_UIEvent e)
    {
        if (e.phase == XLAF_UIEventPhase.PointUpInside)
        {
            MgrAudio.PlaySound("s_click.mp3");
            if (e.target.name == "Btn1" || e.target.name == "Btn2" || e.target.name == "Btn3")
            {
                MgrPopup.Hide(sceneName, 0.1f);
                if (config.callback != null)
                {
                    config.callback(System.Convert.ToInt32(e.target.name.Substring(3, 1)));
                }
            }
        }
    }

    public override void CreateScene(System.Object obj)
    {
        config = (ConfirmConfig)obj;
        transform.GetChild<Text>("Title").text = config.title;
        transform.GetChild<Text>("Content").text = config.content;
        string[] labels = { config.btn1Txt, config.btn2Txt, config.btn3Txt };
        for (int i = 0; i < 3; i++)
        {
            var btn = transform.GetChild("Btn" + (i + 1));
            btn.gameObject.SetActive(!string.IsNullOrEmpty(labels[i]));
            btn.GetChild<Text>("Text").text = labels[i];
        }
        BindAllButtonsClickEvent();
    }
}
