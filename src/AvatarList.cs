/*
 * Builds avatar tiles from the avatar definitions in Client.DB and matches each to the player's
 * own data for that avatar. Tiles are created once per avatar id and reused on later rebuilds,
 * where only level and experience change. Avatars the player has no record of are skipped when
 * showLocked is false. Clicking a tile marks it alone as selected and passes it to the callback
 * given to Setup or SetOnClick.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class AvatarList : MonoBehaviour
{
    [SerializeField] private GameObject goList;
    [SerializeField] private GameObject prefabAvatarEntry;
    /// <summary>
    /// Built tiles, searched by avatar id so a rebuild never adds a second tile for the same
    /// avatar.
    /// </summary>
    [SerializeField] private List<AvatarEntry> entries;

    private Action<AvatarEntry> onClickEntry;
    private bool showLocked = true;

    public void SetShowLocked(bool flag)
    {
        showLocked = flag;
        // Rebuilds at once only if tiles already exist; otherwise the flag takes effect on the
        // next build.
        if (entries?.Count > 0) { SetupList(); }
    }

    public void Setup(Action<AvatarEntry> action)
    {
        // A null action keeps the current callback.
        if (action != null) { SetOnClick(action); }
        SetupList();
    }

    private void SetupList()
    {
        SetAvatarList();
        SelectFirstAvatar();
    }

    public void Empty()
    {
        if (entries == null || entries.Count == 0)
        {
            goList.Empty();
            entries.Clear();
        }
    }

    public void SetAvatarList()
    {
        Empty();
        Client.DB.avatar.ForEach(SetAvatarEntry);
    }

    public void SetOnClick(Action<AvatarEntry> action)
    {
        onClickEntry = action;
    }

    private void SetAvatarEntry(DefAvatar data)
    {
        PlayerAvatar pAvatar = MyPlayer.Get().GetAvatar(data.id);
        // A null record means the player has not obtained this avatar.
        if (pAvatar == null && !showLocked) { return; }

        AvatarEntry entry = entries.Find(x => x.id == data.id);
        if (entry == null)
        {
            entry = UIX.Add(prefabAvatarEntry, goList).Unclone().GetComponent<AvatarEntry>();
            entry.SetData(data);
            // Each new tile reports itself through OnClickAvatar, which handles selection and the
            // callback.
            entry.SetAction(() => { OnClickAvatar(entry); });
            entries.Add(entry);
        }

        // Without a player record the tile gets level 0 and experience 0, so it shows as locked.
        entry.SetLevel(
            pAvatar != null ? pAvatar.core.level : 0,
            pAvatar != null ? pAvatar.core.experience : 0
        );
    }

    public void SelectFirstAvatar()
    {
        // Picks the first tile with a non-negative id; if there is none, null is passed on and no
        // tile stays selected.
        AvatarEntry toselect = entries.Find(x => x.id >= 0);
        OnClickAvatar(toselect);
    }

    public void OnClickAvatar(AvatarEntry entry)
    {
        // With a null entry, no tile matches and every tile is deselected.
        entries.ForEach(e => { e.SetSelected(e.id == entry?.id); });
        onClickEntry?.Invoke(entry);
    }
}
