using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One clickable option under an NPC's dialogue. Its shortcut is its place in the list; only 1 to
/// 9 show, as only those have a digit key that reaches it.
/// </summary>
public class NpcOptionEntry : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI txtLabel;
    [SerializeField] private TextMeshProUGUI txtShortcut;
    [SerializeField] private TextMeshProUGUI txtQuestIcon;
    [SerializeField] private Button button;

    public int shortcut;
    /// <summary>
    /// Fixed width asked by the dialogue; 0 lets it share the width left over.
    /// </summary>
    public float width;

    private Action onClick;

    private void Awake()
    {
        button.onClick.AddListener(OnClick);
    }

    public void SetStep(string text, Action action)
    {
        txtLabel.text = Translator.Translate(text);
        onClick = action;
    }

    public void SetShortcut(int value)
    {
        shortcut = value;
        txtShortcut.text = shortcut >= 1 && shortcut <= 9 ? $"[{shortcut}]" : "";
    }

    /// <summary>
    /// Marks the option with the quest sign the NPC shows on the map: "?" when the player holds the
    /// quest and this NPC ends it, "!" otherwise, greyed while it can't be handed in or started.
    /// </summary>
    public void SetQuest(NPC npc, DefQuest quest)
    {
        MyPlayer player = MyPlayer.Get();
        PlayerQuest pQuest = player.GetQuestByQuestId(quest.id);
        bool ending = pQuest != null && quest.end_npc_id == npc.core.id;
        bool ready = ending ? !pQuest.IsDone() && pQuest.IsReady() : pQuest == null && player.CanStartQuest(quest);
        txtQuestIcon.text = ending ? "?" : "!";
        txtQuestIcon.color = ready ? quest.color : UIX.colorQuestDisabled;
    }

    public void OnClick()
    {
        onClick?.Invoke();
    }
}
