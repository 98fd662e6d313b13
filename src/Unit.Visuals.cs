/*
 * Declares the kinds of shake, with NONE as the default zero value.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public enum TypeShake { NONE, DAMAGE, STUN }
