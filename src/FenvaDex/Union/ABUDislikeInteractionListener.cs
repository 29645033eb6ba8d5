/*
 * Reports the outcome of the dislike choice: an option picked, with its position and reason, a
 * cancel, or a refusal.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FenvaDex.Union
{
    public interface ABUDislikeInteractionListener
    {
        //dislike选择按钮所对应的点击回调，position代表点击的选项，reason代表dislike的reason
        void OnSelected(int position, string reason);

        //取消展示
        void OnCancel();

        //广告实例调用了refuse方法
        void OnRefuse();
    }
}
