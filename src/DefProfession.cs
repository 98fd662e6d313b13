/*
 * Defines a profession row with a cumulative experience curve and a sprite loaded from a path
 * built from code. Both are cached per instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DefProfession : DefGenericNamed
{
    public int id;
    public int max_level;
    public int position;
    public string code;

    Dictionary<int, int> cachedExp = new Dictionary<int, int>();

    public int GetExpLevel(int level)
    {
        if (level <= 0)
        {
            return 0;
        }

        if (cachedExp.ContainsKey(level))
        {
            return cachedExp[level];
        }

        // Each level adds 100 times itself to the previous total, so level 3 needs 300 + 200 + 100
        // = 600. Recursion stops at the first cached level or at 0.
        int exp = (100 * level) + GetExpLevel(level - 1);
        cachedExp[level] = exp;

        return exp;
    }

    string _image_path = null;
    Sprite _sprite = null;
    public string image_path
    {
        get
        {
            if (_image_path == null)
            {
                _image_path = "UI/Icons/Professons/" + code;
            }
            return _image_path;
        }
    }
    public Sprite sprite
    {
        get
        {
            if (_sprite == null)
            {
                _sprite = UIX.LoadSprite(image_path, true);
            }
            return _sprite;
        }
    }
}
