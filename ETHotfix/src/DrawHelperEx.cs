/*
 * Builds hero id pools from the unit configs and answers the cost and validity questions for a
 * draw. Awake goes through every unit config once and sorts each one into flat pools by quality,
 * into per-race pools and into light/dark or common pools, with a guard-only copy of each. The
 * pools are read through public getters and are replaced whenever Awake runs again. GetTokenId and
 * GetNeedToken give the item and amount a draw costs, and CheckDraw uses them, together with the
 * hero bag limit, to return an error key or null.
 */
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    public partial class DrawHelper: SingleComponent<DrawHelper>
    {
        #region 常规招募配置库
        /// <summary>
        /// 英雄配置库（品质 -> 英雄ID）
        /// </summary>
        public Dictionary<int, List<int>> Configs { get; private set; }

        /// <summary>
        /// 只包含守卫类型的配置库
        /// </summary>
        public Dictionary<int, List<int>> GuardConfigs { get; private set; }

        /// <summary>
        /// 光暗配置库 
        /// </summary>
        public Dictionary<int, List<int>> DimmingConfigs { get; private set; }

        /// <summary>
        /// 光暗配置库，只包含守卫类型
        /// </summary>
        public Dictionary<int, List<int>> GuardDimmingConfigs { get; private set; }
        
        /// <summary>
        /// 普通非光暗的配置
        /// </summary>
        public Dictionary<int, List<int>> CommonConfigs { get; private set; }
        
        /// <summary>
        /// 普通非光暗的守卫配置
        /// </summary>
        public Dictionary<int, List<int>> GuardCommonConfigs { get; private set; }


        /// <summary>
        /// 阵营是种族独立抽 category2内容
        /// </summary>
        public Dictionary<int, Dictionary<int, List<int>>> RaceConfigs { get; private set; }
        /// <summary>
        /// 阵营是种族独立抽 category2内容（守卫）
        /// </summary>
        public Dictionary<int, Dictionary<int, List<int>>> RaceGuardConfigs { get; private set; }

        /// <summary>
        /// 初始化所有配置
        /// </summary>
        public void Awake()
        {
            // All eight pools get new dictionaries on each Awake, so a second call rebuilds them
            // from the current configs rather than adding duplicate ids to the old lists.
            Configs = new Dictionary<int, List<int>>();
            GuardConfigs = new Dictionary<int, List<int>>();
            DimmingConfigs = new Dictionary<int, List<int>>();
            GuardDimmingConfigs = new Dictionary<int, List<int>>();
            CommonConfigs = new Dictionary<int, List<int>>();
            GuardCommonConfigs = new Dictionary<int, List<int>>();
            RaceConfigs = new Dictionary<int, Dictionary<int, List<int>>>();
            RaceGuardConfigs = new Dictionary<int, Dictionary<int, List<int>>>();
            
            foreach (UnitConfig config in UnitConfigCategory.Instance.Values)
            {
                // Disabled units, summons, other-world units and non-heroes are left out, so no
                // pool here can contain them.
                if (config.Disable)
                {
                    continue;
                }
                
                if (config.IsSummon)
                {
                    continue;
                }

                // 角色不能是异世界
                if (config.UnitRace == UnitRace.OtherWorld)
                {
                    continue;
                }

                // 不是英雄的肯定是活动系列的召唤出来的，不能被海选抽到
                if (!config.IsHero)
                {
                    continue;
                }
                
                // The race enum value becomes the outer key of RaceConfigs and RaceGuardConfigs,
                // and quality is the inner key, as it is in the flat pools.
                int race = (int)config.UnitRace;
                int quality = config.Quality;
                
                // Add here is a list-valued dictionary extension that appends the id under its
                // quality.
                Configs.Add(quality, config.Id);

                // A race's inner dictionary is only created the first time a unit of that race
                // passes the filters, so a race with no eligible units has no entry at all.
                Dictionary<int, List<int>> racePool = null;
                if (!RaceConfigs.TryGetValue(race, out racePool))
                {
                    racePool = new Dictionary<int, List<int>>();
                    RaceConfigs[race] = racePool;
                }
                racePool.Add(quality, config.Id);
                        
                // 光暗
                if (config.UnitRace == UnitRace.Darkin || config.UnitRace == UnitRace.Demigod)
                {
                    DimmingConfigs.Add(quality, config.Id);
                }
                else if (config.UnitRace != UnitRace.OtherWorld)
                {
                    CommonConfigs.Add(quality, config.Id);
                }

                // 守卫才有效
                if(config.UnitType == UnitType.Guard)
                {
                    // A guard unit is added to the guard pools as well as to the general pools
                    // above, so each guard pool is a subset of its general counterpart.
                    GuardConfigs.Add(quality, config.Id);
                    
                    Dictionary<int, List<int>> raceGuardPool = null;
                    if (!RaceGuardConfigs.TryGetValue(race, out raceGuardPool))
                    {
                        raceGuardPool = new Dictionary<int, List<int>>();
                        RaceGuardConfigs[race] = raceGuardPool;
                    }
                    raceGuardPool.Add(quality, config.Id);
                    
                    // 光暗
                    if (config.UnitRace == UnitRace.Darkin || config.UnitRace == UnitRace.Demigod)
                    {
                        GuardDimmingConfigs.Add(quality, config.Id);
                    }
                    else if (config.UnitRace != UnitRace.OtherWorld)
                    {
                        GuardCommonConfigs.Add(quality, config.Id);
                    }
                }
            }
        }
        #endregion
        
        #region 招募令获取与消耗
        /// <summary>
        /// 根据调用接口类型获取扣除物品
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public int GetTokenId(DrawType type)
        {
            // Draw types with no case of their own, such as Score and Theme, fall through to the
            // default token item.
            switch (type)
            {
                case DrawType.Normal:
                    return 1071;
                case DrawType.Race:
                    return 1203;
                case DrawType.Friend:
                    return 1038;
                default:
                    return 1201;
            }
        }

        /// <summary>
        /// 根据调用接口类型获取招募次数对应抽卡次数
        /// </summary>
        /// <param name="type"></param>
        /// <param name="times"></param>
        /// <returns></returns>
        public int GetNeedToken(DrawType type, int times)
        {
            if (type == DrawType.Friend)
            {
                // A friend draw costs 100 points per draw, and every other draw type costs one
                // token per draw.
                return times * 100;
            }
            return times;
        }   
        #endregion
        
        #region 检查一次抽卡接口是否合法
        /// <summary>
        /// 检测数据是否合法
        /// </summary>
        /// <param name="role"></param>
        /// <param name="num"></param>
        /// <param name="drawType"></param>
        /// <returns></returns>
        public string CheckDraw(Role role, int num, DrawType drawType)
        {
            // Single draws are always allowed; a multi draw is 5 for race draws and 10 for every
            // other type.
            if (num !=1 && num != (drawType == DrawType.Race ? 5 : 10))
            {
                // A Race draw of 10 or a Normal draw of 5 is rejected here, because the allowed
                // multi-draw size depends on the type.
                return "Data_Error";
            }

            // 如果招募人员超过限制
            var heroCount = role.UnitContainer.GetHeroCount();
            // Only the current hero count is compared with the limit: a bag one short of the limit
            // passes, even for a ten-draw.
            if (heroCount >= role.GetHeroBagLimit())
            {
                return "Unit_HeroBagFull";
            }
            
            // 检测招募令是否不足
            int tokenId = GetTokenId(drawType);
            // With Friend, a ten-draw needs 1000 of its token item, and a Normal ten-draw needs 10
            // of its token item.
            if (role.GetItemNum(tokenId) < GetNeedToken(drawType, num))
            {
                return "NotEnough_Item";
            }           

            // null means the draw is allowed, and any other value is an error key.
            return null;
        }
        #endregion
        
        public int GetRaceDrawAccuCost(int race)
        {
            // Light/dark races cost twice as much as other races, 2000 against 1000.
            if (CollectionUtil.Instance.IsDimmingRace(race))
            {
                return 2000;
            }
            return 1000;
        }
        
        public int[] GetRaceDrawAccuProp(int race)
        {
            if (CollectionUtil.Instance.IsDimmingRace(race))
            {
                // RaceDrawAccu rolls an index from this array. A roll of index 1 is logged as an
                // unconfigured item and gives -1, and any other index goes on to pick an orange
                // card from the race pool.
                return CommonConfig.RaceDrawAccuDimmingProp;
            }
            else
            {
                return CommonConfig.RaceDrawAccuProp;
            }
        }
    }
}
