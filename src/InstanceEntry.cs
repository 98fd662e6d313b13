/*
 * Displays one dungeon instance row. SetEntry stores the progress and requests a refresh, and the
 * refresh handler writes the dungeon name, the owner, the time left until expiry and goals done
 * out of total.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InstanceEntry : StereoBehaviour {
  [SerializeField] Image imgDungeon;
  [SerializeField] TextMeshProUGUI txtDungeon;
  [SerializeField] TextMeshProUGUI txtOwner;
  [SerializeField] TextMeshProUGUI txtDate;
  [SerializeField] TextMeshProUGUI txtProgress;
  /// <summary>
  /// Null until SetEntry is called. While it is null, refreshes do nothing.
  /// </summary>
  InstanceProgress progress = null;

  public override string GetLogKey() { return "InstanceEntry"; }

  
  void Start() { }

  public void SetEntry(InstanceProgress value) {
    this.progress = value;
    this.ExecRefresh(1);
  }

  public void RefreshPosition() {
    this.RequestRefresh(0);
  }

  protected override void OnRefreshRequested(List<int> types) {
    if (this.progress == null) return;

    DateTime now = DateTime.UtcNow;
    double hours = (this.progress.core.expires_at - now).TotalHours;
    double minutes = (this.progress.core.expires_at - now).TotalMinutes;
    string dTime = "minutes";
    double dValue = minutes;

    // Above 1.5 hours the time is shown in hours, otherwise in minutes, rounded to the nearest
    // whole number. For example, 2.4 hours shows 2 hours, while 80 minutes (about 1.33 hours)
    // shows 80 minutes.
    if (hours > 1.5) {
      dTime = "hours";
      dValue = hours;
    }

    this.gameObject.name = $"{this.progress.dungeon.name}(Clone)";
    this.txtDungeon.text = this.progress.dungeon.name;
    // A missing owner is shown as "???".
    this.txtOwner.text = "$owner".Translate() + ": " + (this.progress.owner?.charname ?? "???");
    this.txtDate.text = ("$open_for_" + dTime + "@" + Mathf.RoundToInt((float)dValue).ToString()).Translate();
    this.txtProgress.text = $"{this.progress.qty_done}/{this.progress.qty_all}";
  }
}
