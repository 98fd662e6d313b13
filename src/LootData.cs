/*
 * Plain data classes describe a reward result and hold no logic. RewardData gathers lists of loot,
 * roll and experience entries plus one PVP reward, and each roll entry carries its own per-action
 * counts.
 */
using System.Collections.Generic;
using UnityEngine;

 public class RewardData {
     public List<LootData> loot;
     public List<RollData> rolls;
     public List<ExpData> exp;
     public PVPRewardData pvp;
 }

 public class RollData {
     public string id;
     public RollDataItem item;
     public RollDataCard card;
     public int amount;
     public bool ended;
     /// <summary>
     /// Keyed by roll action type, so each action holds at most one list of integers.
     /// </summary>
     public Dictionary<RollActionType, List<int>> counts;
     public List<int> playerIdsThatCanRoll;
     public PackRollWinner winner;
 }

 public class ExpData {
     public int unit_id;
     public int level;
     public int experience;
     public int added;
     public int granted;
     public List<int> needed;
     public List<AtrGain> gains;
     
     /// <summary>
     /// Pairs an attribute name string with an integer value gained.
     /// </summary>
     public class AtrGain {
         public string atr;
         public int value;
     }
 }

 public class LootData {
 }
