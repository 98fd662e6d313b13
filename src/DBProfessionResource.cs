/*
 * Links a gatherable resource to a profession level and computes a gather value from the player's
 * current profession level. item comes from the resource's first loot entry.
 */
using System;
using UnityEngine;

public class DBProfessionResource : DBGeneric<DefProfessionResource>
{

}

[Serializable]
public class DefProfessionResource : DefGeneric
{
    public int id;
    public int resource_id;
    public int level;
    public int profession_id;

    Item _item = null;
    public Item item
    {
        get
        {
            if (_item == null)
            {
                _item = resource.item;
            }

            return _item;
        }
    }

    DefResource _resource = null;
    public DefResource resource
    {
        get
        {
            if (_resource == null)
            {
                _resource = Client.DB.resource.Find(x => x.id == resource_id);
            }

            return _resource;
        }
    }

    public float gather
    {
        get
        {
            PlayerProfession prof = MyPlayer.Get().GetProfessionByProfessionId(profession_id);
            if (prof.core.level < level)
            {
                return 0f;
            }
            // Profession 10 with resource 4 gives diff 6 and 5 - 3 = 2. Diff 0 gives 5, and diff 8
            // or more bottoms out at 1.
            int diff = prof.core.level - level;
            return Mathf.Clamp(5 - diff * .5f, 1, 5);
        }
    }
}
