/*
 * Serializable record linking a player to an alpha task, with the quantity counted toward it.
 */
using System;

[Serializable]
public class DefPlayerAlphaTask
{
    public int id;
    public int player_id;
    public int alpha_task_id;
    public int qty;
}
