/*
 * A countdown card for a turntable or cash-out opportunity. Its state is kept in PlayerPrefs as
 * JSON: a dictionary from item ID to ItemData under the key MyTaskOpportunityItem. InitItem
 * assigns an ID, saves the data and registers a timer. Each timer tick updates the text and
 * progress and re-saves whenever the remaining whole seconds are a multiple of five. DestroyItem
 * runs when time runs out or a turntable card is clicked. It notifies GameMgr, removes the saved
 * entry, cancels the timer and destroys the object.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityTimer;

public class MyTaskOpportunityItem : MonoBehaviour
{
    public struct ItemData
    {
        /// <summary>
        /// Remaining seconds, updated on each timer tick.
        /// </summary>
        public int lastTimer;
        
        // 1 转盘
        // 2 提现
        public int type;
        
        public float reward;
    }

    public Image Progress;
    public Text TimerText;
    
    private int myID;
    private Timer _timer;
    
    private ItemData data;
    
    /// <summary>
    /// Next ID to hand out, shared by all items; -1 means it has not yet been read from storage.
    /// </summary>
    private static int idIndex = -1;

    public Text ButtonText;

    public void InitItem(ItemData data, int id = -100)
    {
        // On first use, IDs continue after the largest saved key. For example, saved keys {2, 5}
        // give 6 to the first new item.
        if (idIndex == -1)
        {
            idIndex = GetMaxIndex() + 1;
        }
        // -100 means a new item; any other id reuses that saved entry and overwrites it.
        if (id == -100)
        {
            myID = idIndex++;
        }
        else
        {
            myID = id;
        }
        
        this.data = data;

        SaveItem();

        int time = this.data.lastTimer;

        _timer = Timer.Register(this.data.lastTimer, DestroyItem, f =>
        {
            // f is the elapsed time in seconds and CeilToInt rounds the remainder up. For example,
            // 60 with 12.3 elapsed shows 48.
            this.data.lastTimer = Mathf.CeilToInt(time - f);
            if (this.data.type == 1)
            {
                TimerText.text = string.Format("本次提现即将失效，剩余<color=red>{0}</color>",
                    Utils.IntToTime(this.data.lastTimer));
                ButtonText.text = "抽取现金";
            }
            if (this.data.type == 2)
            {
                TimerText.text = string.Format("可以提现{0}元，剩余<color=red>{1}</color>", this.data.reward,
                    Utils.IntToTime(this.data.lastTimer));
                ButtonText.text = "立即提现";
            }
            Progress.fillAmount = (float) this.data.lastTimer / time;
            // This runs every tick, so the same multiple of 5 may be saved on several frames in a
            // row.
            if (this.data.lastTimer % 5 == 0)
            {
                SaveItem();
            }
        });
    }

    private void DeleteItem()
    {
        var lastDic = GetLastDic();
        
        if (lastDic.ContainsKey(myID))
        {
            lastDic.Remove(myID);
            PlayerPrefs.SetString("MyTaskOpportunityItem", JsonConvert.SerializeObject(lastDic));
        }
        else
        {
            Debug.LogError("找不到 ID： " + myID + " 的储存对象");
        }
    }

    private void SaveItem()
    {
        var lastDic = GetLastDic();

        if (lastDic.ContainsKey(myID))
        {
            lastDic[myID] = data;
        }
        else
        {
            lastDic.Add(myID, data);
        }
        PlayerPrefs.SetString("MyTaskOpportunityItem", JsonConvert.SerializeObject(lastDic));
    }

    private int GetMaxIndex()
    {
        var lastDic = GetLastDic();
        if (lastDic.Count > 0)
        {
            List<int> v = lastDic.Keys.ToList();
            v.Sort();
            // The last of the sorted keys is the largest ID.
            return v.Last();
        }
        else
        {
            return 0;
        }
    }

    public static Dictionary<int, ItemData> GetLastDic()
    {
        var lastStr = PlayerPrefs.GetString("MyTaskOpportunityItem");
        if (string.IsNullOrEmpty(lastStr))
        {
            return new Dictionary<int, ItemData>();
        }
        else
        {
            return JsonConvert.DeserializeObject<Dictionary<int, ItemData>>(lastStr);
        }
    }

    public void DestroyItem()
    {
        GameMgr.Inst.PassTurntable();
        DeleteItem();
        if (_timer != null)
        {
            _timer.Cancel();
            _timer = null;
        }
        Destroy(gameObject);
    }

    public void Onclick()
    {
        // Cash-out cards only show a toast. Turntable cards open the turntable with the remaining
        // seconds, then remove themselves.
        if (data.type == 2)
        {
            Utils.ShowAndroidToast("余额不足");
        }
        else
        {
            TurntablePage.Inst.OpenPanel(this.data.lastTimer);
            DestroyItem();
        }
    }
}
