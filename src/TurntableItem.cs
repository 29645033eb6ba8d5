/*
 * One segment of the turntable. InitData stores the reward type, value and title, writes the label
 * and resets the background to the first sprite. SetBg switches the background by index.
 */
using UnityEngine;
using UnityEngine.UI;

public class TurntableItem : MonoBehaviour
{
    public Text ContentText;

    public Image BgImage;
    
    public Sprite[] BgSprites;

    private int rewardType;
    private int rewardValue;
    private string title;

    // 1 红包
    // 2 提现机会
    public void InitData(int rewardType, int rewardValue, string title)
    {
        this.rewardType = rewardType;
        this.rewardValue = rewardValue;
        this.title = title;

        // Type 1 shows the title with the value on a second line, except the cash-gift title,
        // which has its own two-line label. Type 2 shows the value in yuan, or "???" when it is 0;
        // for example, 5 gives "5元". Other types leave the text unchanged.
        if (rewardType == 1)
        {
            if (title == "现金礼包")
            {
                ContentText.text = "现金\n礼包";
            }
            else
            {
                ContentText.text = title + "\n<color=red>" + rewardValue + "</color>";
            }
        }
        else if(rewardType == 2)
        {
            ContentText.text = title + "\n<color=red>" + (rewardValue == 0 ? "???" : (rewardValue + "元")) + "</color>";
        }
        
        SetBg(0);
    }

    public void SetBg(int index)
    {
        BgImage.sprite = BgSprites[index];
    }
}
