/*
 * Stores one sheet cell's sprite with its row and column, and turns an integer pixel offset into
 * the vector add by scaling it with a pixel size.
 */
using UnityEngine;

public class SpriteFrame {
    public int row, col, addx, addy;
    public Sprite sprite;
    private float pixSize = 1;
    public Vector3 add = new Vector3(0, 0, 0);

    public SpriteFrame(int row, int col, Sprite sprite) {
        this.row = row;
        this.col = col;
        this.sprite = sprite;
    }

    public SpriteFrame(int row, int col, Sprite sprite, int addx, int addy) {
        this.row = row;
        this.col = col;
        this.sprite = sprite;
        this.addx = addx;
        this.addy = addy;
        UpdateAdd();
    }

    public void SetPixSize(float size) {
        pixSize = size;
        UpdateAdd();
    }

    private void UpdateAdd() {
        // Example: addx 2 and addy -1 at pixel size 0.5 give add (1, -0.5, 0).
        add = new Vector3(addx * pixSize, addy * pixSize, 0);
    }

}
