/*
 * Settings page listing the player's dungeon instances. SetList clears the table, enables the
 * reset button only when instances exist, sorts them and adds one InstanceEntry per instance. It
 * runs on Awake and on every OnEnable. Reset asks for confirmation and calls InstanceService. On
 * success it replaces the player's instances and rebuilds the list. Any server warnings are shown
 * afterwards, whether or not the reset succeeded.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class InstancesContent : SettingsContent {
  [SerializeField] GameObject goTable;
  [SerializeField] Button btnResetInstances;
  [SerializeField] GameObject prefabEntry;
  MyPlayer player;
  List<InstanceEntry> entries = new List<InstanceEntry>();

  void Awake() {
    this.player = MyPlayer.Get();

    this.btnResetInstances.onClick.AddListener(this.OnResetClick);
    this.SetList();
  }

  public override void OnEnable() {
    Debug.Log("INSTANCES ENABLE");
    this.RequestTranslate();
    this.SetList();
  }

  private void SetList() {
    this.goTable.Empty();
    this.entries.Clear();
    // Reads the player captured in Awake.
    List<InstanceProgress> ipgs = this.player.instances;
    this.UpdateButtonState(ipgs);

    // Sorts the player's own list in place by descending id, so ids 3, 7, 5 become 7, 5, 3.
    ipgs.Sort((a, b) => {
      return b.core.id - a.core.id;
    });

    ipgs.ForEach(this.AddEntry);
  }

  private void UpdateButtonState(List<InstanceProgress> list) {
    this.btnResetInstances.interactable = list.Count > 0;
  }

  private void AddEntry(InstanceProgress progress) {
    InstanceEntry entry = UIX.Add(this.prefabEntry, this.goTable).GetComponent<InstanceEntry>();
    entry.SetEntry(progress);
    entries.Add(entry);
  }

  private async void OnResetClick() {
    bool confirm = await ModalController.Get().WaitConfirm(
      "$reset_instances_label",
      "$reset_instances_description"
    );

    if (!confirm) return;
    WsHelper.BeforeSend("$resetting_instances");
    WsResetInstancesData remote = await InstanceService.ResetInstances();

    await remote.AfterSend(() => this.ProcessResetResult(remote), "$reset_instances_failed (remote)");
  }

  private async void ProcessResetResult(WsResetInstancesData result) {
    MyPlayer player = MyPlayer.Get();

    if (result.status) {
      player.SetInstances(result.instances);
      this.SetList();
    }

    CanvasController.Overlay().HideOverlay();

    // A null warnings list compares as not greater than zero, so no alert is shown.
    if (result.warnings?.Count > 0) {
      await ModalController.Get().WaitAlert("$reset_instances_failed", String.Join("\n", result.warnings));
    }
  }

  public override void Update() {
    base.Update();
  }
}
