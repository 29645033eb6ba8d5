/*
 * Fades a red-packet panel in and out and fills RedItems from a server JSON array, one entry per
 * item in order.
 */
using DG.Tweening;
using Newtonsoft.Json.Linq;
using UIBinding;
using UnityEngine;
using UnityEngine.UI;

public class OpenRedPage : MonoSingleton<OpenRedPage>
{
    public RedItem[] RedItems;

    public GameObject OffsetGo;
    public CanvasGroup Alpha;
    protected override void Construct()
    {
        OffsetGo.SetActive(false);
        
    }

    public void OpenPanel()
    {
        Alpha.alpha = 0;
        OffsetGo.SetActive(true);
        Alpha.DOFade(1, 0.2f);
    }

    /// <summary>
    /// Entry i feeds RedItems[i] with the 1-based number i+1. A status of -1 becomes state 3 and
    /// other statuses pass through. The array must not be longer than RedItems.
    /// </summary>
    public void InitRedItem(JArray jArray)
    {
        for (int i = 0; i < jArray.Count; i++)
        {
            RedItem item = RedItems[i];
            JToken redItem = jArray[i];
            int status = redItem.Value<int>("status");
            int state = status == -1?3: status;
            int countMax = redItem.Value<int>("maxReceiveNum");
            int intervalCountdown = redItem.Value<int>("intervalCountdown");
            int countdown = -1;
            // Only state 2 gets a countdown: the seconds from local now to the server's end
            // timestamp. An end 90 s ahead gives 90 and a past end gives a negative value; other
            // states pass -1.
            if (state == 2)
            {
                System.DateTime countdownEnd = Utils.TimeStampToDateTime(redItem.Value<long>("countdown"));
                Debug.Log(" 服务器计时 " + countdownEnd.ToString("O"));
                countdown = (int)(countdownEnd - System.DateTime.Now).TotalSeconds;
            }
            item.InitRed(i+1,state,countMax,intervalCountdown, countdown);
        }
    }

    public void ClosePanel()
    {
        // OffsetGo is deactivated only after the 0.2 s fade ends.
        Alpha.DOFade(0, 0.2f).OnComplete(()=>
        {
            OffsetGo.SetActive(false);
        });
    }

    protected override void Release()
    {

    }
}
