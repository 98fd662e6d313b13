/*
 * Runs an NPC dialogue window by stepping through a script of pipe-separated lines such as
 * "say|hi", showing text and options and triggering quests, items, rest, shops and battles. SetNPC
 * chooses a quest script or the NPC's gossip, and SetScript then moves forward through GoNextStep
 * and GoStepByIndex, which pass each line to RunStep. Conditional commands either run the text
 * after their condition through RunPostScript or skip to the next line. A "say" step looks ahead
 * for "option" lines, and while those options are shown waitingOption blocks Next and Enter.
 * CloseWindow resets the shared step state and restores player movement and chat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class NPCTalkController : MonoBehaviour, IClosableWindow
{
	[SerializeField]
	private TextMeshProUGUI txtName;

	[SerializeField]
	private TextMeshProUGUI txtContent;

	[SerializeField]
	private Button btnNext;

	[SerializeField]
	private Button btnClose;

	[SerializeField]
	private GameObject goContent;

	[SerializeField]
	private GameObject goItemList;

	[SerializeField]
	private GameObject goOptionsList;

	public NPC npc;

	private int? quest_id = null;

	private DefQuest defQuest = null;

	private MyPlayer player;
	private List<string> currentScript;
	/// <summary>
	/// Index of the step being shown. SetScript starts it at -1 so the first advance lands on 0,
	/// and CloseWindow sets it back to -1.
	/// </summary>
	private int stepIndex = 0;
	/// <summary>
	/// Last valid script index, which is Count - 1. GoStepByIndex closes the window once stepIndex
	/// passes it.
	/// </summary>
	private int stepMax = 0;

	/// <summary>
	/// True while options are displayed. It makes GoNextStep and Enter do nothing, and number keys
	/// work only while it is set.
	/// </summary>
	private bool waitingOption = false;
	/// <summary>
	/// When set, the next GoNextStep closes the window instead of advancing. RestUnits sets it when
	/// gold is short.
	/// </summary>
	private bool closeAfter = false;
	/// <summary>
	/// Cleared on every step and set by RefreshButtonNext. It only changes the Next button tint and
	/// which tutorial fires.
	/// </summary>
	private bool canSkip = false;

	/// <summary>
	/// Maps keyboard digit controls to shortcut numbers and is filled in SetupActions.
	/// </summary>
	private Dictionary<InputControl, int> digits = new Dictionary<InputControl, int> ();

	public ActionsInput.NPCTalkActions actions = null;

	private List<NpcOptionEntry> options = new List<NpcOptionEntry>();
	/// <summary>
	/// While ShowGossip runs, this stops GoNextStep from firing tutorials before the gossip options
	/// exist.
	/// </summary>
	bool inGossipFlow = false;
	/// <summary>
	/// Total width that UpdateOptionsSize shares among all option entries.
	/// </summary>
	private float optionsMaxWidth = 1150;
	private int stepReturn;
	private float optionsUsedWidth;

	private void Awake()
	{

	}

	private void OnEnable()
	{

	}

	void Start () {
		SetupActions();
	}

	private void OnDisable()
    {
		
	}

    private void OnDestroy()
    {
		
	}

	GameObject IClosableWindow.gameObject => gameObject;
	/// <summary>
	/// Resets closeAfter so a flag left from an earlier conversation cannot close the new one on
	/// its first advance.
	/// </summary>
	public void OpenWindow()
	{
		transform.MoveToFront();
		goItemList.SetActive(false);
		gameObject.ForceShowNormal();

		CanvasController.Chat().Hide();

		MyPlayer.Get().HaltStep();
		MyPlayer.Get().HideHelpMessage("ncptalk opened");
		EnableCommands();

		closeAfter = false;
		UIX.AddWindowStack(this);
		AudioController.Get().PlayUISound(UISoundCode.PANEL_OPEN);
	}

	/// <summary>
	/// Clearing npc also turns later GiveItem and Battle calls into no-ops and makes
	/// CloseByOpeningPanels skip. Returns the result of removing the window from the stack.
	/// </summary>
	public bool CloseWindow ()
	{
		if (CanvasController.Tutorial().CloseGroupTutorial("npc_talk")) {
			// when there are more than 1 tutorial for this window,
			// pressing ESC 2 times will first close the tutorial and then
			// fire the event again again here, making this call happen
			// twice. 
			return false;
		}

		npc = null;
		stepIndex = -1;
		closeAfter = false;
		waitingOption = false;
		gameObject.TryHide();
		DisableCommands();
		MyPlayer.Get().RestoreStep();
		CanvasController.Chat().Show();

		return UIX.RemoveWindowStack(this);
	}

	public void CloseByOpeningPanels()
    {
        // npc is null whenever the window is closed, so this avoids a second close.
        if (npc == null)
            return;

		CloseWindow();
    }
		
	private void CloseByUserActionOrScriptEnding()
	{
		AudioController.Get().PlayUISound(UISoundCode.PANEL_CLOSE);
		CloseWindow();
	}

	/// <summary>
	/// Runs once from Start and waits for Controls before binding input. Enter, Cancel, digit keys
	/// and both buttons are wired only after that wait.
	/// </summary>
	private async void SetupActions ()
	{
		Controls controls = await Controls.GetWait();
		actions = controls.actionsInput.NPCTalk;

		digits = new Dictionary<InputControl, int> () {
			{Keyboard.current?.digit1Key, 1},
			{Keyboard.current?.digit2Key, 2},
			{Keyboard.current?.digit3Key, 3},
			{Keyboard.current?.digit4Key, 4},
			{Keyboard.current?.digit5Key, 5},
			{Keyboard.current?.digit6Key, 6},
			{Keyboard.current?.digit7Key, 7},
			{Keyboard.current?.digit8Key, 8},
			{Keyboard.current?.digit9Key, 9},
			{Keyboard.current?.digit0Key, 0},
		};

		actions.Enter.performed += (_) => {
			GoNextStepByShortcut();
		};
		actions.Cancel.performed += (_) => {
			CloseByUserActionOrScriptEnding();
		};

		actions.Numbers.performed += (ev) => {
			OnNumberPerformed(ev);
		};

		btnNext.onClick.AddListener(GoNextStep);
		btnClose.onClick.AddListener(CloseByUserActionOrScriptEnding);
	}

	/// <summary>
	/// SetShortcut receives each option's 1-based position, so key 1 picks the first option in the
	/// list.
	/// </summary>
	private void OnNumberPerformed (InputAction.CallbackContext ev)
	{
		if (!waitingOption) return;
		
		int shortcut = digits[ev.control];
		NpcOptionEntry option = options.Find(x => x.shortcut == shortcut);
		if (option != null) {
			CanvasController.Tutorial().CloseCurrentTutorial(true);
			option.OnClick();
		}
	}

	private void EnableCommands ()
	{
		Controls.Get().SetMode(ControlsMode.NPCTALK);
	}

	private void DisableCommands ()
	{
		Controls.Get().UnsetMode(ControlsMode.NPCTALK);
	}

	/// <summary>
	/// A quest id runs that quest's script directly. Without one, the quest state is cleared and
	/// the gossip is shown, or a debug text appears if the NPC cannot gossip.
	/// </summary>
	public void SetNPC(NPC npc, int? quest_id = null)
	{
		this.player = MyPlayer.Get();
		this.npc = npc;

		SetName(npc.core.name);

		if (quest_id != null) {
			// it's started by quest turn
			// or by option from gossip
			SetQuest (quest_id.Value);
		} else {
			UnsetQuest ();
			if (npc.canGossip) {
				// Only in case we started talking to this NPC
				// not triggered by a quest turn or gossip options
				ShowGossip();
			} else {
				SetContent ("SETNPC CALLED. NPC CANT GOSSIP");
			}
		}
	}

	/// <summary>
	/// SetScript runs the first gossip step, and then RemoveOptions discards any options that step
	/// fetched. After that, inn, shop and quest options are added and sized, so only these generic
	/// options stay on screen.
	/// </summary>
	void ShowGossip ()
	{
		inGossipFlow = true;

		Debug.Log ("ShowGossip()");
		SetScript (this.npc.core.gossip);
		RemoveOptions ();
		if (npc.isInn) AddRestOption (npc.core.inn_price);
		if (npc.isShop) AddShopOption ();
		AddQuestOptions ();
		UpdateOptionsSize();

		TriggerTutorials ();

		inGossipFlow = false;
	}

	/// <summary>
	/// With the default startingStep of -1, GoNextStep runs index 0. An empty list gives stepMax
	/// -1, so the window closes at once. Nothing runs if waitingOption is still set.
	/// </summary>
	public void SetScript(List<string> list, int startingStep = -1)
	{
		currentScript = list;

		this.stepIndex = startingStep;
		this.stepMax = this.currentScript.Count - 1;
		GoNextStep ();
	}

	/// <summary>
	/// Replaces the current script with the NPC's script for this quest and starts it from the
	/// first line.
	/// </summary>
	void SetQuest (int quest_id) {
		this.quest_id = quest_id;
		SetScript(this.npc.GetQuestScript(quest_id));
	}

	void UnsetQuest () {
		this.quest_id = null;
		this.defQuest = null;
	}

	public void SetName (string name)
	{
		this.txtName.text = Translator.Translate (name);
	}

	/// <summary>
	/// The options tutorial takes priority; the skip tutorial fires only when there are no options
	/// and canSkip is set.
	/// </summary>
	void TriggerTutorials ()
    {
		if (npc == null)
			return;

		Debug.Log ("TriggerTutorials()");
		TutorialController.Trigger (TutxTrigger.NPC_TALK);
		TutorialController.Trigger (TutxTrigger.NPC_CANCLOSE);

		if (options.Count > 0) {
			TutorialController.Trigger (TutxTrigger.NPC_HASOPTIONS);
		} else if (canSkip) {
			TutorialController.Trigger (TutxTrigger.NPC_CANSKIP);
		}
	}

	/// <summary>
	/// Enter is ignored while options wait for a choice. Otherwise it closes the visible tutorial
	/// before advancing.
	/// </summary>
	void GoNextStepByShortcut ()
	{
		Debug.Log ("GoNextStepByShortcut()");

		if (waitingOption)
			return;

		CanvasController.Tutorial().CloseCurrentTutorial(true);
		GoNextStep();
	}

	void GoNextStep ()
	{
		Debug.Log ("GoNextStep()");

		if (waitingOption)
			return;

		if (closeAfter) {
			CloseWindow ();
		} else {
			GoStepByIndex (stepIndex + 1);

			// during the gossip flow, tutorials are triggered by ShowGossip once its options are in place
			if (!inGossipFlow)
				TriggerTutorials();
		}
	}

	/// <summary>
	/// For "iflevel|5|say|hi" the parts are iflevel, 5, say, hi; dropping the first two leaves
	/// "say|hi". That step runs with an empty next command, so RefreshButtonNext sets canSkip to
	/// true. Option lines reuse this, so "option|Sleep|rest|20" runs "rest|20".
	/// </summary>
	void RunPostScript (string step)
	{
		// formats if| condition | command | postscript
		// postscript is executed if first part of condition is true, examples:
		// ifvar|hello world|say|hey
		// ifvar|done|battle|main1
		
		List<string> parts = step.Split(new Char[] { '|' }).ToList();
		parts.RemoveRange(0,2); // remove if | condition
		string postscript = String.Join("|", parts);

		RunStep(postscript, "");
	}

	/// <summary>
	/// Dispatches on the first field, and any unknown command is shown as plain text. Commands that
	/// need no user input call GoNextStep themselves to chain onward. A true condition runs its
	/// post-script at the same stepIndex.
	/// </summary>
	async void RunStep (string step, string nextCmd)
	{
		// Step format example: say|hi
		List<string> parts = step.Split(new Char[] { '|' }).ToList();
		string command = parts [0];
		parts.RemoveAt (0);
		canSkip = false;
		string firstArg = parts.Count >= 1 ? parts [0] : "";

		if (command == "say") {
			Say (parts);
			// Runs after the text is set so RefreshButtonNext can hide Next when options were
			// found.
			FetchNextOptions(stepIndex);
			RefreshButtonNext(nextCmd);
		}
		else if (command == "questbattle") {
			// Passes the literal "questbattle" as the battle code.
			Battle (command, stepIndex);
		}
		else if (command == "battle") {
			Battle (parts [0], stepIndex);
		}
		else if (command == "runquest") {
			int qid = int.Parse(parts [0]);
			SetQuest (qid);
		} 
		else if (command == "ensure-item") {
			EnsureItem (parts, stepIndex);
		}
		else if (command == "add-item") {
			AddItem (parts, stepIndex);
		}
		else if (command == "open-shop") {
			OpenShop ();
		}
		else if (command == "label") {
			GoNextStep ();
		}
		else if (command == "goto") {
			GoToLabel (firstArg);
		}
		else if (command == "despawn") {
			npc.Despawn ();
			CloseWindow ();
		}
		else if (command == "return") {
			if (npc.canGossip) {
				ShowGossip();
			} else {
				SetContent ("RETURN CALLED. NPC CANT GOSSIP!");
			}
		}
		else if (command == "endtalk") {
			CloseByUserActionOrScriptEnding ();
		}
		else if (command == "ifvar") {
			if (player.CheckVar (parts [0], parts [1])) {
				RunPostScript (step);
			} else {
				GoNextStep ();
			}
		}
		else if (command == "iflevel") {
			if (player.CheckLevel (parts [0])) {
				RunPostScript (step);
			} else {
				GoNextStep();
			}
		}
		else if (command == "ifnpc") {
			// Parsed through GetQuestId, so "@id" substitution applies to NPC ids too.
			int npcid = GetQuestId(parts [0]);
			if (npc?.core?.id == npcid) {
				RunPostScript (step);
			} else {
				GoNextStep ();
			}
		}

		else if (command == "ifcant") {
			int questId = GetQuestId(parts [0]);

			if (!player.CanStartQuest(questId, false)) {
				RunPostScript (step);
			} else {
				GoNextStep ();
			}

		} 
		else if ((command == "noquest") || (command == "ifready") || (command == "ifquest") || (command == "ifdone")) {
			int questId = GetQuestId(parts [0]);

			// The command name itself tells CheckQuest which quest state to test.
			if (player.CheckQuest(questId, command)) {
				RunPostScript (step);
			} else {
				GoNextStep ();
			}

		} 
		else if (command == "rest") {
			RestUnits ();
		} 
		else if (command == "addquest") {
			int questId = GetQuestId(parts [0]);
			// Awaited so the quest is added before the next step, which may test for it, runs.
			await player.AddQuest (questId, npc.core.id);
			GoNextStep ();
		} 
		else if (command == "turnquest") {
			int questId = GetQuestId(parts [0]);
			// Does not advance; the dialogue stays on this step until something calls ResumeFlow
			// or another step method.
			player.BeginTurnQuest (questId, npc.core.id);
		} 
		else if (command == "setvar") {
			player.SetVar (parts [0], parts [1]);
			GoNextStep ();
		} 
		else {
			SetContent (step);
		}
	}

	/// <summary>
	/// Clears options and this step's tutorial clones before running a line. Only the next line's
	/// command is passed on, so "say" can grey Next when "endtalk" follows. Sizing runs afterwards
	/// because the step may have added options.
	/// </summary>
	void GoStepByIndex (int i)
	{
		Debug.Log ("GoStepByIndex(" + i + ")");
		stepIndex = i;
		waitingOption = false;

		RemoveOptions ();
		transform.EmptyClones (true); // remove tutorials of the step

		Debug.Log ("stepIndex="+stepIndex+", stepMax="+stepMax);

		if (stepIndex > stepMax) {
			Debug.Log ("looks like we're done stepping");
			CloseByUserActionOrScriptEnding ();
		} else {
			string step = currentScript [stepIndex];

			// Look for the next command, check if its canSkip type i.e. endtalk
			string[] nextStepParts = (stepIndex < stepMax ? currentScript [stepIndex + 1] : "").Split (new Char [] { '|' });

			Debug.Log ("step is now " + step);
			RunStep (step, nextStepParts[0]);

			UpdateOptionsSize();
		} 
	}

	public void ResumeFlow ()
	{
		GoNextStep ();
	}

	int GetQuestId(string value)
    {
		if (quest_id != null)
        {
			value = value.Replace("@id", quest_id.ToString());
        }

		return int.Parse(value);
	}

	public void GoToLabel (string label)
	{
		int labelIndex = GetLabelIndex (label);

		if (labelIndex >= 0)
			GoStepByIndex (labelIndex);
	}

	/// <summary>
	/// Matches the exact line "label|name" and returns -1 when it is missing. GoToLabel then does
	/// nothing, leaving the dialogue on the goto step.
	/// </summary>
	int GetLabelIndex (string label)
	{
		return currentScript.FindIndex (x => x == "label|" + label);
	}

	void Say (List<string> parts)
	{
		SetContent (parts [0]);
	}

	void RefreshButtonNext (string nextCmd)
	{
		bool hasOptions = options.Count > 0;
		btnNext.gameObject.SetActive (!hasOptions);

		canSkip = nextCmd != "endtalk";
		btnNext.GetComponentInChildren<Image> ().color = canSkip ? Color.white : UIX.GetColor ("#848484");
	}

	/// <summary>
	/// Recursive lookahead. Each consecutive "option" line adds an entry that remembers its index,
	/// and "label" lines are stepped over. "options|name" continues from the line after that label.
	/// </summary>
	void FetchNextOptions (int i)
	{
		int nextIndex = i + 1;
		if (nextIndex >= currentScript.Count)
			return;
			
		string nextStep = currentScript [nextIndex];
		List<string> nextParts = nextStep.Split (new Char [] { '|' }).ToList();

		if (nextParts [0] == "option") {
			// add dialog option
			AddDialogOption (nextStep, nextIndex);

			// check one line after the option, another option may follow
			FetchNextOptions (nextIndex);
		}

		if (nextParts[0] == "label")
        {
			// label is transparent to the flow, check the next line
			FetchNextOptions(nextIndex);
		}

		if (nextParts[0] == "options")
        {
			// go to a label
			int labelIndex = GetLabelIndex(nextParts[1]);
			FetchNextOptions(labelIndex);
        }
	}

	void SetContent (string content)
	{
		txtContent.text = Translator.Translate (content);
		txtContent.gameObject.ForceShowFast();
	}

	/// <summary>
	/// Calls AfterSend with no callbacks and only a failure message. With items, it lists them and
	/// waits for Next; with none, it advances at once.
	/// </summary>
	void ShowItems (WsGenericData result, List<NewItem> newItems, int step_id)
    {
		result.AfterSend (null, null, "$npc_script_failed (local)");
		if (newItems.Count > 0) {
			SetContent ("$new_itens_received:");
			this.goItemList.transform.Empty ();
			goItemList.ForceShowFast ();

			foreach (NewItem ni in newItems) {
				UIX.Add ("Prefabs/UI/NPCs/NPCItemRow", true, goItemList).GetComponent<NPCItemRow>().SetItem (ni.item, ni.qty);
				CanvasController.Chat ().AddNewItem (ni);
			}
		}
		else {
			GoNextStep ();
		}
    }

	/// <summary>
	/// Does not clear waitingOption; each caller resets it as needed.
	/// </summary>
	void RemoveOptions ()
	{
		options.Clear();
		optionsUsedWidth = 0;
		goOptionsList.transform.Empty ();
		goOptionsList.gameObject.Hide ();
	}

	void AddDialogOption (string step, int index)
	{
		waitingOption = true;
		btnNext.gameObject.SetActive (false);
		goOptionsList.gameObject.Show ();

		List<string> parts = step.Split (new Char [] { '|' }).ToList();

		NpcOptionEntry entry = UIX.Add ("Prefabs/UI/NPCs/NpcOptionEntry", true, goOptionsList).GetComponent<NpcOptionEntry>();
		options.Add(entry);

		// For "option|Sleep|rest|20", the label becomes "Sleep (20g)".
		if (parts [2] == "rest")
			parts [1] += " (" + parts [3] + "g)";

		// The click handler runs the option line's post-script with stepIndex set to the option's
		// index, so the script continues after it.
		entry.SetStep (parts [1], () => OnOptionClicked(step, index));
		entry.SetShortcut(options.Count);
	}

	void AddRestOption (int inn_price)
	{
		AddGenericOption(270f).SetStep($"[$npc_option_rest / {inn_price}g]", () => {
			this.waitingOption = false;
			RestUnits();
		});
	}

	void AddShopOption()
    {
		AddGenericOption(270f).SetStep("[$npc_option_shop]", () => {
			this.waitingOption = false;
			OpenShop();
		});
    }

	/// <summary>
	/// Skips script rows whose quest definition is missing and quests the player cannot interact
	/// with. It also skips quests that neither start at this NPC nor are already held by the
	/// player.
	/// </summary>
	void AddQuestOptions ()
	{
		Debug.Log("AddQuestOptions()");

		int npc_id = this.npc.core.id;
		List<DefQuestScript> quests = Client.DB.quest_script.FindAll (x => x.npc_id == npc_id);
		List<DefQuest> visible = new List<DefQuest>();

		quests.ForEach(delegate (DefQuestScript script)
		{
			DefQuest quest = Client.DB.quest.Find(x => x.id == script.quest_id);
			// quest may be null if it's bad imported
			if (quest == null)
				return;

			// Check if quest should be shown
			if (!this.player.CanInteractQuest(quest.id)) {
				return;
			}

			// This code shows the option if the player can accept it from the current npc
			// or if the player already has this quest
			PlayerQuest player_quest = this.player.GetQuestByQuestId(quest.id);
			if (npc_id != quest.start_npc_id && player_quest == null)
			{
				return;
			}

			visible.Add(quest);
		});

		// Sort by repeatable at the end
		visible.Sort(delegate (DefQuest a, DefQuest b)
		{
			if (a.repeatable == false && b.repeatable == true)
			{
				return -1;
			}
			if (a.repeatable == true && b.repeatable == false)
			{
				return 1;
			}
			return 0;
		});

		visible.ForEach(delegate (DefQuest quest)
		{
			AddQuestOption (quest);
		});
	}

	void AddQuestOption (DefQuest quest, float width = 0f)
    {
		NpcOptionEntry entry = AddGenericOption(width);

		string level = "";
		// The level hint appears only when the quest cannot be started yet and has a level
		// requirement above 0.
		if (!player.CanStartQuest(quest.id, false) && quest.reqlevel > 0)
        {
			level = $"($lvl {quest.reqlevel})";
        }

		entry.SetStep("[$npc_option_quest] " + quest.name + " " + level, () => {
			// Clicking a quest the player cannot start does nothing, and the options stay up.
			if (!player.CanStartQuest(quest.id, false)) {
				return;
			}

			this.waitingOption = false;
			this.SetQuest(quest.id);
		});
		entry.SetQuest(npc, quest);
	}

	/// <summary>
	/// A width of 0 means the option shares the space left over in UpdateOptionsSize.
	/// </summary>
	NpcOptionEntry AddGenericOption(float width = 0)
    {
		this.waitingOption = true;
		this.btnNext.gameObject.SetActive(false);
		this.goOptionsList.gameObject.Show();

		NpcOptionEntry entry = UIX.Add("Prefabs/UI/NPCs/NpcOptionEntry", true, goOptionsList).GetComponent<NpcOptionEntry>();

		entry.width = width;
		this.options.Add(entry);
		entry.SetShortcut(options.Count);

		return entry;
	}

	/// <summary>
	/// Example with widths 270, 270 and 0: spacing is 20, and 20 / 3 gives 6 by integer division.
	/// Used width is 540 and the dynamic width is 1150 - 540 = 610, so the final widths are 264,
	/// 264 and 604.
	/// </summary>
	void UpdateOptionsSize()
    {
		int len = options.Count;
		if (len == 0) return;

		int totalSpacing = 10 * (len - 1);
		int spacingRemoved = totalSpacing / len;

		optionsUsedWidth = 0;
		int zeroWidths = 0;

		options.ForEach(opt => {
			optionsUsedWidth += opt.width;
			if (opt.width == 0)	zeroWidths++;
		});

		float dynamicWidth = zeroWidths > 0 ? (optionsMaxWidth - optionsUsedWidth) / zeroWidths : 0;

		options.ForEach(opt => {
			float w = opt.width;
			if (w == 0) w = dynamicWidth;
			opt.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector3(w - spacingRemoved, 10, 0);
		});

		// Rebuild Layout
		goContent.AddComponent<VerticalLayoutGroupRefresher>();
	}

	void OnOptionClicked (string step, int index)
	{
		RemoveOptions();
		waitingOption = false;
		stepIndex = index;
		RunPostScript (step);
	}

	/// <summary>
	/// Gold is checked locally first; when short, a message shows and closeAfter makes the next
	/// Next close the window. Otherwise controls are suspended during the fade and the server call,
	/// and ProcessRestResult runs through AfterSend's first callback.
	/// </summary>
	async void RestUnits ()
	{
		int gold = player.GetGold ();
		int cost = npc.core.inn_price;
		int npc_id = npc.core.id;

		// NOT ENOUGH GOLD
		if (gold < cost) {
			SetContent ($"$not_enough_gold_action@{cost}@{gold}@$action_rest");
			closeAfter = true;
			return;
		}

		RemoveOptions ();
		SetContent ("ZzZzZz...");

		Controls.Suspend ();
		await CanvasController.Overlay().FadeOverlay (1, "ZzZzZz...", 0.5f);

		WsFallbackData remote = await NPCService.RestUnits (npc_id);

		Controls.Release ();
		remote.AfterSend (() => {
			ProcessRestResult (cost, remote);
		}, "$rest_units_failed (remote)");
	}

	/// <summary>
	/// Gold is deducted and units rested only when the server reports success. The overlay fades
	/// out in every case after a 500 ms pause.
	/// </summary>
	async void ProcessRestResult (int cost, WsFallbackData result)
	{
		player.FallbackData (result);
		Controls.Release ();
		CloseWindow ();
		await Task.Delay (500);

		if (result.status) {
			player.AddGold (-cost, true);
			player.RestUnits ();
		}
		
		await CanvasController.Overlay().FadeOverlay (0, "", 0.5f);
	}

	/// <summary>
	/// Applies the item locally and shows it, then reports this step to the server through
	/// GiveItem.
	/// </summary>
	void AddItem (List<string> parts, int step_id)
	{
		var result = MyPlayer.Get ().AddItems (parts[0], out var newItems);
		ShowItems (result.ToGeneric(), newItems, step_id);
		GiveItem (step_id);
	}

	void EnsureItem (List<string> parts, int step_id)
	{
		var result = MyPlayer.Get ().EnsureItem (parts[0], out var newItems);
		ShowItems (result, newItems, step_id);
		GiveItem (step_id);
	}

	void OpenShop ()
	{
		int npc_id = this.npc.core.id;
		this.CloseWindow();
		CanvasController.Shop().OpenWindow(npc_id);
	}

	/// <summary>
	/// The server response is applied through ProcessResult in AfterSend's second callback.
	/// </summary>
	async void GiveItem (int step_id)
	{
		if (npc == null) {
			// This is here to prevent a bug when server returns a WS failure
			// after the user closed the window on FP
			return;
		}
		
		WsFallbackData remote = await NPCService.PlayerItem (npc.core.id, step_id);
		remote.AfterSend (null, () => {
			ProcessResult (remote);
		}, "$npc_script_failed (remote)");
	}

	/// <summary>
	/// Declining the confirmation closes the window. Otherwise the battle context is recorded and
	/// the battle is requested with this step and quest id, and ProcessBattle then enters it or
	/// restores stepping.
	/// </summary>
	async void Battle (string battlecode, int step_id)
	{
		if (npc == null) {
			// This is here to prevent a bug when server returns a WS failure
			// after the user closed the window on FP
			return;
		}

		bool confirm = await ModalController.Get()
			.WaitConfirm("$npc_battle_title", "$npc_battle_description");
		
		if (!confirm) {
			this.CloseWindow();
			return;
		}
		
		player.SetNPCBattle (npc.core.id, battlecode, quest_id);
		await player.PreBattle ();
		
		WsStartBattleData remote = await NPCService.StartBattle (npc.core.id, step_id, quest_id);
		remote.AfterSend (() => {
			ProcessBattle (remote);
		}, "$npc_script_failed (remote)");
	}

	void ProcessBattle (WsStartBattleData result)
	{
		if (result.status) {
			player.GoBattle (result.battle_id);
		} else {
			player.RestoreStep();
		}
	}

	void ProcessResult (WsFallbackData result)
	{
		MyPlayer.Get().FallbackData (result);
	}
}
