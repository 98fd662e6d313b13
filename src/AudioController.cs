/*
 * Plays background music and sound effects through Unity AudioSources, scaling each volume by the
 * master and per-channel settings from SettingsController and reapplying them when those settings
 * change. Effects are loaded as GameSound assets from Resources paths built from codes, cached,
 * and played on a pool of sources that grows on demand. Music changes go through a fade-out whose
 * callback starts the next track or stops playback. Update drives the fade, the gathering clip
 * cycle and the running step, so all three advance only while this component updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Audio;

public class AudioConfig {
	public BooleanSetting stEnabled;
	public IntSetting stVolume;
	public bool enabled = true;
	public float volume = 1f;
}

/// <summary>
/// Sound set for one gathering code: scode picks the asset names, isteps and idones set how many
/// progress and success clips LoadClips fetches, and the two delays time the loop in
/// AudioController.
/// </summary>
public class GatheringAudioConfig {
	public float delayStart;
	public float delayBetween;
	public List<GameSound> soundsProgress;
	public List<GameSound> soundsSuccess;
	string code;
	int steps;
	int dones;

	public GatheringAudioConfig(float dStart, float dBetween, string scode, int isteps, int idones) {
		delayStart = dStart;
		delayBetween = dBetween;
		code = scode;
		steps = isteps;
		dones = idones;
		soundsProgress = new List<GameSound> ();
		soundsSuccess = new List<GameSound> ();
	}

	/// <summary>
	/// Loads clips numbered from 01 with two-digit padding, e.g. code ore with 3 steps and 2 dones
	/// gives gather_ore_01 to gather_ore_03 and done_ore_01 to done_ore_02; a failed load still
	/// adds null to the list.
	/// </summary>
	public void LoadClips() {
		for (int i = 1; i <= steps; i++) {
			string si = i.ToString ().PadLeft (2, '0');
			GameSound gs = Resources.Load<GameSound> ($"Audio/PROFESSION/gather_{code}_{si}");
			soundsProgress.Add (gs);
		}
		for (int i = 1; i <= dones; i++) {
			string si = i.ToString ().PadLeft (2, '0');
			GameSound gs = Resources.Load<GameSound> ($"Audio/PROFESSION/done_{code}_{si}");
			soundsSuccess.Add (gs);
		}
	}
}


/// <summary>
/// Pairs a clip with its own volume multiplier; PlayEffect folds both into the source volume, and a
/// sound with usable false plays at zero volume.
/// </summary>
[CreateAssetMenu(fileName = "New GameSound", menuName = "GameSound")]
public class GameSound : ScriptableObject {
	[SerializeField]
	public AudioClip clip;
	[SerializeField]
	[Range(0, 8)]
	public float volume = 1f;
	[SerializeField]
	public bool usable = true;
}

public class AudioController : Singleton<AudioController> {

	[SerializeField]
	AudioSource audioMusic;
	/// <summary>
	/// Base levels that every computed music and effect volume is multiplied by before the user
	/// settings apply.
	/// </summary>
	[SerializeField]

	float internalMusicVolume = .3f;
	[SerializeField]
	float internalEffectVolume = .2f;

	[SerializeField]
	AudioMixerGroup UIMixerGroup;
	[SerializeField]
	AudioMixerGroup SFXMixerGroup;

	/// <summary>
	/// GetFreePlayer appends to this pool and nothing removes entries, so it grows to the largest
	/// number of effects that have overlapped.
	/// </summary>
	[SerializeField]
	List<AudioSource> effectPlayers = new List<AudioSource>();

	public static AudioController _this;

	/// <summary>
	/// Keyed by resource path; lookups are bypassed in the editor, and a cached null is reloaded on
	/// the next request.
	/// </summary>
	Dictionary<string, AudioClip> clipCache = new Dictionary<string, AudioClip>();
	Dictionary<string, GameSound> gsfxCache = new Dictionary<string, GameSound>();
	Dictionary<UISoundCode, AudioClip> uiCache = new Dictionary<UISoundCode, AudioClip>();

	List<AudioClip> clipsRunning = new List<AudioClip>();

	/// <summary>
	/// When the static field is unset, falls back to the AudioController on the GameObject named
	/// SingletonCore, and returns null if neither exists.
	/// </summary>
	public static AudioController Get() {
		if (_this == null) {
			GameObject bind = GameObject.Find("SingletonCore");
			if (bind != null) {
				_this = bind.GetComponent<AudioController>();
			}
		}
		return _this;
	}

	public override void Awake() {
		base.Awake();
		AwakeConfig();
		AwakeGathering();
		AwakeRunning();
	}

	void AwakeConfig() {
		RefreshMusicVolume();
		RefreshEffectsVolume();

		SettingsController.RegisterHook(BooleanSetting.AUDIO_MASTER_ENABLED, () => {
			RefreshChannel(AudioChannel.MASTER);
		});
		SettingsController.RegisterHook(IntSetting.AUDIO_MASTER_VOLUME, () => {
			RefreshChannel(AudioChannel.MASTER);
		});
		SettingsController.RegisterHook(BooleanSetting.AUDIO_MUSIC_ENABLED, () => {
			RefreshChannel(AudioChannel.MUSIC);
		});
		SettingsController.RegisterHook(IntSetting.AUDIO_MUSIC_VOLUME, () => {
			RefreshChannel(AudioChannel.MUSIC);
		});
		SettingsController.RegisterHook(BooleanSetting.AUDIO_EFFECT_ENABLED, () => {
			RefreshChannel(AudioChannel.EFFECT);
		});
		SettingsController.RegisterHook(IntSetting.AUDIO_EFFECT_VOLUME, () => {
			RefreshChannel(AudioChannel.EFFECT);
		});

	}

	/// <summary>
	/// Divides the stored integer by 100, so a setting of 50 gives 0.5; an unrecognized channel
	/// gives 0.
	/// </summary>
	public float GetVolume(AudioChannel channel) {
		if (channel == AudioChannel.MASTER) {
			return (float)SettingsController.GetSetting(IntSetting.AUDIO_MASTER_VOLUME) / 100;
		} else if (channel == AudioChannel.MUSIC) {
			return (float)SettingsController.GetSetting(IntSetting.AUDIO_MUSIC_VOLUME) / 100;
		} else if (channel == AudioChannel.EFFECT) {
			return (float)SettingsController.GetSetting(IntSetting.AUDIO_EFFECT_VOLUME) / 100;
		}
		return 0f;
	}

	public bool IsEnabled(AudioChannel channel) {
		if (channel == AudioChannel.MASTER) {
			return SettingsController.GetSetting(BooleanSetting.AUDIO_MASTER_ENABLED);
		} else if (channel == AudioChannel.MUSIC) {
			return SettingsController.GetSetting(BooleanSetting.AUDIO_MUSIC_ENABLED);
		} else if (channel == AudioChannel.EFFECT) {
			return SettingsController.GetSetting(BooleanSetting.AUDIO_EFFECT_ENABLED);
		}
		return false;
	}

	/// <summary>
	/// Returns the cached clip except in the editor, where each call reloads from Resources; a
	/// failed load is logged and the null is stored.
	/// </summary>
	AudioClip GetClip(string path) {
		bool has = clipCache.TryGetValue(path, out AudioClip ac);
		if (Application.isEditor) {
			has = false;
		}
		if (!has || ac == null) {
			ac = Resources.Load<AudioClip>(path);
			if (ac == null) {
				Debug.LogError($"GetClip({path}) FAILED");
			}
			clipCache[path] = ac;
		}
		return ac;
	}

	GameSound GetGameSFX(string path) {
		bool has = gsfxCache.TryGetValue(path, out GameSound gs);
		if (Application.isEditor) {
			has = false;
		}
		if (!has || gs == null) {
			gs = Resources.Load<GameSound>(path);
			if (gs == null) {
				Debug.LogError($"GetGameSFX({path}) FAILED");
			}
			gsfxCache[path] = gs;
		}
		return gs;
	}

	/// <summary>
	/// Reuses the first idle source or adds a new non-looping one to this GameObject; Stop resets a
	/// reused source before the caller sets it up.
	/// </summary>
	private AudioSource GetFreePlayer() {
		AudioSource player = effectPlayers.Find((x) => !x.isPlaying);
		if (player == null) {
			player = gameObject.AddComponent<AudioSource>();
			player.playOnAwake = true;
			player.loop = false;
			effectPlayers.Add(player);
		}
		player.Stop();
		return player;
	}

	private AudioSource PlayEffect(GameSound gsound, bool loop = false, AudioMixerGroup mixer = null) {
		if (gsound == null) {
			return null;
		}
		if (gsound.clip == null) {
			Debug.LogError($"PlayEffect({gsound.name}) clip is null");
			return null;
		}

		// If the same clip is already playing, that source restarts from the beginning with the
		// new mixer and volume instead of layering a second copy.
		AudioSource playSame = effectPlayers.Find((x) => x.isPlaying && x.clip == gsound.clip);
		if (playSame != null) {
			playSame.Stop();
			playSame.outputAudioMixerGroup = mixer;
			RefreshEffectsVolume(playSame, gsound);
			playSame.Play();
			return playSame;
		}

		AudioSource player = GetFreePlayer();
		player.outputAudioMixerGroup = mixer;
		RefreshEffectsVolume(player, gsound);
		player.loop = loop;
		player.clip = gsound.clip;
		player.Play();
		return player;
	}

	/// <summary>
	/// Volume is only the internal effect level times the argument, without the master and effect
	/// settings or enabled flags, and a later refresh of all effect sources replaces it.
	/// </summary>
	public void PlayRawEffect(AudioClip clip, float volume) {
		AudioSource player = GetFreePlayer();
		player.outputAudioMixerGroup = SFXMixerGroup;
		player.clip = clip;
		player.volume = internalEffectVolume * volume;
		player.Play();
	}

	/// <summary>
	/// With a player, sets that one source including the GameSound multiplier; without one, sets
	/// every pooled source to the base volume. Example: 0.2 internal, effect 50, master 80 gives
	/// 0.2 × 0.5 × 0.8 = 0.08, a GameSound volume of 2 makes it 0.16, and either channel disabled
	/// forces 0.
	/// </summary>
	void RefreshEffectsVolume(AudioSource player = null, GameSound gsound = null) {
		float volume = internalEffectVolume * GetVolume(AudioChannel.EFFECT) * GetVolume(AudioChannel.MASTER);

		if (!IsEnabled(AudioChannel.MASTER)) volume = 0;
		if (!IsEnabled(AudioChannel.EFFECT)) volume = 0;

		if (player != null) {
			if (gsound != null) {
				volume *= gsound.volume;
				if (!gsound.usable) {
					volume = 0;
				}
			}

			player.volume = volume;
		} else {
			effectPlayers.ForEach(a => a.volume = volume);
		}
	}

	GameSound GetUIGameSound(UISoundCode code) {
		if (code == UISoundCode.NONE) {
			return null;
		}
		return GetGameSFX($"Audio/UI/{code.ToString().ToLower()}");
	}

	public void PlayUISound(UISoundCode code, bool loop = false) {
		if (code == UISoundCode.NONE) {
			return;
		}
		GameSound gs = GetUIGameSound(code);
		PlayEffect(gs, loop, UIMixerGroup);
	}

	/// <summary>
	/// Stops every pooled source playing that sound's clip, looping or not.
	/// </summary>
	public void StopUISound(UISoundCode code) {
		if (code == UISoundCode.NONE) {
			return;
		}
		GameSound sound = GetUIGameSound(code);
		// Matches sources that are playing the audio clip held by this GameSound.
		List<AudioSource> players = effectPlayers.FindAll((x) => x.isPlaying && sound != null && x.clip == sound.clip);
		players.ForEach(x => x.Stop());
	}

	/// <summary>
	/// runMaxStep follows the list length, so the step index wraps over exactly these six entries.
	/// </summary>
	private void AwakeRunning() {
		clipsRunning = new List<AudioClip>() {
			Resources.Load<AudioClip>("Audio/RUNNING/asphalt_01"),
			Resources.Load<AudioClip>("Audio/RUNNING/asphalt_02"),
			Resources.Load<AudioClip>("Audio/RUNNING/asphalt_03"),
			Resources.Load<AudioClip>("Audio/RUNNING/asphalt_04"),
			Resources.Load<AudioClip>("Audio/RUNNING/asphalt_07"),
			Resources.Load<AudioClip>("Audio/RUNNING/asphalt_08"),
		};
		runMaxStep = clipsRunning.Count;
	}
	float runStepDuration = .5f;
	bool running = false;
	int runStep;
	int runMaxStep;
	float runTimer;

	public void StartRunning() {
		running = true;
		runStep = -1;
		// Starting 0.2 s short of a full step makes the first step fire 0.2 s after starting, then
		// every 0.5 s.
		runTimer = runStepDuration - .2f;
	}

	public void StopRunning() {
		running = false;
	}

	private void PlayRunningStep() {
	}

	private void UpdateRunning(float delta) {
		if (!running) {
			return;
		}

		runTimer += delta;
		// A loop rather than an if, so a long frame still counts each elapsed interval: timer 0.3
		// plus a 1.1 s frame gives 1.4, two steps, 0.4 left.
		while (runTimer >= runStepDuration) {
			runTimer -= runStepDuration;
			runStep = (runStep + 1) % runMaxStep;
			PlayRunningStep();
		}
	}

	/// <summary>
	/// Keyed by the code passed to StartGathering; isteps and idones must match the numbered assets
	/// LoadClips looks for.
	/// </summary>
	private Dictionary<string, GatheringAudioConfig> configsGathering = new Dictionary<string, GatheringAudioConfig>() {{
		"g_herbalist",
		new GatheringAudioConfig(dStart: .5f, dBetween: 1.4f, scode: "herb", isteps: 1, idones: 1)
	}, {
		"g_miner",
		new GatheringAudioConfig(dStart: .4f, dBetween: 1.2f, scode: "ore", isteps: 3, idones: 2)
	}, {
		"g_woodcutter",
		new GatheringAudioConfig(dStart: .35f, dBetween: 1.2f, scode: "wood", isteps: 2, idones: 1)
	}};

	private void AwakeGathering() {
		configsGathering.Keys.ToList().ForEach(code => {
			configsGathering[code].LoadClips();
		});
	}

	/// <summary>
	/// One set of gathering state shared by start, update and stop, so only one gathering sound
	/// runs at a time.
	/// </summary>
	bool delaying = false;
	bool gathering = false;
	float dtGathering = 0;
	float dtGatheringDuration = 0;
	int indexClipGathering;
	GatheringAudioConfig cfgGather;

	/// <summary>
	/// Async so the start delay does not block the caller; an unknown code logs an error and
	/// returns before gathering is set.
	/// </summary>
	public async void StartGathering(string code) {
		if (!configsGathering.TryGetValue(code, out cfgGather)) {
			Debug.LogError($"trying to start gathering sound with bad code ({code})");
			return;
		}

		gathering = true;
		if (cfgGather.delayStart != 0f) {
			delaying = true;
			await Task.Delay(cfgGather.delayStart.ToMs());
			delaying = false;
		}
		// StopGathering may run during the delay, and this check keeps a cancelled start from
		// playing its first clip.
		if (!gathering) {
			return;
		}

		indexClipGathering = 0;
		PlayGathering();
	}

	void PlayGathering() {
		GameSound gs = cfgGather.soundsProgress[indexClipGathering];
		this.PlayEffect(gs);
		dtGathering = 0;
		// The next clip is due after delayBetween seconds, never less than 0.2.
		dtGatheringDuration = Math.Max(.2f, cfgGather.delayBetween);
	}

	/// <summary>
	/// Clears the flag even during the start delay, cancelling a pending start; with completed true
	/// it also plays the sound GetRandom returns from the success list of the last config used.
	/// </summary>
	public void StopGathering(bool completed) {
		gathering = false;
		if (cfgGather == null) {
			return;
		}
		if (completed) {
			this.PlayEffect(cfgGather.soundsSuccess.GetRandom());
		}
	}

	void UpdateGathering(float delta) {
		if (!gathering) return;
		if (delaying) return;
		dtGathering += delta;
		if (dtGathering >= dtGatheringDuration) {
			// Cycles the progress clips, e.g. three miner clips play indices 0, 1, 2, 0 and so on.
			indexClipGathering = (indexClipGathering + 1) % cfgGather.soundsProgress.Count;
			PlayGathering();
		}
	}

	/// <summary>
	/// Codes are group:kind. weapon:bow plays Bow_Charge_1 then Bow_Release 500 ms later, an
	/// unknown kind in the weapon or hit group plays nothing, and any other code is used whole as
	/// the Audio/SFX resource name.
	/// </summary>
	public void PlaySFX(string code) {
		if (code == null || code == "") return;

		string[] parts = code.Split(':');
		string group = parts.Length > 0 ? parts[0] : "";
		string kind = parts.Length > 1 ? parts[1] : "";
		if (group == "weapon") {
			if (kind == "bow") {
				this.PlayerBattleSFX("Bow_Charge_1", 500, "Bow_Release");
			}
			if (kind == "staff") {
				this.PlayerBattleSFX("Staff_Charge");
			}
			if (kind == "sword") {
				this.PlayerBattleSFX("Club_3", 400, "Sword_Stab_Flesh_1");
			}
			if (kind == "spear") {
				this.PlayerBattleSFX("Spear_Stab_2");
			}
		} else if (group == "hit") {
			if (kind == "bow") {
				this.PlayerBattleSFX("Hit_Bow");
			}
			if (kind == "staff") {
				this.PlayerBattleSFX("Hit_Magic");
			}
		} else {
			this.PlayerBattleSFX(code);
		}
	}

	/// <summary>
	/// The second sound plays after the wait whatever else has started meanwhile, since nothing
	/// awaits or cancels this call.
	/// </summary>
	public async void PlayerBattleSFX(string code, int mswait, string code2) {
		this.PlayerBattleSFX(code);
		await Task.Delay(mswait);
		this.PlayerBattleSFX(code2);
	}

	public void PlayerBattleSFX(string code) {
		GameSound gsound = GetGameSFX($"Audio/SFX/{code}");
		PlayEffect(gsound, false, SFXMixerGroup);
	}

	MusicCode musicPlaying = MusicCode.NONE;

	/// <summary>
	/// Cancels any fade first so its pending callback cannot stop or replace the track started
	/// here.
	/// </summary>
	public void PlayMusic(MusicCode code, bool loop) {
		if (code == MusicCode.NONE) {
			return;
		}
		musicPlaying = code;
		CancelFadingOutMusic();

		AudioClip ac = GetClip($"Audio/BGM/{code.ToString().ToLower()}");

		audioMusic.loop = loop;
		audioMusic.clip = ac;
		RefreshMusicVolume();
		audioMusic.Play();
	}

	void RefreshMusicVolume() {
		float volume = internalMusicVolume * GetVolume(AudioChannel.MUSIC) * GetVolume(AudioChannel.MASTER);

		if (!IsEnabled(AudioChannel.MASTER)) {
			volume = 0;
		}
		if (!IsEnabled(AudioChannel.MUSIC)) {
			volume = 0;
		}

		SetAudioMusicVolume(volume);
	}

	private void SetAudioMusicVolume(float volume) {
		if (audioMusic == null) return;
		audioMusic.volume = volume;
	}

	/// <summary>
	/// Resetting the code lets a later ChangeMusic to the same track play it again, and the cleared
	/// clip makes ChangeMusic switch without fading.
	/// </summary>
	public void StopMusic() {
		audioMusic.Pause();
		audioMusic.clip = null;
		musicPlaying = MusicCode.NONE;
	}

	/// <summary>
	/// Fades the current track over fadeOut seconds and starts the new one from the fade callback;
	/// a matching track code returns early, and with no clip loaded the switch happens at once.
	/// </summary>
	public void ChangeMusic(MusicCode music, bool loop, float fadeOut = 2) {
		if (music == MusicCode.NONE) {
			return;
		}
		if (music == this.musicPlaying) {
			return;
		}

		fadeOutCallback = () => {
			fadeOutCallback = null;
			PlayMusic(music, loop);
		};

		if (audioMusic.clip == null) {
			fadeOutCallback();
		}
		else {
			StartFadingOutMusic(fadeOut);
		}
	}

	public void FadeOutMusic(float fadeOut = 1) {
		fadeOutCallback = () => {
			fadeOutCallback = null;
			StopMusic();
		};
		StartFadingOutMusic(fadeOut);
	}

	/// <summary>
	/// The callback runs once when the fade completes and must be set before StartFadingOutMusic,
	/// which calls it directly when the duration is 0.
	/// </summary>
	bool fadingOut = false;
	Action fadeOutCallback;
	float fadeOutTimer = 0;
	float fadeOutDuration = 0;

	float fadeOutStartingVolume;

	private void StartFadingOutMusic(float fadeOut) {
		if (fadeOut == 0) {
			fadeOutCallback();
			return;
		}

		this.fadeOutTimer = 0;
		this.fadeOutDuration = fadeOut;
		// The fade starts from the current source volume, so a fade begun mid-fade continues
		// downward from where it is.
		this.fadeOutStartingVolume = this.audioMusic.volume;
		this.fadingOut = true;
	}

	private void CancelFadingOutMusic() {
		fadeOutCallback = null;
		fadingOut = false;
	}

	/// <summary>
	/// Only shortens the remaining time: with duration 2 and timer 0.5, passing 0.5 sets the
	/// duration to 1.0 while 3 leaves it unchanged; 0 ends the fade and runs the callback at once.
	/// </summary>
	public void ChangeFaster(float newMissingTime) {
		if (!fadingOut) return;
		if (fadeOutCallback == null) return;
		if (newMissingTime == 0) {
			fadingOut = false;
			fadeOutCallback();
			return;
		}
		if (fadeOutDuration - fadeOutTimer > newMissingTime) {
			fadeOutDuration = fadeOutTimer + newMissingTime;
		}
	}

	private void UpdateMusic(float delta) {
		if (!fadingOut) {
			return;
		}

		fadeOutTimer += delta;

		// Linear ramp: from 0.3 over 2 s, one second in gives 0.3 × (1 − 0.5) = 0.15; the ratio is
		// capped at 1 so the volume stops at 0.
		float ratio = Mathf.Min(fadeOutTimer / fadeOutDuration, 1);
		SetAudioMusicVolume(fadeOutStartingVolume * (1 - ratio));
		if (ratio >= 1) {
			fadingOut = false;
			fadeOutCallback();
		}
	}

	public void SetEnabled(AudioChannel channel, bool flag) {
		if (channel == AudioChannel.MASTER) {
			SettingsController.SetSetting(BooleanSetting.AUDIO_MASTER_ENABLED, flag);
		}
		if (channel == AudioChannel.MUSIC) {
			SettingsController.SetSetting(BooleanSetting.AUDIO_MUSIC_ENABLED, flag);
		}
		if (channel == AudioChannel.EFFECT) {
			SettingsController.SetSetting(BooleanSetting.AUDIO_EFFECT_ENABLED, flag);
		}
		RefreshChannel(channel);
	}

	public bool ToggleEnabled(AudioChannel channel) {
		bool nowEnabled = !IsEnabled(channel);
		SetEnabled(channel, nowEnabled);
		return nowEnabled;
	}

	public void SetVolume(AudioChannel channel, int value) {
		if (channel == AudioChannel.MASTER) {
			SettingsController.SetSetting(IntSetting.AUDIO_MASTER_VOLUME, value);
		}
		if (channel == AudioChannel.MUSIC) {
			SettingsController.SetSetting(IntSetting.AUDIO_MUSIC_VOLUME, value);
		}
		if (channel == AudioChannel.EFFECT) {
			SettingsController.SetSetting(IntSetting.AUDIO_EFFECT_VOLUME, value);
		}
		RefreshChannel(channel);
	}

	/// <summary>
	/// Master feeds both music and effect volumes, so a change to it refreshes both.
	/// </summary>
	private void RefreshChannel(AudioChannel channel) {
		if (channel == AudioChannel.MASTER || channel == AudioChannel.EFFECT) {
			RefreshEffectsVolume();
		}
		if (channel == AudioChannel.MASTER || channel == AudioChannel.MUSIC) {
			RefreshMusicVolume();
		}
	}

	/// <summary>
	/// One frame delta drives the music fade, the running steps and the gathering loop.
	/// </summary>
	void Update() {
		float dTime = Time.deltaTime;
		UpdateMusic(dTime);
		UpdateRunning(dTime);
		UpdateGathering(dTime);
	}

}
