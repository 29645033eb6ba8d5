/*
 * Numbers the placement scene an ad is shown in. 0 is a custom scene, 1 to 6 are main-screen coin
 * rewards such as chests, props and gifts, and 7 to 11 are in-game rewards such as start bonus,
 * shorter wait, more chances and clear rewards. Every member has an explicit value, so its
 * position in the list does not change its number.
 */
namespace FenvaDex.Union
{
    public enum ABURitSceneType
    {
        /**
    * 自定义场景
    */
        BURitSceneType_custom = 0,

        //金币场景 start
        /**
         * 主界面宝箱奖励
         */
        ABURitSceneType_home_open_bonus = 1,

        /**
         * 主界面直接领取(SVIP)
         */
        ABURitSceneType_home_svip_bonus = 2,

        /**
         * 主界面道具礼包领取
         */
        ABURitSceneType_home_get_props = 3,

        /**
         * 主界面道具试玩
         */
        ABURitSceneType_home_try_props = 4,

        /**
         * 主界面直接领取(非SVIP)
         */
        ABURitSceneType_home_get_bonus = 5,

        /**
         * 主界面获取赠礼
         */
        ABURitSceneType_home_gift_bonus = 6,
        //金币场景 end

        //游戏场景 start
        /**
         * 游戏开始后奖励
         */
        ABURitSceneType_game_start_bonus = 7,

        /**
         * 缩短等待
         */
        ABURitSceneType_game_reduce_waiting = 8,

        /**
         * 更多机会
         */
        ABURitSceneType_game_more_opportunities = 9,

        /**
         * 通关奖励
         */
        ABURitSceneType_game_finish_rewards = 10,

        /**
         * 获取赠礼
         */
        ABURitSceneType_game_gift_bonus = 11
        //游戏场景 end
    }
}
