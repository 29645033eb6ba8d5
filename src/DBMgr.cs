/*
 * Holds the question-audio table and a random-user list, both parsed from JSON text assets when
 * the singleton is constructed. Other code reads a level's question row through GetLevelMusicTable
 * and a random user through GetRandomUser.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class DBMgr : MonoSingleton<DBMgr>
{
    private List<MusicTable> musicTables;

    private List<RandomUser> randomUsers;

    public TextAsset MusicTablesJson;
    public TextAsset RandomUsersJson;
    protected override void Construct()
    {
        InitDB();
    }

    void Start()
    {
        
    }

    #region 音乐数据库以及数据存储的方法
    
    //音频数据库
    public void InitDB()
    {
        musicTables = JsonConvert.DeserializeObject<List<MusicTable>>(MusicTablesJson.text);
        randomUsers = JsonConvert.DeserializeObject<List<RandomUser>>(RandomUsersJson.text);
    }

    public RandomUser GetRandomUser()
    {
        // The int overload of Random.Range excludes the upper bound, so indexes 0 to Count - 1 can
        // be returned.
        return randomUsers[Random.Range(0, randomUsers.Count)];
    }
    

    #endregion
    
    protected override void Release()
    {
    }

    public MusicTable GetLevelMusicTable(int level)
    {
        // Levels wrap around the table. For example, with 50 rows, level 53 uses row 3.
        return musicTables[level % musicTables.Count];
    }

    public class RandomUser
    {
        public int user_id { get; set; }

        public string user_name { get; set; }

        public string head_image_url { get; set; }
    }

    public class MusicTable
    {
        public int question_id { get; set; }

        /// <summary>
        /// 备注（注明问题内容类型）
        /// </summary>
        public string desc { get; set; }
        public string content_type { get; set; }
        public string play_url { get; set; }
        public string answer { get; set; }

        public string error_answer { get; set; }

        public int answerId { get; set; }
    }
}
