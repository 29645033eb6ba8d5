/*
 * Scrolling comment row. InitItem sets the avatar and text, places the item at x = 600, tweens it
 * linearly to x = -600 over 14 seconds, then destroys its GameObject.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BulletItem : MonoBehaviour
{
    public Text Text;
    public RawImage HeadImage;
    
    public void InitItem(Texture2D headImage, string text)
    {
        Text.text = text;
        HeadImage.texture = headImage;
        RectTransform rect = transform as RectTransform;
        rect.anchoredPosition = new Vector2(600, 0);
        rect.DOAnchorPosX(-600, 14).SetEase(Ease.Linear).OnComplete(DestroyItem);
        
    }

    public void DestroyItem()
    {
        Destroy(gameObject);
    }
}
