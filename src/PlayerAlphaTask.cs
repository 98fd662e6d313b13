/*
 * Tracks a player's progress on an alpha task: the task definition plus the player's counter, with
 * a completion ratio capped at 1 and chat notices when the counter changes.
 */
using UnityEngine;

public class PlayerAlphaTask
{
    public DefPlayerAlphaTask core;
    public DefAlphaTask alphaTask;

    /// <summary>
    /// Creates an entry with qty 0 for a task the player has no record for; id and alpha_task_id
    /// stay 0.
    /// </summary>
    public PlayerAlphaTask (DefAlphaTask task)//For virtual entries
    {
        this.alphaTask = task;
        this.core = new DefPlayerAlphaTask() { qty = 0 };
    }

    public PlayerAlphaTask(DefPlayerAlphaTask core)
    {
        this.core = core;
        alphaTask = Client.DB.alpha_task.Find(x => x.id == core.alpha_task_id);
    }

    /// <summary>
    /// A null value matches every task.
    /// </summary>
    public bool IsPatch(string value)
    {
        return value == null || alphaTask.patch == value;
    }

    /// <summary>
    /// Completion is read before the new value is written, so a change from incomplete to complete
    /// can be detected. With checkData false the value is stored without notices.
    /// </summary>
    public void UpdateQty(int value, bool checkData)
    {
        bool wasCompleted = this.completed;
        core.qty = value;
        if (!checkData) return;
        ChatController.ShowAlphaTaskProgress(this);
        if (!wasCompleted && this.completed)
        {
            ChatController.ShowAlphaTaskCompleted(this);
        }
    }

    /// <summary>
    /// The float cast avoids integer division. Example: qty 3 of qttask 4 gives 0.75, and qty 6 is
    /// capped at 1.
    /// </summary>
    public float prDone => Mathf.Min((float)core.qty / alphaTask.qttask, 1f);
    public bool completed => prDone >= 1f;
}
