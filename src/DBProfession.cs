/*
 * Table of profession rows built on the shared DBGeneric container.
 */
using UnityEngine;
using TMPro;

public class DBProfession : DBGeneric<DefProfession> { }
