/*
 * Typed database of DefAlphaTask definitions. All of its behavior comes from DBGeneric.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DBAlphaTask: DBGeneric<DefAlphaTask> {
}
