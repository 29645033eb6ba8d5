/*
 * Player profile held as a lazily created singleton and stored as JSON in PlayerPrefs under
 * "UserInfo". GetUserInfo loads it on first use, and every property setter rewrites the whole
 * object so that each change is stored at once.
 */
using Newtonsoft.Json;

using UnityEngine;

public class UserInfo
{
    /// <summary>
    /// Only this instance is ever saved, because SaveUserInfo serializes Inst and not the object it
    /// is called on.
    /// </summary>
    private static UserInfo Inst;

    public static UserInfo GetUserInfo()
    {
        if (Inst == null)
        {
            var savedJson = PlayerPrefs.GetString("UserInfo", "");

            // With nothing stored, a fresh default profile is used, and it is not written until
            // some property is set.
            if (!string.IsNullOrEmpty(savedJson))
            {
                // Json.NET fills the object through the public setters, each of which calls
                // SaveUserInfo. Inst is still null at that point, so those calls return early
                // instead of saving a half-built profile.
                Inst = JsonConvert.DeserializeObject<UserInfo>(savedJson);
            }
            else
            {
                Inst = new UserInfo();
            }
        }

        return Inst;
    }

    private int _id;
    /// <summary>
    /// 用户ID
    /// </summary>
    public int ID
    {
        set { _id = value; SaveUserInfo(); }
        get { return _id; }
    }

    /// <summary>
    /// 头像
    /// </summary>
    [JsonIgnore]
    public Texture2D UserHeadImage;

    private string _headImgUrl;

    public string HeadImgUrl
    {
        set { _headImgUrl = value; SaveUserInfo(); }
        get { return _headImgUrl; }
    }

    private string _inviteCode;

    /// <summary>
    /// 邀请码
    /// </summary>
    public string InviteCode
    {
        set { _inviteCode = value; SaveUserInfo(); }
        get { return _inviteCode; }
    }

    private string _todayPoint;

    /// <summary>
    /// 今日获得NFT
    /// </summary>
    public string TodayPoint
    {
        set { _todayPoint = value; SaveUserInfo(); }
        get { return _todayPoint; }
    }

    private int _surplusMoney;

    /// <summary>
    /// 剩余金币
    /// </summary>
    public int SurplusMoney
    {
        // TaskPage and TurntablePage assign this from server replies, and TaskItem.UpdateReward
        // switches between yuan and coin display at 800000.
        set { _surplusMoney = value; SaveUserInfo(); }
        get { return _surplusMoney; }
    }

    private int _nowLevel;
    /// <summary>
    /// 当前等级
    /// </summary>
    public int NowLevel
    {
        set { _nowLevel = value; SaveUserInfo(); }
        get { return _nowLevel; }
    }

    private bool _isValid;

    /// <summary>
    /// 是否有效
    /// </summary>
    public bool IsValid
    {
        set { _isValid = value; SaveUserInfo(); }
        get { return _isValid; }
    }

    private bool _bindMobile;
    /// <summary>
    /// 手机绑定
    /// </summary>
    public bool BindMobile
    {
        set { _bindMobile = value; SaveUserInfo(); }
        get { return _bindMobile; }
    }

    private bool _bindWechat;
    /// <summary>
    /// 微信绑定
    /// </summary>
    public bool BindWechat
    {
        set { _bindWechat = value; SaveUserInfo(); }
        get { return _bindWechat; }
    }



    private string _nickName;
    /// <summary>
    /// 昵称
    /// </summary>
    public string NickName
    {
        set { _nickName = value; SaveUserInfo(); }
        get { return _nickName; }
    }

    private int _continuousCorrectAnswer;
    /// <summary>
    /// 连续答对
    /// </summary>
    public int ContinuousCorrectAnswer
    {
        set { _continuousCorrectAnswer = value; SaveUserInfo(); }
        get { return _continuousCorrectAnswer; }
    }

    private int _correctAnswer;
    /// <summary>
    /// 累计答对金币
    /// </summary>
    public int CorrectAnswer
    {
        // TaskPage reads this as every task's progress, and TurntablePage uses it to count the
        // questions left to the next multiple of 20.
        set { _correctAnswer = value; SaveUserInfo(); }
        get { return _correctAnswer; }
    }

    private string _token;

    /// <summary>
    /// 用户登陆Token
    /// </summary>
    public string Token
    {
        set { _token = value; SaveUserInfo(); }
        get { return _token; }
    }

    public void SaveUserInfo()
    {
        if (Inst == null)
        {
            return;
        }

        // Each change rewrites the full JSON, so setting several properties in a row serializes
        // once per property.
        var saveJson = JsonConvert.SerializeObject(Inst);

        PlayerPrefs.SetString("UserInfo", saveJson);
    }
}
