/*
 * Serializable holder for the tempkey string carried in RawPlayer's auth field.
 */
using System;

[Serializable]
public class PlayerAuthData
{
    public string tempkey;
}
