/*
 * Runs start-up and the question loop. Start opens the splash page and chains server calls:
 * config, then a tourist registration when no token is stored, then sign-in data; their callbacks
 * fill shared static stores such as UserInfo and ConfigInfo and broadcast messages. EnterGame
 * proceeds only after both the data flag and the splash flag are set, whichever comes last. Each
 * question loads its music, puts one right and one wrong answer on the buttons and submits a right
 * pick to the server; a level-update message reloads the question, and a coroutine spawns a bullet
 * item every four seconds.
 */
using System.Collections;
using Newtonsoft.Json.Linq;
using Script;
using Script.Mgr;
using UnityEngine;

/// <summary>
/// 游戏流程：配置、登录、数据初始化，进入答题，出题与答题，弹幕
/// </summary>
public class GameMgr : MonoSingleton<GameMgr>
{
    /// <summary>
    /// Indexed from 0, while the table's answerId counts from 1.
    /// </summary>
    public AnswerItem[] AnswerItems;
    public BulletItem BulletItem;
    public Transform BulletRoot;

    /// <summary>
    /// Set by its own asynchronous path; EnterGame needs both this and isSplashOver.
    /// </summary>
    private bool isDataInit;
    private bool isSplashOver;
    private DBMgr.MusicTable nowMusicTable;

    protected override void Construct()
    {
        Messenger.AddListener(Constant.MSG_SplashPlayerOver, () =>
        {
            isSplashOver = true;
            EnterGame();
        });
        // A level-update message reloads the question for whatever NowLevel is at that moment.
        Messenger.AddListener(Constant.MSG_UpdateLevel, LoadQuestion);
    }

    protected override void Release()
    {
    }

    private void Start()
    {
        SplashPage.Inst.OpenPanel();
        HttpHandler.InitCfg((config) =>
        {
            ConfigInfo.SetConfig(config);
            // With advertising off the splash counts as over at once, so entry waits only for
            // data; with it on, entry also waits for MSG_SplashPlayerOver.
            isSplashOver = !ConfigInfo.Advertising;
            Messenger.Broadcast(Constant.MSG_ConfigInitOver);
            // With no stored token the returned tourist user is stored first, so InitData runs
            // with a token either way.
            if (string.IsNullOrEmpty(UserInfo.GetUserInfo().Token))
            {
                HttpHandler.DoRegisterTourist((user) =>
                {
                    SetUserInfo(user);
                    InitData();
                });
            }
            else
            {
                InitData();
            }
        });
    }

    /// <summary>
    /// 服务器返回的用户信息存入UserInfo
    /// </summary>
    public static void SetUserInfo(JToken user)
    {
        var info = UserInfo.GetUserInfo();
        info.ID = user.Value<int>("id");
        info.Token = user.Value<string>("token");
        info.SurplusMoney = user.Value<int>("point");
        info.NowLevel = user.Value<int>("level");
        info.CorrectAnswer = user.Value<int>("correctAnswer");
        info.ContinuousCorrectAnswer = user.Value<int>("continuousCorrectAnswer");
        info.NickName = user.Value<string>("nickName");
        info.HeadImgUrl = user.Value<string>("headImgUrl");
        info.InviteCode = user.Value<string>("inviteCode");
        // todayPoint is kept as text, unlike point, which is read as a number.
        info.TodayPoint = user.Value<string>("todayPoint");
        info.BindWechat = user.Value<bool>("bindWechat");
        info.BindMobile = user.Value<bool>("bindMobile");
        info.IsValid = user.Value<bool>("isValid");
    }

    private void InitData()
    {
        // Sign-in data comes first; tasks, red packets and the head image are then requested
        // without waiting, and entry is tried at once.
        HttpHandler.GetEarnPointInfo((sign) =>
        {
            SignInfo.SetSignInfo(sign);
            Messenger.Broadcast(Constant.MSG_DataInitOver);
            HttpHandler.GetTaskList((tasks) => Messenger<JToken>.Broadcast(Constant.MSG_TaskListInitOver, tasks));
            HttpHandler.RedPacketList((reds) => OpenRedPage.Inst.InitRedItem(reds.ToObject<JArray>()));
            LoadHeadImage();
            isDataInit = true;
            EnterGame();
        });
    }

    public void LoadHeadImage()
    {
        // With no head image address nothing is requested and MSG_HeadImageLoaded is never sent.
        if (string.IsNullOrEmpty(UserInfo.GetUserInfo().HeadImgUrl))
        {
            return;
        }

        HttpHandler.RequestTexture(UserInfo.GetUserInfo().HeadImgUrl, (texture) =>
        {
            UserInfo.GetUserInfo().UserHeadImage = texture;
            Messenger.Broadcast(Constant.MSG_HeadImageLoaded);
        });
    }

    /// <summary>
    /// 数据初始化完成且开屏结束后：新手红包，签到，答题界面
    /// </summary>
    private void EnterGame()
    {
        // Returns until both flags are true, so whichever callback arrives second carries on.
        if (!isDataInit || !isSplashOver)
        {
            return;
        }

        SplashPage.Inst.ClosePanel();
        // Each page's close callback opens the next; closing the sign page selects bottom tab 1
        // and starts questions and bullets.
        NoviceRedPage.Inst.OpenPanel(() =>
        {
            SignPage.Inst.OpenPanel(() =>
            {
                BottomPage.Inst.ChangeMainPage(1);
                FirstAnswerPage.Inst.OpenPanel();
                LoadQuestion();
                StartCoroutine(CreateBullets());
            });
        });
    }

    private void LoadQuestion()
    {
        int level = UserInfo.GetUserInfo().NowLevel;
        nowMusicTable = DBMgr.Inst.GetLevelMusicTable(level);
        LoadingPage.Inst.OpenPanel();
        AudioMgr.Inst.LoadMusic(level, () =>
        {
            LoadingPage.Inst.ClosePanel();
            for (int i = 0; i < AnswerItems.Length; i++)
            {
                // With answerId 2, button 0 shows error_answer and button 1 shows answer.
                var answer = i + 1 == nowMusicTable.answerId ? nowMusicTable.answer : nowMusicTable.error_answer;
                AnswerItems[i].SetAnswer(answer, AnswerOnclick);
            }

            // Music starts only while bottom tab 1 is selected.
            if (BottomPage.Inst.BottomSelect == 1)
            {
                AudioMgr.Inst.PlayMusic();
            }
        });
    }

    private void AnswerOnclick(string answer, AnswerItem item)
    {
        var questionId = nowMusicTable.question_id.ToString();
        // A wrong pick shows background 3 and the lose panel with no server call; a right one
        // shows background 2 and submits.
        if (answer != nowMusicTable.answer)
        {
            item.SetBG(3);
            AnswerResultPage.Inst.OpenLosePanel(answer, questionId);
            return;
        }

        item.SetBG(2);
        HttpHandler.SubmitQuestion(questionId, answer, (token) =>
        {
            var info = UserInfo.GetUserInfo();
            info.SurplusMoney = token.Value<int>("point");
            info.CorrectAnswer = token.Value<int>("correctAnswer");
            info.ContinuousCorrectAnswer = token.Value<int>("continuousCorrectAnswer");
            info.NowLevel = token.Value<int>("level");
            AnswerResultPage.Inst.OpenWinPanel(token.Value<string>("rewardPoint"), token.Value<bool>("isDouble"), token.Value<string>("doublePointSecret"));
            // The withdrawal page opens only when the server's correct count equals exactly 5.
            if (info.CorrectAnswer == 5)
            {
                NoviceWithdrawalPage.Inst.OpenPanel();
            }
        });
    }

    /// <summary>
    /// 弹幕：随机用户的提现信息
    /// </summary>
    private IEnumerator CreateBullets()
    {
        while (true)
        {
            var user = DBMgr.Inst.GetRandomUser();
            // Random.Range with ints excludes the upper bound, so the index runs from 0 to Count −
            // 1.
            var money = ConfigInfo.WithdrawCountList[Random.Range(0, ConfigInfo.WithdrawCountList.Count)];
            HttpHandler.RequestTexture(HttpHandler.ResServerUrl + user.head_image_url, (texture) =>
            {
                Instantiate(BulletItem, BulletRoot).InitItem(texture, string.Format("{0} 成功提现{1}元", user.user_name, money));
            });
            // The next bullet is scheduled four seconds later whether or not this image has
            // arrived, so bullets appear in download order.
            yield return new WaitForSeconds(4f);
        }
    }

    /// <summary>
    /// 提现机会结束（使用或过期）
    /// </summary>
    public void PassTurntable()
    {
        // Only reports the analytics event "turntable_pass".
        SDKMgr.Inst.UpdateUMengEvent("turntable_pass");
    }
}
