/*
 * A settings section whose Awake is empty; SettingsContent supplies everything.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GraphicsContent : SettingsContent {

  void Awake() {
  }
}
