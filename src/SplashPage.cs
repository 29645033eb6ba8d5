/*
 * Splash panel whose progress bar fills from 0 to 1 over 8 seconds in an endless linear loop. Its
 * background sprite is chosen once, from the channel ID.
 */
using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;

public class SplashPage : MonoSingleton<SplashPage>
{
    public Image Progress;
    public GameObject OffsetGo;
    public Image BG;
    public Sprite[] BGSprites;

    Tweener Tween;


    protected override void Construct()
    {
        ClosePanel();

        if(Channel.ChannelID == "002")
        {
            BG.sprite  = BGSprites[1];
        }
        else
        {
            BG.sprite = BGSprites[0];
        }

    }

    protected override void Release()
    {


    }


    public void OpenPanel()
    {
        Progress.fillAmount = 0;

        // The tween is built on the first open and only restarted after that, so reopening never
        // stacks tweens.
        if (Tween == null)
        {
            Tween = Progress.DOFillAmount(1, 8).SetLoops(-1).SetEase(Ease.Linear);
        }
        else
        {
            Tween.Restart();
        }

        OffsetGo.SetActive(true);
    }

    public void ClosePanel()
    {
        OffsetGo.SetActive(false);
    }

}
