/*
 * Serializable pair of key and value strings for one player variable.
 */
using System;

[Serializable]
public class PlayerVar {
    public string key;
    public string value;
}
