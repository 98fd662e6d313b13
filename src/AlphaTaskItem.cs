using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One row of the alpha tasks list: title, description, progress and reward of a player task.
/// </summary>
public class AlphaTaskItem : StereoBehaviour
{
    [SerializeField] private TMPro.TextMeshProUGUI txtTitle;
    [SerializeField] private TMPro.TextMeshProUGUI txtDescription;
    [SerializeField] private TMPro.TextMeshProUGUI txtProgress;
    [SerializeField] private TMPro.TextMeshProUGUI txtReward;

    private PlayerAlphaTask pTask;

    public void SetPlayerTask(PlayerAlphaTask value)
    {
        pTask = value;
        RequestRefresh();
    }

    protected override void OnRefreshRequested(List<int> types)
    {
        if (pTask == null) return;
        DefAlphaTask task = pTask.alphaTask;
        txtTitle.text = task.title;
        txtDescription.text = task.description;
        // Progress shows capped at the goal, e.g. 7 of 5 reads "5 / 5"; a done task reads the
        // completed text instead.
        txtProgress.text = pTask.completed ? "$alpha_task_completed" : $"{Mathf.Min(pTask.core.qty, task.qttask)} / {task.qttask}";
        txtReward.text = task.reward.ToString();
    }
}
