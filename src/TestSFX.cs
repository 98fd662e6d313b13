/*
 * Replays a card's sound and animation sequence between a caster unit and a target unit. Start
 * places the two units and wires the dropdowns and buttons. It also starts loading the database
 * without waiting for it. The job and card dropdowns are filled from Client.DB, and their chosen
 * indexes are kept in GameData. The cards list mirrors the card options by index. RunTest fires
 * the inspector audio entries, then runs the card's animations group by priority, using
 * animationBusy to wait for each group before starting the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TestSFX : TestController {

	[SerializeField] private TMP_Dropdown dropdownJobs;
	[SerializeField] private TMP_Dropdown dropdownCards;
	[SerializeField] private Button btnPlay;
	[SerializeField] private Button btnReload;
	/// <summary>
	/// Sounds edited in the inspector; RunTest starts them all together, and each plays after its
	/// own delay.
	/// </summary>
	[SerializeField] public List<TestSFXAudioEntry> audios = new List<TestSFXAudioEntry>();

	private AudioController aCtrl;
	
	/// <summary>
	/// Maps unit codes to sprite paths; NewSprite throws KeyNotFoundException for a code not listed
	/// here.
	/// </summary>
	private Dictionary<string,string> codePaths = new Dictionary<string,string>(){
		{"cleric", "Humans/clericgariot/default/clericgariot-default"},
		{"paladin", "Humans/paladinolea/default/paladinolea-default"},
		{"goblin", "Goblins/assaulter/default/assaulter-default"}
	};
	/// <summary>
	/// Parallel to the dropdownCards options: cards[i] is the card shown as option i.
	/// </summary>
	private List<DefCard> cards = new List<DefCard>();
	private List<SpriteController> sprs = new List<SpriteController>();
	private SpriteController sprCaster;
    private SpriteController sprTarget;

	/// <summary>
	/// Count of ExecAnimation calls still running; RunTest waits for it to reach 0 between priority
	/// groups.
	/// </summary>
	private int animationBusy;

	private void Start () {
		Debug.Log("TestSFX.Start()");
		this.aCtrl = AudioController.Get();
		// Must come before the dropdown setup, whose job refresh reconfigures sprCaster.
		AddSprites();
        // Not awaited: Start returns while the client connects and loads the database, and the
        // dropdowns fill in later.
        SetupDropdowns();
		dropdownJobs.onValueChanged.AddListener(OnJobDropdownChanged);
		dropdownCards.onValueChanged.AddListener(OnCardDropdownChanged);
        btnPlay.onClick.AddListener(RunTest);
        btnReload.onClick.AddListener(ReloadDB);
    }

    private async Task SetupDropdowns() {
		await Client.Get().WaitOpen();
		await Client.LoadDB();
		SetupDropdownJobs();
		RefreshDropdownCards();
    }

    /// <summary>
    /// Reloads the database and refills both dropdowns before replaying the selected card.
    /// </summary>
    private async void ReloadDB() {
        await SetupDropdowns();
		RunTest();
    }

    private void SetupDropdownJobs() {
        dropdownJobs.ClearOptions();
        dropdownJobs.options.Clear();
        // Options follow the order of Client.DB.job, so the dropdown value indexes that list
        // directly.
        Client.DB.job.ForEach(job=> {
			TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData() {
				text = job.name_enus
			};
			dropdownJobs.options.Add(option);
		});
		dropdownJobs.value = GameData.GetInt(DataPrefix.TESTS, "dropjob");
		dropdownJobs.RefreshShownValue();
		RefreshCasterSprite();
    }

	private void RefreshDropdownCards() {
		Debug.Log("SetupDrowndownCards()");
		dropdownCards.ClearOptions();
		dropdownCards.options.Clear();
		cards.Clear();
		// Cards linked to this job through job_skill come first with a J tag, then cards linked to
		// no job with a G tag.
		int job_id = Client.DB.job[dropdownJobs.value].id;
		List<DefCard> lstJobCards = Client.DB.card.FindAll(card=> 
			Client.DB.job_skill.Exists(jskill=> jskill.card_id==card.id && jskill.job_id==job_id)
		);
		AddCardsToDropdown("J",lstJobCards);

		List<DefCard> lstGenericCards = Client.DB.card.FindAll(card=> 
			!Client.DB.job_skill.Any(jskill=> jskill.card_id==card.id)
		);
		AddCardsToDropdown("G",lstGenericCards);

		// Restores the card index saved by RunTest or OnCardDropdownChanged.
		dropdownCards.value = GameData.GetInt(DataPrefix.TESTS, "dropcard");
    }

	private void AddCardsToDropdown (string prefix, List<DefCard> list) {
		list.ForEach(card=> {
			// Skips a card that is already listed, so option positions stay in step with cards.
			if (cards.Contains(card)) {
				return;
			}
			TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData() {
				text = "["+prefix+"] "+card.name_enus
			};
			cards.Add(card);
			dropdownCards.options.Add(option);
		});
	}

	private void RefreshCasterSprite() {
		Debug.Log("RefreshCasterSprite()");
		DefJob job = Client.DB.job[dropdownJobs.value];
		Debug.Log("job? "+job.name_enus);
		Debug.Log("image "+job.GetImage("default"));
		// Reloads the caster's art from the job's default image; the target unit stays unchanged.
		this.sprCaster.SetupBasicUnit(job.GetImage("default"));
        this.sprCaster.SetIdle();
        this.sprCaster.SetRunning();
	}

	private void AddSprites () {
		// The callbacks run synchronously, so sprCaster (at 7,14) and sprTarget (at 4,14) are set
		// when AddSprites returns.
		NewSprite("paladin", new Vector3Int(7,14,0), spr => {
            string facing = "FL";
            spr.SetFacing(facing);
            spr.SetRunning();
			this.sprCaster = spr;
        });

        NewSprite("goblin", new Vector3Int(4,14,0), spr => {
            string facing = "BR";
            spr.SetFacing(facing);
            spr.SetRunning();
            this.sprTarget = spr;
        });
	}

    private void NewSprite (string code, Vector3Int coord, Action<SpriteController> callback) {		
		GridController gridCtrl = GridController.Get();
		SpriteController spr = UIX.Add("Prefabs/Characters/BasicUnit", false, gridCtrl.gameObject).GetComponent<SpriteController>();
		spr.SetupBasicUnit(codePaths[code]);
		spr.SetByCell(coord, true);
		spr.gameObject.name = code;
		sprs.Add(spr);
		callback(spr);
    }

	private void ExecuteAudios () {
		// Each entry is an async void call, so all entries start at once and their delays overlap
		// rather than add up; for example, delays of 0 and 300 play the second clip 300 ms after
		// the first.
		audios.ForEach(ExecuteAudioEntry);
	}
	private async void ExecuteAudioEntry (TestSFXAudioEntry entry) {
		int waitBefore = entry.waitBefore;
		if (waitBefore>0) {
			// Task.Delay counts in milliseconds.
			await Task.Delay(waitBefore);
		}
		aCtrl.PlayRawEffect(entry.clip,entry.volume);
	}

	private async void RunTest () {
		// The dropdown value indexes cards, which RefreshDropdownCards keeps in step with the
		// options.
		DefCard card = cards[this.dropdownCards.value];
		GameData.SetInt(DataPrefix.TESTS, "dropcard", this.dropdownCards.value);
        this.sprs.ForEach(spr=> {
            spr.SetZFocus(true);
        });
		// Not awaited, so the sounds run alongside the animations.
		ExecuteAudios();
		List<DefCardAnimation> animations = Client.DB.card_animation.FindAll(x=>x.card_id==card.id);
		Debug.Log("animations="+animations.Count);
		while (animations.Count > 0) {
			// Sorts by ascending priority; the lowest remaining value forms the next group.
			animations.Sort((a,b) => a.priority-b.priority);
			int forPriority = animations[0].priority;
			List<DefCardAnimation> lstAnimations = animations.FindAll(a=> a.priority == forPriority);
			int totalWait = 0;
			foreach (DefCardAnimation ani in lstAnimations) {
				// The group waits for its longest wait_before plus wait_after; for example, pairs
				// (100, 200) and (50, 400) give 450 ms.
				int waitBoth = ani.wait_before + ani.wait_after;
				if (waitBoth > totalWait) {
					totalWait = waitBoth;
				}
				// Started without awaiting, so every animation in the group runs at the same time.
				ExecAnimation(ani);
				animations.Remove(ani);
			}
			await Task.Delay(totalWait);
			// After the fixed wait, checks every 10 ms until all started animations have finished.
			while(animationBusy > 0) {
				await Task.Delay(10);
			}
		}
        // Runs only after every priority group has finished, undoing the focus set at the start.
        this.sprs.ForEach(spr=> {
            spr.SetZFocus(false);
            spr.ResumeState();
        });
	}

	private async void ExecAnimation (DefCardAnimation ani) {
		// Incremented before the first await, so RunTest counts this animation as running during
		// its delays.
		animationBusy++;
		if (ani.wait_before != 0) {
			await Task.Delay(ani.wait_before);
		}
		List<SpriteController> lstSpr = new List<SpriteController>();
		// A caster value selects the caster unit, and cell or target selects the target unit; any
		// other value leaves the list empty, so only the sound plays.
		if (ani.unit == "caster") {
			lstSpr.Add(this.sprCaster);
		}
		if (ani.unit == "cell" || ani.unit == "target") {
			lstSpr.Add(this.sprTarget);
		}
		aCtrl.PlaySFX(ani.sfx);
		if (ani.type == "state") {
			lstSpr.ForEach(ctrl=> {
				string state = ani.code;
				ctrl.SetStateAnimated(state);
			});
		}
		if (ani.type == "vfx") {
			lstSpr.ForEach(ctrl=> {
				// The effect uses the caster's facing even when it is shown on the target.
				ctrl.ShowVFX(ani.code, ani.flags, ani.vfx_delay, sprCaster.facing);
			});
		}
		int waitAfter = ani.wait_after;
		if (waitAfter > 0) {
			await Task.Delay(waitAfter);
		}
		animationBusy--;
	}

	private void OnJobDropdownChanged (int index) {
		GameData.SetInt(DataPrefix.TESTS, "dropjob", index);
		RefreshCasterSprite();
		// The card list is rebuilt last because its job cards depend on the newly selected job.
		RefreshDropdownCards();
	}

	private void OnCardDropdownChanged (int index) {
		GameData.SetInt(DataPrefix.TESTS, "dropcard", index);
	}

	public void AdjustVolume (float add) {
		// Shifts every entry's volume by the same amount, then replays so the change can be heard.
		this.audios.ForEach(a=>a.volume+=add);
		RunTest();
	}
}

/// <summary>
/// Serializable so that entries appear in TestSFX's inspector list; Range only limits the inspector
/// sliders.
/// </summary>
[Serializable]
public class TestSFXAudioEntry {
	[SerializeField] public AudioClip clip;
	/// <summary>
	/// Milliseconds before this clip plays, counted from when RunTest starts it.
	/// </summary>
	[SerializeField] [Range(0,5000)] public int waitBefore;
	[SerializeField] [Range(0,5)] public float volume = 1f;
	[SerializeField] public bool enabled = true;
}
