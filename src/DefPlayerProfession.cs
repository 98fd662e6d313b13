/*
 * Serializable record of a player's profession level and experience, with two lookups into
 * Client.DB by profession_id that run lazily on first read.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DefPlayerProfession
{
    public int id;
    public int player_id;
    public int profession_id;
    public int level;
    public int experience;
    public bool specialized;

    private DefProfession _profession;
    public DefProfession profession
    {
        get
        {
            // A null lookup result is not cached, so the search runs again on every access until a
            // match exists.
            if (_profession == null)
            {
                _profession = Client.DB.profession.Find(x => x.id == profession_id);
            }
            return _profession;
        }
    }

    private List<DefProfessionResource> _resources;
    public List<DefProfessionResource> resources
    {
        get
        {
            // Once built, the list is kept, so a later change to profession_id does not refresh
            // it.
            if (_resources == null)
            {
                _resources = Client.DB.profession_resource.FindAll(x => x.profession_id == profession_id);
            }
            return _resources;
        }
    }
}
