/*
 * A timed red-packet slot with three states: 1 openable, 2 counting down, 3 finished. Tapping an
 * openable packet closes OpenRedPage and shows a reward ad. On success it asks the server to claim
 * the packet, stores the new balance and shows the reward page. It then restarts the countdown, or
 * marks the packet finished when AllCount reaches 0. Each state change broadcasts
 * MSG_OpenRedStateChange: 1 on becoming openable, -1 when leaving state 1, and 0 otherwise.
 */
using Script.Mgr;
using UnityEngine;
using UnityEngine.UI;
using UnityTimer;

public class RedItem : MonoBehaviour
{
    public Sprite[] BGSprites;
    public Sprite[] BottomSprites;
    
    public Image BGImage;
    public Image BottomImage;
    public Text TimerText;
    
    public GameObject OpenText;

    public int AllTimer;
    public int AllCount;

    private int nowType;
    
    protected int redId;

    // 1 可打开
    // 2 状态切换
    // 3 已领取
    public void InitRed(int redId, int type, int allCount, int allTimer, int countdown)
    {
        // nowType starts at 0, so an initial state of 2 or 3 broadcasts 0 rather than -1.
        SetRed(type);
        if (type == 2)
        {
            StartTimer(countdown);
        }
        this.AllTimer = allTimer;
        this.AllCount = allCount;
        this.redId = redId;
    }

    public void GetRewardOnclick()
    {
        if (nowType == 1)
        {
            OpenRedPage.Inst.ClosePanel();
            // The claim request is sent only when the ad reports success. With advertising off,
            // ShowRewardAd calls it immediately.
            AdMgr.Inst.ShowRewardAd(() =>
            {
                HttpHandler.RemoveRedPacket(redId,token =>
                            {
                                // receivePoint is the amount just earned; point is the new balance
                                // stored as SurplusMoney.
                                int plus = token.Value<int>("receivePoint");
                                var point = token.Value<int>("point");
                                UserInfo.GetUserInfo().SurplusMoney = point;
                                GetRewardPage.Inst.OpenPanel(1, plus);
                                // AllCount is the number of claims left. With AllCount 2, the
                                // first claim leaves 1 and restarts the countdown from AllTimer;
                                // the second leaves 0 and sets state 3.
                                this.AllCount--;
                                if (this.AllCount <= 0)
                                {
                                    SetRed(3);
                                }
                                else
                                {
                                    SetRed(2);
                                    StartTimer(AllTimer);
                                }
                            }
                        );
            });
        }
    }

    private void StartTimer(int timer)
    {
        // Each tick shows the remaining whole seconds rounded up; on completion the packet
        // switches to state 1.
        Timer.Register(timer, () =>
        {
            SetRed(1);
        }, f =>
        {
            var time = Mathf.CeilToInt(timer - f);
            TimerText.text = Utils.IntToTime(time);
        });
    }

    public void SetRed(int type)
    {
        // BGSprites needs two entries and BottomSprites three.
        switch (type)
        {
            case 1:
                // 可打开
                BGImage.sprite = BGSprites[0];
                BottomImage.sprite = BottomSprites[1];
                OpenText.SetActive(true);
                TimerText.gameObject.SetActive(false);
                Messenger<int>.Broadcast("MSG_OpenRedStateChange", 1);
                break;
            case 2:
                // 计时 
                BGImage.sprite = BGSprites[1];
                BottomImage.sprite = BottomSprites[0];
                OpenText.SetActive(false);
                TimerText.gameObject.SetActive(true);
                // 已领取
                if (nowType == 1)
                {
                    Messenger<int>.Broadcast("MSG_OpenRedStateChange", -1);
                }
                else
                {
                    Messenger<int>.Broadcast("MSG_OpenRedStateChange", 0);
                }
                break;
            case 3:
                // 结束
                BGImage.sprite = BGSprites[1];
                BottomImage.sprite = BottomSprites[2];
                OpenText.SetActive(false);
                TimerText.gameObject.SetActive(false);
                // 已领取
                if (nowType == 1)
                {
                    Messenger<int>.Broadcast("MSG_OpenRedStateChange", -1);
                }
                else
                {
                    Messenger<int>.Broadcast("MSG_OpenRedStateChange", 0);
                }

                break;
        }

        // nowType is updated after the broadcast so the cases above can see the previous state.
        this.nowType = type;
    }
}
