/*
 * One answer button in the quiz. SetAnswer shows the text, stores a click callback that receives
 * the answer string and this item, and resets the button to state 1. SetBG switches the background
 * sprite and whether the button is clickable.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnswerItem : MonoBehaviour
{
    public Sprite[] AnswerImage;
    
    public string answer;
    
    public Text AnswerText;
    
    private Image selfImage;
    private Button _button;

    private System.Action<string ,AnswerItem> onclickAction;

    private void Awake()
    {
        selfImage = GetComponent<Image>();
        _button = GetComponent<Button>();
    }

    // answer 答案
    // type
    // 1 普通可点击物体
    // 2 回答正确物体
    // 3 未回答/回答错误物体
    public void SetAnswer(string answer, System.Action<string ,AnswerItem> onclickAction)
    {
        this.answer = answer;
        AnswerText.text = answer;
        this.onclickAction = onclickAction;
        SetBG(1);
    }

    public void AnswerOnclick()
    {
        onclickAction?.Invoke(answer, this);
    }

    /// <summary>
    /// State i maps to AnswerImage[i - 1], so the array needs at least three sprites for states
    /// 1–3. Only state 3 disables the button; for example, SetBG(2) shows the second sprite and
    /// keeps the button clickable.
    /// </summary>
    public void SetBG(int i)
    {
        if (i == 3)
        {
            _button.interactable = false;
        }
        else
        {
            _button.interactable = true;
        }
        selfImage.sprite = AnswerImage[i - 1];
    }
}
