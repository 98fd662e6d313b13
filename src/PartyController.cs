/*
 * Builds the party list UI as child entries under this object from whichever service data applies.
 * On the map, members are sorted leader first, then the local player, tagged leader, combat or
 * offline, and labelled with their current map name. In battle, the local player comes first and
 * each entry shows a status string. Every rebuild clears existing children first. Once Empty(true)
 * clears working, later rebuilds clear the children but add nothing.
 */
using System;
using UnityEngine;

public class PartyController : MonoBehaviour
{
    public int leader_id;

    /// <summary>
    /// Only Empty(true) sets this to false, and nothing in this class sets it back.
    /// </summary>
    public bool working = true;

    private void Awake()
    {
    }

    private void OnEnable()
    {
    }

    private void Start()
    {
        SetupPartyMap();
        SetupPartyBattle();
    }

    private void OnDisable()
    {
    }

    private void OnDestroy()
    {
    }

    public void Empty(bool stopWorking = false)
    {
        gameObject.transform.Empty();
        if (stopWorking)
        {
            working = false;
        }
    }

    public void SetupPartyMap()
    {
        if (!(MapController.Get() == null))
        {
            Empty();
            if (working)
            {
                WsMapPartyData data = PartyService.partyData;
                if (data != null)
                {
                    leader_id = data.leader_id;
                    int myid = MyPlayer.ID();
                    // The leader sorts before everyone (±100), then the local player before others
                    // (±10), else 0. Example: [B, me, L] with L as leader becomes [L, me, B].
                    data.players.Sort(delegate (PackPartyPlayer a, PackPartyPlayer b)
                    {
                        bool aIsLeader = a.core.id == leader_id;
                        bool bIsLeader = b.core.id == leader_id;
                        int order;
                        if (aIsLeader != bIsLeader)
                        {
                            // This branch is reached only when exactly one of them is the leader,
                            // so the condition is true exactly when b is the leader, which puts a
                            // after b.
                            if (!aIsLeader || bIsLeader)
                            {
                                order = 100;
                            }
                            else
                            {
                                order = -100;
                            }
                        }
                        else
                        {
                            bool aIsMe = a.core.id == myid;
                            bool bIsMe = b.core.id == myid;
                            order = ((aIsMe != bIsMe) ? (aIsMe ? (-10) : 10) : 0);
                        }
                        return order;
                    });
                    foreach (PackPartyPlayer player in data.players)
                    {
                        PartyEntry entry = UIX.Add("Prefabs/UI/Party/PartyEntry", true, gameObject).GetComponent<PartyEntry>();
                        entry.SetCore(player.core);
                        entry.SetTag("leader", player.core.id == leader_id);
                        entry.SetTag("combat", player.flags.combat);
                        entry.SetTag("offline", player.flags.offline);
                        // This looks up the map definition by the player's current map id and
                        // falls back to "???" when none matches.
                        DefMap defMap = Client.DB.map.Find((DefMap x) => x.id == player.core.current_map);
                        entry.SetAux((defMap != null) ? defMap.name : "???");
                    }
                    gameObject.TryForceShow();
                    // The party chat channel is enabled only when the list has at least one
                    // player.
                    SetInParty(data.players.Count > 0);
                    RightClickMenuController.Get().CloseWindow();
                }
            }
        }
    }

    public void SetupPartyBattle()
    {
        if (!(BattleController.Get() == null))
        {
            Empty();
            if (working)
            {
                WsBattlePartyData data = BattleService.partyData;
                if (data != null)
                {
                    int myid = MyPlayer.ID();
                    // Only the local player is moved to the front, and List.Sort is unstable, so
                    // the order of the others is not guaranteed.
                    data.players.Sort(delegate (WsBattlePartyData.BattlePlayer a, WsBattlePartyData.BattlePlayer b)
                    {
                        bool aIsMe = a.core.id == myid;
                        bool bIsMe = b.core.id == myid;
                        return (aIsMe != bIsMe) ? (aIsMe ? (-100) : 100) : 0;
                    });
                    foreach (WsBattlePartyData.BattlePlayer player in data.players)
                    {
                        PartyEntry entry = UIX.Add("Prefabs/UI/Party/PartyEntry", true, gameObject).GetComponent<PartyEntry>();
                        entry.SetCore(player.core);
                        entry.SetAux(player.status);
                    }
                    gameObject.TryForceShow();
                }
            }
        }
    }

    /// <summary>
    /// Leave and Disband act identically: they disable party chat and clear entries while leaving
    /// working unchanged.
    /// </summary>
    public void Leave()
    {
        SetInParty(false);
        Empty();
    }

    public void Disband()
    {
        SetInParty(false);
        Empty();
    }

    private void SetInParty(bool flag)
    {
        ChatController.EnableChannel("p", flag);
    }
}
