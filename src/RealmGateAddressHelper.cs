/*
 * Looks up the game server scene configs registered for a zone and returns either all of them or
 * one chosen at random.
 */
using System;
using System.Collections.Generic;

namespace ET.Server
{
    public static class RealmGateAddressHelper
    {
        public static StartSceneConfig GetGame(int zone)
        {
            List<StartSceneConfig> zoneGates = StartSceneConfigCategory.Instance.Games[zone];

            // The list count is the upper bound, and the result indexes the list directly. This
            // needs an exclusive upper bound and a non-empty list.
            int n = RandomGenerator.RandomNumber(0, zoneGates.Count);
            return zoneGates[n];
        }

        public static List<StartSceneConfig> GetAllGame(int zone)
        {
            return StartSceneConfigCategory.Instance.Games[zone];
        }
    }
}
