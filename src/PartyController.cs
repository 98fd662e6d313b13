using System;
using UnityEngine;

public class PartyController : MonoBehaviour
{
    public int leader_id;

    public bool working = true;

    private void Awake()
    {
    }

    private void OnEnable()
    {
    }

    private void Start()
    {
        // Both setups run, but each returns at once unless its own controller exists.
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
            // Clears the panel before the working check, so a stopped panel is left empty rather
            // than stale.
            Empty();
            if (working)
            {
                WsMapPartyData data = PartyService.partyData;
                if (data != null)
                {
                    leader_id = data.leader_id;
                    int myid = MyPlayer.ID();
                    // Sorts the shared PartyService list in place: the leader first, then this
                    // player, then the rest. Only the sign of each result matters. List.Sort is
                    // unstable, so the other members may not keep their received order.
                    data.players.Sort(delegate (PackPartyPlayer a, PackPartyPlayer b)
                    {
                        bool flag5 = a.core.id == leader_id;
                        bool flag6 = b.core.id == leader_id;
                        int result;
                        if (flag5 != flag6)
                        {
                            // Since exactly one of the two is the leader here, this is true only
                            // when b is the leader, so a goes after it.
                            if (!flag5 || flag6)
                            {
                                result = 100;
                            }
                            else
                            {
                                result = -100;
                            }
                        }
                        else
                        {
                            bool flag7 = a.core.id == myid;
                            bool flag8 = b.core.id == myid;
                            result = ((flag7 != flag8) ? (flag7 ? (-10) : 10) : 0);
                        }
                        return result;
                    });
                    foreach (PackPartyPlayer player in data.players)
                    {
                        PartyEntry component = UIX.Add("Prefabs/UI/Party/PartyEntry", true, gameObject).GetComponent<PartyEntry>();
                        component.SetCore(player.core);
                        component.SetTag("leader", player.core.id == leader_id);
                        component.SetTag("combat", player.flags.combat);
                        component.SetTag("offline", player.flags.offline);
                        DefMap defMap = Client.DB.map.Find((DefMap x) => x.id == player.core.current_map);
                        // Shows "???" when the member's current map id is not in the map table.
                        component.SetAux((defMap != null) ? defMap.name : "???");
                    }
                    gameObject.TryForceShow();
                    // Only the map view turns the "p" chat channel on or off.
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
                    data.players.Sort(delegate (WsBattlePartyData.BattlePlayer a, WsBattlePartyData.BattlePlayer b)
                    {
                        bool flag = a.core.id == myid;
                        bool flag2 = b.core.id == myid;
                        return (flag != flag2) ? (flag ? (-100) : 100) : 0;
                    });
                    foreach (WsBattlePartyData.BattlePlayer player in data.players)
                    {
                        PartyEntry component = UIX.Add("Prefabs/UI/Party/PartyEntry", true, gameObject).GetComponent<PartyEntry>();
                        component.SetCore(player.core);
                        component.SetAux(player.status);
                    }
                    gameObject.TryForceShow();
                }
            }
        }
    }

    /// <summary>
    /// Leaves working unchanged, so a later SetupPartyMap can fill the panel again.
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
