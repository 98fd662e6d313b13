/*
 * Lays out a grid of skeleton units for visual checks. Four columns, one per facing, each hold six
 * frozen running frames and a live running copy, and the FR column also holds a dead state. Four
 * more columns hold the idle, damage, charge and cast states plus one state per weapon code.
 * GetNextCoord walks down each column, while the column builders reset iNow and advance xNow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TestMonster : TestController {

    /// <summary>
    /// Number of frozen frame sprites in each facing column.
    /// </summary>
    private int nFrames = 6;

    private string sPath = "Humanoids/skeleton/default/skeleton-default";
    private List<SpriteController> sprs = new List<SpriteController>();

    private void Start() {
        SetupMonster();
        UIX.SetLoading(null);
    }

    /// <summary>
    /// Grid x of the column being filled; it goes up by 2 after each column.
    /// </summary>
    private int xNow;
    /// <summary>
    /// Row counter within the current column, reset to 0 when a column starts.
    /// </summary>
    private int iNow;
    
    private Vector3Int GetNextCoord() {
        // Columns run downward two cells apart: calls 0, 1 and 2 give y = 20, 18 and 16.
        Vector3Int coord = new Vector3Int(xNow,20-iNow*2,0);
        iNow++;
        return coord;
    }

    private void SetupMonster() {
        GridController ctrl = GridController.Get();

        List<string> lstFacing = new List<string>(){"FL","BL","BR","FR"};
        
        // Frame columns land at x = -3, -1, 1 and 3, and the state columns then continue at 5, 7,
        // 9 and 11.
        xNow = -3;
        foreach (string facing in lstFacing) {
            AddFrames(facing);
        }
        // Must come after AddFrames, because AddStates reads weapon codes from sprs[0].
        foreach (string facing in lstFacing) {
            AddStates (facing);
        }

    }

    private void AddFrames (string facing) {
        iNow = 0;
        // 6 cols
        for (int i=0; i<nFrames; i++) {
            // The callback runs inside NewSprite before the loop advances, so i is still this
            // sprite's frame index.
            NewSprite(spr => {
                spr.SetFacing(facing);
                spr.SetRunning();
                spr.currentAni.SetFrameIndex(i);
                spr.currentAni.locked = true;
                spr.gameObject.name = string.Format("{0}-{1}", facing, i);
            });
        }
        NewSprite(spr => {
            spr.SetFacing(facing);
            spr.SetRunning();
            spr.gameObject.name = facing+"-running";
        });
        if (facing == "FR") {
            // Placed in the FR column below the running sprite, at y = 6.
            NewStateSprite(facing, "dead", true);
        }
        xNow+=2;
    }

    private void AddStates (string facing) {
        iNow = 0;
        NewStateSprite(facing, "idle", true);
        NewStateSprite(facing, "damage", true);
        NewStateSprite(facing, "charge", true);
        NewStateSprite(facing, "cast", true);
        // Adds one looping state for each weapon code the first unit reports; every unit is built
        // from the same sPath.
        sprs[0].GetWeapons().ForEach(code=> {
            NewStateSprite(facing, code, true);
        });
        xNow += 2;
    }

    private void NewStateSprite (string facing, string state, bool loop) {
        NewSprite(spr => {
            spr.SetFacing(facing);
            spr.SetStateAnimated(state, false).loop = loop;
            spr.gameObject.name = facing+"-"+state;
        });
    }

    private void NewSprite (Action<SpriteController> callback) {
        Vector3Int coord = GetNextCoord();
        
        GridController gridCtrl = GridController.Get();
        // Each unit is a new BasicUnit prefab under the grid object; it is set up from sPath,
        // placed at the next cell and recorded before the callback configures it.
        SpriteController spr = UIX.Add("Prefabs/Characters/BasicUnit", false, gridCtrl.gameObject).GetComponent<SpriteController>();
        spr.SetupBasicUnit(sPath);
        spr.SetByCell(coord, true);
        sprs.Add(spr);
        callback(spr);
    }
}
