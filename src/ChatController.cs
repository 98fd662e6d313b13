using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The chat window of the map canvas. Its lines are the session's ChatHistory, so every scene
/// shows what came before; notices sent while no chat exists are kept there too. A typed line goes
/// to the selected channel ("1" map, "2" global, "p" party), or, starting with "/", runs the GM
/// command of that name.
/// </summary>
public class ChatController : MonoBehaviour
{
    [SerializeField] private GameObject goContent;
    [SerializeField] private TMP_Dropdown ddChannel;
    [SerializeField] private TMP_InputField inputMessage;

    private static ChatController _this;
    private List<ChannelData> channels;
    private bool focused;

    #region MonoBehaviour
    private void Awake()
    {
        _this = this;
        channels = new List<ChannelData>
        {
            new ChannelData("1", "map", true),
            new ChannelData("2", "global", true),
            new ChannelData("p", "party", false)
        };
        SetupChannels();
        ddChannel.onValueChanged.AddListener(OnChannelChanged);
        inputMessage.onSelect.AddListener(value => SetFocused(true));
        inputMessage.onSubmit.AddListener(OnSubmit);
        ChatHistory.history.ForEach(AddLine);
    }

    private void Update()
    {
        // Escape or a click elsewhere leaves the field without a submit.
        if (focused && !inputMessage.isFocused)
        {
            SetFocused(false);
        }
    }

    private void OnDestroy()
    {
        if (_this == this)
        {
            _this = null;
        }
    }
    #endregion

    #region Window
    public void Show()
    {
        gameObject.TryForceShow();
    }

    public void Hide()
    {
        UnfocusChannel();
        gameObject.TryHide();
    }

    public void FocusChat()
    {
        inputMessage.Select();
        inputMessage.ActivateInputField();
        SetFocused(true);
    }

    public static void UnfocusChannel()
    {
        if (_this == null)
        {
            return;
        }
        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
        _this.SetFocused(false);
    }

    /// <summary>
    /// While the field has the keyboard, the chat controls mode keeps letters from reaching the
    /// map hotkeys.
    /// </summary>
    private void SetFocused(bool flag)
    {
        if (flag == focused)
        {
            return;
        }
        focused = flag;
        if (focused)
        {
            Controls.Get().SetMode(ControlsMode.CHAT);
        }
        else
        {
            Controls.Get().UnsetMode(ControlsMode.CHAT);
        }
    }

    private async void OnSubmit(string text)
    {
        inputMessage.text = "";
        SetFocused(false);
        text = text.Trim();
        if (text == "")
        {
            return;
        }
        if (text.StartsWith("/"))
        {
            RunCommand(text.Substring(1).Split(' ', StringSplitOptions.RemoveEmptyEntries));
            return;
        }
        // The sender's own line comes back with the server's push, like everyone else's.
        var result = await ChatService.Send(GetChannel().letter, text);
        if (!result.status)
        {
            Error(result.error);
        }
    }
    #endregion

    #region Channels
    /// <summary>
    /// Only enabled channels are offered; the selection stays on its channel when it is still
    /// enabled, otherwise it goes back to the first one.
    /// </summary>
    private void SetupChannels()
    {
        ChannelData selected = GetChannel();
        List<ChannelData> enabled = channels.FindAll(c => c.enabled);
        ddChannel.ClearOptions();
        for (int i = 0; i < enabled.Count; i++)
        {
            enabled[i].index = i;
            ddChannel.options.Add(enabled[i].opt);
        }
        ddChannel.value = selected != null && selected.enabled ? selected.index : 0;
        ddChannel.RefreshShownValue();
    }

    private ChannelData GetChannel()
    {
        return channels.Find(c => c.enabled && c.index == ddChannel.value);
    }

    private void OnChannelChanged(int index)
    {
        AddSystemMessage(GetChannel().GetList(), 0);
    }

    public static void EnableChannel(string letter, bool flag)
    {
        if (_this == null)
        {
            return;
        }
        _this.channels.Find(c => c.letter == letter).SetEnabled(flag);
        _this.SetupChannels();
    }

    public static void UpdateCountChannel(string letter, List<Player> players)
    {
        UpdateCountChannel(letter, players.ConvertAll(p => p.core.name));
    }

    /// <summary>
    /// The list is kept by the channel, which adds the local player to it.
    /// </summary>
    public static void UpdateCountChannel(string letter, List<string> charnames)
    {
        if (_this == null)
        {
            return;
        }
        _this.channels.Find(c => c.letter == letter).SetPlayers(charnames);
        _this.ddChannel.RefreshShownValue();
    }
    #endregion

    #region Lines
    private static void Add(ChatEntry entry)
    {
        ChatHistory.AddEntry("system", entry);
        if (_this != null)
        {
            _this.AddLine(entry);
        }
    }

    public static void AddFromPlayer(Player player, string channel, string message)
    {
        ChatEntry entry = ChatHistory.AddFromPlayer(player, channel, message);
        if (_this != null)
        {
            _this.AddLine(entry);
        }
    }

    /// <summary>
    /// A player's line is shown as typed, e.g. "[1] Ana: hi"; every other line is translated.
    /// </summary>
    private void AddLine(ChatEntry entry)
    {
        if (entry.newItem != null)
        {
            UIX.Add("Prefabs/UI/Chat/ChatNewItem", true, goContent).GetComponent<ChatNewItem>().SetNewItem(entry.newItem);
            return;
        }
        if (entry.auxtype != null)
        {
            UIX.Add("Prefabs/UI/Chat/ChatUpdate", true, goContent).GetComponent<ChatUpdate>().SetData(entry.auxtype, entry.message);
            return;
        }
        TextMeshProUGUI txtLine = UIX.Add("Prefabs/UI/Chat/ChatMessage", true, goContent).GetComponent<TextMeshProUGUI>();
        if (entry.player != null)
        {
            txtLine.text = string.Format("[{0}] {1}: {2}", entry.GetChannel(), entry.player.core.name, entry.message);
        }
        else
        {
            txtLine.text = Translator.Translate(entry.message);
        }
        txtLine.color = UIX.GetColor(entry.color);
    }

    public static void AddSystemMessage(string message, int timestamp)
    {
        Add(new ChatEntry { message = message, timestamp = timestamp });
    }

    public static void Error(string message)
    {
        Add(new ChatEntry { message = message, color = UIX.hexNegativeBright });
    }

    public void AddGold(int amount)
    {
        AddNewItem(new NewGold(amount));
    }

    public void AddNewItem(NewItem newItem)
    {
        Add(new ChatEntry { newItem = newItem });
    }
    #endregion

    #region Updates
    /// <summary>
    /// Each kind of update has its own chat events setting.
    /// </summary>
    private static void AddUpdate(BooleanSetting setting, string auxtype, string message)
    {
        if (!SettingsController.GetSetting(setting))
        {
            return;
        }
        Add(new ChatEntry { auxtype = auxtype, message = message });
    }

    public static void AddNewQuest(PlayerQuest pQuest)
    {
        AddUpdate(BooleanSetting.EVENTS_QUEST_STATE, "questlog", $"$chat_add_quest: [{pQuest.quest.name}]");
    }

    public static void RemoveQuest(PlayerQuest pQuest, QuestRemoveType type)
    {
        string action = type == QuestRemoveType.DONE ? "done" : type == QuestRemoveType.ABANDON ? "abandon" : "failed";
        AddUpdate(BooleanSetting.EVENTS_QUEST_STATE, "questlog", $"$chat_{action}_quest: [{pQuest.quest.name}]");
    }

    public static void ShowQuestProgress(DefQuest quest, DefQuestGoal goal, DefPlayerQuestProgress progress)
    {
        AddUpdate(BooleanSetting.EVENTS_QUEST_PROGRESS, "questlog", $"$quest_progress@{quest.name}@{goal.GetDescription(progress)}");
    }

    public static void ShowAlphaTaskProgress(PlayerAlphaTask pTask)
    {
        DefAlphaTask task = pTask.alphaTask;
        AddUpdate(BooleanSetting.EVENTS_ALPHATASK_PROGRESS, "alphatask", $"$alpha_task_progress@{task.title}@{pTask.core.qty}@{task.qttask}");
    }

    public static void ShowAlphaTaskCompleted(PlayerAlphaTask pTask)
    {
        DefAlphaTask task = pTask.alphaTask;
        AddUpdate(BooleanSetting.EVENTS_ALPHATASK_COMPLETE, "alphatask", $"$chat_alpha_task_completed@{task.title}@{task.reward}");
    }

    public static void ShowProfessionExperience(PlayerProfession pProfession, int experience)
    {
        AddUpdate(BooleanSetting.EVENTS_PROFESSION_EXP, "profession", $"$profession_exp_gained@{pProfession.name}@{experience}");
    }

    /// <summary>
    /// Called before the profession takes its new data, so its core still has the old level.
    /// </summary>
    public static void ShowProfessionNewLevel(PlayerProfession pProfession)
    {
        AddUpdate(BooleanSetting.EVENTS_PROFESSION_LEVEL, "profession", $"$profession_level_raised@{pProfession.name}@{pProfession.core.level + 1}");
    }
    #endregion

    #region GM
    /// <summary>
    /// "/gold 100", "/item 3 5", "/card 7 1", "/allcards 1", "/level 10", "/gear rare 10", "/rest",
    /// "/warp 2", "/battle", "/speed 3". The player's GM methods check god mode themselves.
    /// </summary>
    private void RunCommand(string[] args)
    {
        MyPlayer myPlayer = MyPlayer.Get();
        switch (args.Length > 0 ? args[0] : "")
        {
            case "gold": myPlayer.GmGetGold(int.Parse(args[1])); break;
            case "item": myPlayer.GmAddItem(int.Parse(args[1]), int.Parse(args[2])); break;
            case "card": myPlayer.GmAddCard(int.Parse(args[1]), int.Parse(args[2])); break;
            case "allcards": myPlayer.GmAddAllCards(int.Parse(args[1])); break;
            case "level": myPlayer.GmSetLevel(int.Parse(args[1])); break;
            case "gear": myPlayer.GmSetGear(args[1], int.Parse(args[2])); break;
            case "rest": myPlayer.GmRest(); break;
            case "warp": myPlayer.GmWarpTo(int.Parse(args[1])); break;
            case "battle": myPlayer.GmBattle(); break;
            case "speed": myPlayer.GmSetSpeed(int.Parse(args[1])); break;
        }
    }
    #endregion
}
