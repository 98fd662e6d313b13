/*
 * Test scene controller that fills the grid with sprites. After the database loads, it spawns
 * monsters and outfit players that walk fixed cell loops forever, one idle player, and three
 * players that repeat a gathering animation without end. Every spawn is started by an async void
 * call that nobody awaits, so the walkers and gatherers run side by side. Their Task.Delay
 * continuations resume on Unity's main thread. Each walker receives its own waypoint list, and
 * ExecRoute rotates that list in place as the walker moves.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

public class TestZIndex : TestController {
    /// <summary>
    /// Taken from GridController.Get() in Start. It is used for paths and cell lookups, and as the
    /// parent object of spawned players.
    /// </summary>
    private GridController gCtrl;
    private System.Random rnd;

    void Start()
    {
        rnd = new System.Random();
        Debug.Log("TestZIndex.Start()");
        gCtrl = GridController.Get();
        // RunTests is async void. Start returns at RunTests' first await and does not wait for the
        // tests.
        RunTests();
    }

    private async void RunTests()
    {
        // No unit or player is created until Client.LoadDB, called with null, has completed.
        await Client.LoadDB(null);
        // None of these waits on another. Units appear about 200 ms after this point, route
        // players about 1200 ms after, and the gathering players at once.
        TestUnits();
        TestPlayers();
        TestGathering();
    }

    // Units ...
    private void TestUnits()
    {
        // Each list is a closed loop. The unit spawns on the first cell, walks to each next cell
        // in turn, and wraps from the last cell back to the first.
        var stone_1 = new List<Vector3Int>{
            new Vector3Int( 5, 11, 0 ),
            new Vector3Int( 1, 11, 0 ),
            new Vector3Int( 1,  8, 0 ),
            new Vector3Int( 3,  8, 0 ),
            new Vector3Int( 3,  9, 0 ),
            new Vector3Int( 5,  9, 0 ),
        };
        AddUnitRoute(stone_1, 1);

        var stone_2 = new List<Vector3Int>{
            new Vector3Int( 3, 8, 0 ),
            new Vector3Int( 3, 9, 0 ),
        };
        // A two-cell route makes the unit walk back and forth between its two cells.
        AddUnitRoute(stone_2, 1);

        var stone_3 = new List<Vector3Int>{
            new Vector3Int( 0, 23, 0 ),
            new Vector3Int( 0, 24, 0 ),
        };
        // A multiplier of 0.2 divides baseMoveDelay by 0.2, which makes that delay five times
        // larger for this unit.
        AddUnitRoute(stone_3, .2f);

        // (2,25) appears twice. The unit therefore goes out to (2,28) and back to (2,25) before it
        // returns to (1,25).
        var muffi = new List<Vector3Int>{
            new Vector3Int( 1, 25, 0 ),
            new Vector3Int( 2, 25, 0 ),
            new Vector3Int( 2, 28, 0 ),
            new Vector3Int( 2, 25, 0 ),
        };
        AddUnitRoute(muffi, 1);

        var vijarol_15 = new List<Vector3Int>{
            new Vector3Int( 4, 16, 0 ),
            new Vector3Int( 4, 14, 0 ),
            new Vector3Int( 2, 14, 0 ),
            new Vector3Int( 2, 16, 0 ),
        };
        AddUnitRoute(vijarol_15, 1);

        var vijarol_1 = new List<Vector3Int>{
            new Vector3Int(-1, 16, 0 ),
            new Vector3Int(-6, 16, 0 ),
            new Vector3Int(-6, 20, 0 ),
            new Vector3Int(-1, 20, 0 ),
        };
        AddUnitRoute(vijarol_1, 1);

        var gkuh = new List<Vector3Int>{
            new Vector3Int(-2,  8, 0 ),
            new Vector3Int(-4,  8, 0 ),
        };
        AddUnitRoute(gkuh, 1);

        var eq = new List<Vector3Int>{
            new Vector3Int(10, 16, 0 ),
            new Vector3Int(10, 14, 0 ),
            new Vector3Int( 8, 14, 0 ),
            new Vector3Int( 8, 16, 0 ),
        };
        AddUnitRoute(eq, 1);

        var tn = new List<Vector3Int>{
            new Vector3Int(6, 13, 0 ),
            new Vector3Int(6, 17, 0 ),
        };
        AddUnitRoute(tn, 1);

        var hing = new List<Vector3Int>{
            new Vector3Int( 2, 5, 0 ),
            new Vector3Int( 2, 3, 0 ),
            new Vector3Int( 0, 3, 0 ),
            new Vector3Int( 0, 5, 0 ),
        };
        AddUnitRoute(hing, 1);

        // The second cell has z 1, here and in the player copy. The bus route uses z 2. Every
        // other route stays at z 0.
        var europa = new List<Vector3Int>{
            new Vector3Int( 12, 12, 0 ),
            new Vector3Int( 10, 12, 1 ),
        };
        AddUnitRoute(europa, 1);

        var bus = new List<Vector3Int>{
            new Vector3Int( 7, 11, 0 ),
            new Vector3Int( 7, 14, 2 ),
        };
        AddUnitRoute(bus, 1);

        var koukou = new List<Vector3Int>{
            new Vector3Int( 3, 20, 0 ),
            new Vector3Int( 3, 23, 0 ),
            new Vector3Int( 7, 23, 0 ),
            new Vector3Int( 7, 20, 0 ),
        };
        AddUnitRoute(koukou, 1);

        var meli = new List<Vector3Int>{
            new Vector3Int( 2, 23, 0 ),
            new Vector3Int( 2, 25, 0 ),
            new Vector3Int( 5, 25, 0 ),
            new Vector3Int( 5, 23, 0 ),
        };
        AddUnitRoute(meli, 1);
    }
    private SpriteController AddUnitIdle(Vector3Int pos, int job_id = 0)
    {
        return CreateRandomUnit(pos, job_id);
    }
    /// <summary>
    /// Every call waits its own 200 ms. Routes started in the same frame therefore spawn together
    /// after about 200 ms, not one after another.
    /// </summary>
    private async void AddUnitRoute(List<Vector3Int> route, float speedMultiplier = 1, int job_id=0)
    {
        await Task.Delay(200);
        // route[0] is the spawn cell. The same list object then goes to ExecRoute, which rotates
        // it.
        SpriteController sc = CreateRandomUnit(route[0], job_id);
        ExecRoute(sc, route, speedMultiplier);
    }
    private SpriteController CreateRandomUnit(Vector3Int start, int job_id=0)
    {
        List<int> pool = new List<int> { 
            1,
            2,
            3,
            4,
            5,
            6,
            7,
            25
        };
        // A job_id of 0 (the default) means pick one of the eight pooled ids at random.
        if (job_id == 0) {
            // Uses a new Random rather than the rnd field. Next(0, 8) gives an index from 0 to 7.
            int r = (new System.Random()).Next(0, pool.Count);
            job_id = pool[r];
        }

        // The definition sets only the job id and the start cell. The sprite is created, then
        // faced "FL", and its controller is returned.
        MapMonster monster = new MapMonster(new DefMapMonster { job_id = job_id, cell = start });
        monster.CreateSprite(false);
        monster.sprCtrl.SetFacing("FL", false);
        return monster.sprCtrl;
    }

    // Players ...
    private async void TestPlayers()
    {
        // Starts one second after RunTests reaches this call. With AddPlayerRoute's own 200 ms,
        // route players spawn about 1.2 s in, after the monsters.
        await Task.Delay(1000);
        // This player is placed at (0,12) and never given a route, so it stays idle.
        AddPlayerIdle(new Vector3Int(  0, 12, 0 ));
        // These are the unit routes' cells in new list objects. Separate lists are needed because
        // ExecRoute rotates the list it receives.
        var vijarol_1 = new List<Vector3Int>{
            new Vector3Int(-1, 16, 0 ),
            new Vector3Int(-6, 16, 0 ),
            new Vector3Int(-6, 20, 0 ),
            new Vector3Int(-1, 20, 0 ),
        };
        AddPlayerRoute(vijarol_1, 1);
        var gkuh = new List<Vector3Int>{
            new Vector3Int(-2,  8, 0 ),
            new Vector3Int(-4,  8, 0 ),
        };
        AddPlayerRoute(gkuh, 1);
        var vijarol_15 = new List<Vector3Int>{
            new Vector3Int( 4, 16, 0 ),
            new Vector3Int( 4, 14, 0 ),
            new Vector3Int( 2, 14, 0 ),
            new Vector3Int( 2, 16, 0 ),
        };
        AddPlayerRoute(vijarol_15, 1);
        var eq = new List<Vector3Int>{
            new Vector3Int(10, 16, 0 ),
            new Vector3Int(10, 14, 0 ),
            new Vector3Int( 8, 14, 0 ),
            new Vector3Int( 8, 16, 0 ),
        };
        AddPlayerRoute(eq, 1);
        var tn = new List<Vector3Int>{
            new Vector3Int(6, 13, 0 ),
            new Vector3Int(6, 17, 0 ),
        };
        AddPlayerRoute(tn, 1);
        var hing = new List<Vector3Int>{
            new Vector3Int( 2, 5, 0 ),
            new Vector3Int( 2, 3, 0 ),
            new Vector3Int( 0, 3, 0 ),
            new Vector3Int( 0, 5, 0 ),
        };
        AddPlayerRoute(hing, 1);
        var europa = new List<Vector3Int>{
            new Vector3Int( 12, 12, 0 ),
            new Vector3Int( 10, 12, 1 ),
        };
        AddPlayerRoute(europa, 1);
        var bus = new List<Vector3Int>{
            new Vector3Int( 7, 11, 0 ),
            new Vector3Int( 7, 14, 2 ),
        };
        AddPlayerRoute(bus, 1);
        var koukou = new List<Vector3Int>{
            new Vector3Int( 3, 20, 0 ),
            new Vector3Int( 3, 23, 0 ),
            new Vector3Int( 7, 23, 0 ),
            new Vector3Int( 7, 20, 0 ),
        };
        AddPlayerRoute(koukou, 1);
        var meli = new List<Vector3Int>{
            new Vector3Int( 2, 23, 0 ),
            new Vector3Int( 2, 25, 0 ),
            new Vector3Int( 5, 25, 0 ),
            new Vector3Int( 5, 23, 0 ),
        };
        AddPlayerRoute(meli, 1);
    }
    private SpriteController AddPlayerIdle(Vector3Int pos)
    {
        return CreateRandomPlayer(pos);
    }
    private async void AddPlayerRoute(List<Vector3Int> route, float speedMultiplier = 1)
    {
        await Task.Delay(200);
        SpriteController sc = CreateRandomPlayer(route[0]);
        ExecRoute(sc, route, speedMultiplier);
    }
    private SpriteController CreateRandomPlayer(Vector3Int start)
    {
        // The appearance values are fixed, so every player made here looks the same. Nothing is
        // chosen at random.
        var data = new DBPlayer {
            body = 1,
            hair_style = 0,
            hair_color = 0x104,
            hair_shade = 0,
        };
        // Instantiates the OutfitUnit prefab under the grid's GameObject. It then applies the
        // appearance, places the player on the start cell and sets it idle.
        SpriteController sc = UIX.Add("Prefabs/Characters/OutfitUnit", false, gCtrl.gameObject).GetComponent<SpriteController>();
        sc.SetupOutfitUnit(data, null, false);
        sc.SetByCell(start, true, true);
        sc.SetIdle(false);
        return sc;
    }
    private void TestGathering()
    {
        // Each player stands on the first cell and faces the second, one lower in y, where the
        // resource cell is looked up. The string is the resource's animation name.
        AddPlayerGathering(new Vector3Int(-9, 15, 0), new Vector3Int(-9, 14, 0), "mining");
        AddPlayerGathering(new Vector3Int(-7, 13, 0), new Vector3Int(-7, 12, 0), "herbalism");
        AddPlayerGathering(new Vector3Int(-5, 11, 0), new Vector3Int(-5, 10, 0), "woodcutting");
    }
    /// <summary>
    /// Never returns. Each cycle runs 3.5 s of gathering with a bar, then 1.5 s idle, so it repeats
    /// every 5 s.
    /// </summary>
    private async void AddPlayerGathering(Vector3Int pos, Vector3Int rpos, string animation)
    {
        var sc = AddPlayerIdle(pos);
        sc.SetFacingCell(rpos, false);
        // The resource definition carries only the animation name. The MapResource is then bound
        // to the grid cell at rpos.
        var mres = new MapResource(
            new PackMapResource {
                resource = new DefResource {
                    animation = animation
                }
            }
        );
        mres.mcell = gCtrl.GetMCell(rpos);
        while(1==1) {
            sc.SetGathering();
            // The bar receives 3000 as an argument, but the loop waits 3500 ms before removing it
            // and going idle.
            var bar = UIX.ShowFloatingGatheringBar(mres, 3000);
            await Task.Delay(3500);
            bar.Remove(true);
            sc.SetIdle(false);
            await Task.Delay(1500);
        }
    }

    // General logic ..
    private async void ExecRoute(SpriteController sprCtrl, List<Vector3Int> route, float speedMultiplier = 1)
    {
        // The division changes the sprite's baseMoveDelay for good. A multiplier of 1 leaves it
        // unchanged, and 0.2 makes it five times larger.
        sprCtrl.baseMoveDelay /= speedMultiplier;
        await Task.Delay(500);
        // A route needs at least two cells, because route[1] throws on a one-cell list. With two
        // or more cells the loop never ends, since each step re-appends the cell it removed.
        while(route!=null && route.Count>0) {

            // Rotation example: [A,B,C] walks A→B and becomes [B,C,A]. Then it walks B→C and C→A,
            // so the last leg closes the loop.
            var current = route[0];
            var next = route[1];
            route.RemoveAt(0);
            route.Add(current);

            // Each leg is a direct path between two consecutive waypoints. Awaiting WaitExecPath
            // keeps the legs in order, one after another.
            var path = gCtrl.GetDirectPathBetween(current, next, false);
            await sprCtrl.WaitExecPath(path, true);
        }
    }

    void Update()
    {
        
    }
}
