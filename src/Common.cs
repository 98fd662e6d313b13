/*
 * Declares shared enums that name unit categories, unit resource kinds and unit event kinds.
 */
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public enum UnitTag { PLAYER, MONSTER, ELITE, DUNGEON, BOSS };
/// <summary>
/// NONE has value 0, so a UnitResource field that is never set reads as NONE.
/// </summary>
public enum UnitResource { NONE, CT, HP, AP, MP, EXP }
public enum UnitEvent { CHANGE }
