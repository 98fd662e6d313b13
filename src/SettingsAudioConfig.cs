/*
 * Audio volume slider for one channel that reads from and writes to AudioController instead of a
 * stored IntSetting.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsAudioConfig : SettingsToggleSlider
{
    [SerializeField] AudioChannel channel; 
    
    public override string GetLogKey()
    {
        return "SettingsAudioConfig";
    }

    protected override int GetInitialValue()
    {
        // The stored volume is a fraction, scaled to a percent, so 0.5 shows as 50.
        float volume = AudioController.Get().GetVolume(channel);
        return Mathf.RoundToInt(volume * 100);
    }

    protected override void OnClickEnabled(bool flag)
    {
        AudioController.Get().SetEnabled(channel, flag);
    }

    protected override void OnSliderChanged(float newvalue)
    {
        // The rounded percent goes straight to AudioController for this channel.
        value = Mathf.RoundToInt(newvalue);
        AudioController.Get().SetVolume(channel, value);
        RequestRefresh();
    }
}
