/*
 * Places a clickable direction arrow over the map cell next to a given cell. SetDirection must run
 * before SetCell: it sets the sprite, screen offset and letter, and stores the direction that
 * picks the grid step. Update then keeps the arrow on that cell's camera position plus the offset
 * every frame. Clicks go to the SetOnClick action.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class FacingArrow : MonoBehaviour {

    [SerializeField] Image imgArrow;
    [SerializeField] TextMeshProUGUI txtLetter;
    [SerializeField] ClickPointer pointer;
    public Vector3 add = Vector3.zero;
    string direction = null;
    Vector3Int cell;
    Action onClick = null;

    /// <summary>
    /// Grid step to the neighboring cell for each direction code; a null or unlisted direction
    /// makes the lookup in SetCell throw.
    /// </summary>
    static Dictionary<string, Vector3Int> adds = new Dictionary<string, Vector3Int> {
        { "BR", new Vector3Int(1, 0, 0) },
        { "FL", new Vector3Int(-1, 0, 0) },
        { "FR", new Vector3Int(0, -1, 0) },
        { "BL", new Vector3Int(0, 1, 0) },
    };

    void Awake () {
        pointer.SetOnClick(() => {
            onClick?.Invoke();
        }, false);
    }

    void Start () {}

    public void SetOnClick (Action action) {
        onClick = action;
    }

    public void SetDirection (string dir) {
        direction = dir;
        imgArrow.sprite = UIX.LoadSprite("UI/Battle/arrow-" + dir, true);
        float x = 0;
        float y = 0;
        if (dir.Contains("R")) {
            x = -12;
        }
        if (dir.Contains("F")) {
            y = -20;
        }
        add = new Vector3(x, y);
        string letter = MyPlayer.Get().GetLetterByDir(dir);
        txtLetter.text = letter.ToUpper();
    }

    public void SetCell (MCell mcell) {
        cell = mcell.cell + adds[direction];
        gameObject.SetAlpha(0);
        gameObject.FadeTo(1, 0.1f);
    }

    void Update () {
        Vector3 pos = UIX.GetCellCamPos(cell);
        transform.position = pos + add;
    }

}
