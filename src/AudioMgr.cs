/*
 * Downloads and caches question audio per level, keeping a small prefetch buffer ahead of the
 * player. LoadMusic moves the level's clip from audioClipDic into QuestionAudioSource. If the clip
 * is not cached yet, it starts a download and a coroutine that waits for the clip to appear.
 * DownMusic fetches the level's play_url over HTTP and retries failures. After each success it
 * calls CheckLoadMusic to fetch one more level, so downloads chain until the cache holds five
 * clips. loadingLevel keeps a level from being requested twice at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.SimpleAudioLibrary;
using BestHTTP;
using DG.Tweening;
using Script.Mgr;
using UnityEngine;
using UnityEngine.Networking;

public class AudioMgr : MonoSingleton<AudioMgr>
{
    public AudioSource QuestionAudioSource;

    Dictionary<int, AudioClip> audioClipDic = new Dictionary<int, AudioClip>();

    private List<int> loadingLevel = new List<int>();

    private Dictionary<int, int> LoadFailDic = new Dictionary<int, int>();

    public bool IsLoadDone = false;

    private AudioClip nowAudioClip = null;

    protected override void Construct()
    {
    }
    
    public void LoadMusic(int level, System.Action loadBack = null)
    {
        IsLoadDone = false;
        // A cache hit also tops up the prefetch buffer. On a miss, the download's success handler
        // does that instead.
        if (audioClipDic.ContainsKey(level))
        {
            AddLevelMusic(level);
            IsLoadDone = true;
            CheckLoadMusic();
            if (loadBack != null)
            {
                loadBack();
            }
        }
        else
        {
            DownMusic(level);
            StartCoroutine(WaitMusicLoading(level, loadBack));
        }
    }

    private IEnumerator WaitMusicLoading(int level, System.Action loadBack)
    {
        // Polls once per frame, with no timeout, until the HTTP callback adds the clip.
        while (!audioClipDic.ContainsKey(level))
        {
            yield return new WaitForEndOfFrame();
        }
        AddLevelMusic(level);
        IsLoadDone = true;
        loadBack?.Invoke();
    }

    private void AddLevelMusic(int level)
    {
        nowAudioClip = audioClipDic[level];
        QuestionAudioSource.clip = nowAudioClip;
        // The clip leaves the cache once assigned, so the cache only holds prefetched levels.
        audioClipDic.Remove(level);
    }

    private void CheckLoadMusic()
    {
        if (audioClipDic.Count < 5)
        {
            var list = audioClipDic.Keys.ToList();
            // Prefetching starts after the first cached key, or after the player's current level
            // when the cache is empty. It scans up to 10 following levels and downloads the first
            // one not cached. For example, an empty cache at level 3 requests 4; keys {7, 8} skip
            // 8 and request 9.
            int nextLevel = list.Count > 0 ? list[0] : UserInfo.GetUserInfo().NowLevel;
            for (int i = 0; i < 10; i++)
            {
                nextLevel++;
                if(!list.Contains(nextLevel))
                {
                    DownMusic(nextLevel);
                    break;
                }
            }
        }
    }
    
    private void DownMusic(int level)
    {
        if (loadingLevel.Contains(level))
        {
            return;
        }
        loadingLevel.Add(level);
        
        DBMgr.MusicTable nowMusicTable = MonoSingleton<DBMgr>.Inst.GetLevelMusicTable(level);
        
        new HTTPRequest(new Uri(HttpHandler.ResServerUrl + nowMusicTable.play_url), HTTPMethods.Get, (originalRequest, response) =>
        {
            // A null response means no connection. The reconnect button resends this same request.
            if (response == null)
            {
                DisconnectionPage.Inst.OpenPanel(() =>
                {
                    originalRequest.Send();
                });
                return;
            }

            // 304 counts as success too. The bytes are decoded as MPEG audio and stored under the
            // level.
            if (response.StatusCode == 200 || response.StatusCode == 304)
            {
                var audioClip = AudioClipManager.Load(response.Data, AudioType.MPEG);

                audioClipDic.Add(level, audioClip);
                
                Debug.Log(String.Format("问题音频加载完成 id {0} 描述 {1}", nowMusicTable.question_id, nowMusicTable.desc));
            }
            else
            {
                if (!LoadFailDic.ContainsKey(level))
                {
                    LoadFailDic.Add(level, 0);
                }
                // Counts start at 0 and grow by one per failure, with an immediate retry each
                // time. The panel therefore appears on the fifth failure (4 > 3). Reconnecting
                // then starts a fresh count.
                if (LoadFailDic[level] > 3)
                {
                    loadingLevel.Remove(level);
                    LoadFailDic.Remove(level);
                    Debug.Log("音乐加载失败，请检查网络");
                    DisconnectionPage.Inst.OpenPanel(() => DownMusic(level));
                    return;
                }
                LoadFailDic[level] += 1;
                loadingLevel.Remove(level);
                DownMusic(level);
                return;
            }
            // Only the success path reaches here: the level is released and the next prefetch is
            // chained.
            loadingLevel.Remove(level);
            CheckLoadMusic();
        }).Send();
    }

    public void PlayMusic()
    {
        QuestionAudioSource.Play();
        QuestionAudioSource.volume = 0.8f;
    }

    public bool IsMusicPlaying()
    {
        return QuestionAudioSource.isPlaying;
    }

    public void PauseMusic()
    {
        QuestionAudioSource.Pause();
    }

    protected override void Release()
    {
    }
}
