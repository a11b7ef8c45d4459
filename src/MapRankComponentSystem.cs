/*
 * Keeps a per-map damage leaderboard. UpdateRank merges the incoming reports into RankList by ID,
 * then Sort builds the top-three names from a copy ordered by damage. The result is compared with
 * LastInfoListProto, and only when names or places differ is it stored and sent as G2C_RankNotify
 * to every player in the map. Awake and Destroy only log.
 */
namespace ET.Server
{
    [FriendOf(typeof (MapRankComponent))]
    [FriendOf(typeof (Map))]
    public static class MapRankComponentSystem
    {
        public class MapRankComponentAwakeSystem : AwakeSystem<MapRankComponent>
        {
            protected override void Awake(MapRankComponent self)
            {
                Log.Info("创建场景贡献榜组件");
            }
        }

        public class MapRankComponentDestroySystem : DestroySystem<MapRankComponent>
        {
            protected override void Destroy(MapRankComponent self)
            {
                Log.Debug("销毁场景贡献榜组件");
            }
        }

        /// <summary>
        /// 每秒更新伤害统计数据
        /// </summary>
        /// <param name="dataList"></param>
        /// <param name="map"></param>
        public static void UpdateRank(this MapRankComponent self, List<Struct.BattleReports> dataList, Map map)
        {
            //直接根据dataList更新RankList
            foreach (Struct.BattleReports data in dataList)
            {
                var exist = false;
                // Every existing entry with the same ID gets the new total, so the report replaces
                // the old damage rather than adding to it.
                foreach (Struct.BattleReports report in self.RankList.Where(br => data.ID == br.ID))
                {
                    exist = true;
                    report.TotalDamage = data.TotalDamage;
                }

                // A report whose ID is not yet listed is appended as given.
                if (!exist)
                    self.RankList.Add(data);
            }

            self.Sort(map);
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="map"></param>
        private static void Sort(this MapRankComponent self, Map map)
        {
            // Sorting a copy leaves RankList in insertion order.
            var list = new List<Struct.BattleReports>();
            self.RankList.ForEach(br => list.Add(br));

            //排序
            if (list != null && list.Count > 0)
            {
                // Sorts in descending order: damages 50, 120 and 80 sort to 120, 80, 50.
                list.Sort((r1, r2) => r2.TotalDamage.CompareTo(r1.TotalDamage));
            }

            //判断前N名是否有变化
            var ranking = 1;
            var infoList = new List<RankInfo>();
            // The filter reads ranking, which the loop body increments, so after three items it
            // rejects the rest. infoList holds at most three entries with ranks 1, 2 and 3.
            foreach (Struct.BattleReports battleReports in list.Where(battleReports => ranking <= 3))
            {
                RankInfo rankInfo = new RankInfo();
                rankInfo.Name = battleReports.Name;
                rankInfo.Ranking = ranking;
                infoList.Add(rankInfo);

                ranking++;
            }

            // Only names and places are compared, so a damage change that keeps the same top three
            // sends nothing.
            var equal = self.IsEqual(infoList);
            if (equal)
                return;
            else
            {
                //更新记录已推送数据
                self.LastInfoListProto = infoList;
            }

            //推送数据
            foreach (WNPlayer player in map.Players.Values)
            {
                MessageHelper.SendToClient(player, new G2C_RankNotify() { InfoList = infoList });
            }
        }

        /// <summary>
        /// 最结果与历史记录是否相同
        /// </summary>
        /// <param name="infoList"></param>
        /// <returns></returns>
        private static bool IsEqual(this MapRankComponent self, List<RankInfo> infoList)
        {
            //长度不相同
            if (self.LastInfoListProto.Count != infoList.Count)
                return false;
            // Entries are compared position by position, and a pair with a null on either side is
            // skipped.
            for (int i = 0; i < infoList.Count; i++)
            {
                RankInfo rankInfo1 = infoList[i];
                RankInfo rankInfo2 = self.LastInfoListProto[i];
                if (null == rankInfo1 || null == rankInfo2)
                    continue;

                //名称
                if (!rankInfo1.Name.Trim().Equals(rankInfo2.Name.Trim()))
                    return false;

                //排名
                if (rankInfo1.Ranking != rankInfo2.Ranking)
                    return false;
            }

            // Lists of equal length whose names (trimmed) and rankings match at each index count
            // as equal.
            return true;
        }
    }
}
