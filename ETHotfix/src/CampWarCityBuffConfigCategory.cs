/*
 * Validates each city buff row as the table loads and sorts the valid ids into two sets. Type 1
 * buffs apply to garrisoned cities and to surrounded ones, and type 2 applies only to surrounded
 * cities. Any malformed row or unknown type is logged, left out of both sets and clears
 * IsBattleConfigValid. GetBattleBuffIds then picks one set by the isSurrounded flag.
 */
using System;
using System.Collections.Generic;

namespace ETHotfix
{
    [ETModel.Config(-1073739520)]
    public class CampWarCityBuffConfigCategory : ETModel.ACategory<CampWarCityBuffConfig>
    {
        public static CampWarCityBuffConfigCategory Instance;

        /// <summary>
        /// These start as empty arrays, so GetBattleBuffIds returns an empty array rather than null
        /// before loading.
        /// </summary>
        int[] m_GarrisonBuffIds = Array.Empty<int>();
        int[] m_SurroundedBuffIds = Array.Empty<int>();
        public bool IsBattleConfigValid { get; private set; }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            var garrisonBuffIds = new List<int>();
            var surroundedBuffIds = new List<int>();
            // The flag is reset to true on each load and stays true only if no row fails
            // validation or has an unknown type.
            IsBattleConfigValid = true;
            foreach (var config in dict.Values)
            {
                if (!IsValidBattleConfig(config))
                {
                    IsBattleConfigValid = false;
                    ETModel.Log.Error($"余烬纷争城池状态配置异常: {config.Id}");
                    continue;
                }

                switch (config.BuffType)
                {
                    case 1:
                        garrisonBuffIds.Add(config.Id);
                        surroundedBuffIds.Add(config.Id);
                        break;
                    case 2:
                        surroundedBuffIds.Add(config.Id);
                        break;
                    // A row with an unknown BuffType goes into neither list.
                    default:
                        IsBattleConfigValid = false;
                        ETModel.Log.Error($"余烬纷争城池状态类型异常: {config.Id}, type={config.BuffType}");
                        break;
                }
            }

            m_GarrisonBuffIds = garrisonBuffIds.ToArray();
            m_SurroundedBuffIds = surroundedBuffIds.ToArray();
        }

        public int[] GetBattleBuffIds(bool isSurrounded)
        {
            return isSurrounded ? m_SurroundedBuffIds : m_GarrisonBuffIds;
        }

        /// <summary>
        /// A row is valid only when TargetType is 1 or 2, AttrKeys and AttrValues are both non-null
        /// with the same nonzero length, and no key is null or empty. For example, keys ["A", ""]
        /// fail the check.
        /// </summary>
        static bool IsValidBattleConfig(CampWarCityBuffConfig config)
        {
            if ((config.TargetType != 1 &&
                 config.TargetType != 2) ||
                config.AttrKeys == null || config.AttrValues == null ||
                config.AttrKeys.Length == 0 || config.AttrKeys.Length != config.AttrValues.Length)
            {
                return false;
            }

            foreach (var attrKey in config.AttrKeys)
            {
                if (string.IsNullOrEmpty(attrKey))
                {
                    return false;
                }
            }

            return true;
        }

        public override Type ConfigType => typeof(CampWarCityBuffConfig);
        public override string ConfigFile => "CampWar/CampWarCityBuffConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}
