/*
 * Represents a player on the map. It holds the DBPlayer record and stats, creates the character
 * sprite through GridController, and changes outfit pieces by setting ids on core and passing the
 * piece to the SpriteController. CreateSprite must run before the methods that use sprCtrl. Each
 * Equip overload taking an int? id looks the outfit up in Client.DB, wraps a match in an
 * OutfitItem (or uses null), and delegates to the OutfitItem overload. The pet is a separate
 * sprite, rebuilt from core.pet_id by SummonUnsummonPet, that follows the character through change
 * handlers registered in CreateSprite.
 */
using Newtonsoft.Json.Linq;
using System;

public class Player
{
    public DBPlayer core = new DBPlayer();
    public Player.FlagsData flags = new Player.FlagsData();
    public Player.StatsData stats = new Player.StatsData();

    public bool loaded = false;
    public bool logged = false;
    public bool isMe = false;

    public SpriteController sprCtrl;
    public string lastFacing;
    public GameSprite pet;

    /// <summary>
    /// Only core and stats are copied from the parsed Player, so flags and sprite fields keep their
    /// values. On a parse failure the error is logged and loaded is left unchanged.
    /// </summary>
    public virtual void CreateFromJson(JToken data)
    {
        try
        {
            Player raw = data.ToClass<Player>();
            this.core = raw.core;
            this.stats = raw.stats;
            loaded = true;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }
    }

    /// <summary>
    /// Compares against the sprite's cell, so the sprite must already exist.
    /// </summary>
    public bool isAtCell(UnityEngine.Vector3Int cell)
    {
        return sprCtrl.cell == cell;
    }

    /// <summary>
    /// Order matters: sprCtrl is assigned before SetupPet hooks its change events.
    /// SummonUnsummonPet then builds the pet next to the spawned character.
    /// </summary>
    public virtual void CreateSprite(bool fade)
    {
        var go = GridController.Get().AddSprite("Prefabs/Characters/OutfitUnit");
        sprCtrl = go.GetComponent<SpriteController>();
        sprCtrl.SetupOutfitUnit(this.core, stats, isMe);
        // A stored lastFacing other than the empty string overrides the facing saved in core.
        var facing = this.lastFacing != "" ? this.lastFacing : this.core.map_facing;
        sprCtrl.SpawnAt(this.core.current_cell, fade, facing);
        SetupPet();
        SummonUnsummonPet();
    }

    /// <summary>
    /// Turns the sprite toward the resource's cell before switching it to gathering.
    /// </summary>
    public void ShowGathering(MapResource resource)
    {
        sprCtrl.SetFacingCell(resource.mcell.cell);
        sprCtrl.SetGathering();
    }

    /// <summary>
    /// Leaves only the "gather" state; any other state is kept.
    /// </summary>
    public void StopGathering()
    {
        if (sprCtrl.state == "gather")
        {
            sprCtrl.SetIdle();
        }
    }

    public void EquipHat(OutfitItem oItem)
    {
        // A null oItem clears hat_id, and the null is also passed on to the sprite.
        core.hat_id = oItem?.core.id;
        sprCtrl.SetOutfitHat(oItem);
    }

    /// <summary>
    /// An id with no matching outfit, including a null id, becomes a null OutfitItem and so removes
    /// the hat.
    /// </summary>
    public void EquipHat(int? outfit_id)
    {
        var raw = Client.DB.outfit.Find(x => x.id == outfit_id);
        var oItem = raw != null ? new OutfitItem(raw) : null;
        EquipHat(oItem);
    }

    public void EquipFace(OutfitItem oItem)
    {
        core.face_id = oItem?.core.id;
        sprCtrl.SetOutfitFace(oItem);
    }
    public void EquipFace(int? outfit_id)
    {
        var raw = Client.DB.outfit.Find(x => x.id == outfit_id);
        var oItem = raw != null ? new OutfitItem(raw) : null;
        EquipFace(oItem);
    }

    public void EquipBack(OutfitItem oItem)
    {
        core.cloak_id = oItem?.core.id;
        sprCtrl.SetOutfitBack(oItem);
    }

    /// <summary>
    /// Unlike the other pieces, the pet is not drawn by sprCtrl; it is rebuilt as its own sprite by
    /// SummonUnsummonPet.
    /// </summary>
    public void EquipPet(OutfitItem oItem)
    {
        UnityEngine.Debug.Log($"EquipPet({oItem?.core?.code})");
        core.pet_id = oItem?.core.id;
        SummonUnsummonPet();
    }

    public void EquipChest(int? outfit_id)
    {
        // A negative id is replaced with outfit id 20. A null id compares false here and stays
        // null.
        if (outfit_id < 0) outfit_id = 20;
        var raw = Client.DB.outfit.Find(x => x.id == outfit_id);
        var oItem = raw != null ? new OutfitItem(raw) : null;
        EquipChest(oItem);
    }
    public void EquipChest(OutfitItem oItem)
    {
        core.chest_id = oItem?.core.id;
        sprCtrl.SetOutfitChest(oItem);
    }

    public void EquipLegs(int? outfit_id)
    {
        // A negative id is replaced with outfit id 19. A null id stays null.
        if (outfit_id < 0) outfit_id = 19;
        var raw = Client.DB.outfit.Find(x => x.id == outfit_id);
        var oItem = raw != null ? new OutfitItem(raw) : null;
        EquipLegs(oItem);
    }
    public void EquipLegs(OutfitItem oItem)
    {
        core.legs_id = oItem?.core.id;
        sprCtrl.SetOutfitLegs(oItem);
    }

    public void EquipBack(int? outfit_id)
    {
        var raw = Client.DB.outfit.Find(x => x.id == outfit_id);
        var oItem = raw != null ? new OutfitItem(raw) : null;
        EquipBack(oItem);
    }

    public void EquipPet(int? outfit_id)
    {
        UnityEngine.Debug.Log($"EquipPet({outfit_id})");
        var raw = Client.DB.outfit.Find(x => x.id == outfit_id);
        var oItem = raw != null ? new OutfitItem(raw) : null;
        EquipPet(oItem);
    }

    /// <summary>
    /// Snaps the sprite to source first, so the move starts there even if the sprite was elsewhere.
    /// </summary>
    public void OnMovementStart(UnityEngine.Vector3Int source, UnityEngine.Vector3Int target)
    {
        sprCtrl.SetByCell(source);
        sprCtrl.AutoMoveTowards(target);
    }

    /// <summary>
    /// Registers three handlers on the sprite controller so the pet copies its state and index and
    /// moves when the next cell changes. Each handler reads the pet field at call time, so a pet
    /// rebuilt later is still followed and a missing pet is skipped.
    /// </summary>
    private void SetupPet()
    {
        sprCtrl._state.OnChange(state =>
        {
            if (pet == null) return;
            pet.state = state;
        });
        sprCtrl._index.OnChange(index =>
        {
            if (pet == null) return;
            pet.index = index;
        });
        sprCtrl._mnextCell.OnChange(mcell =>
        {
            if (pet == null) return;
            pet.MoveTo(sprCtrl.mcell);
        });
    }

    /// <summary>
    /// Any existing pet is destroyed first, so each call rebuilds from scratch. If core.pet_id
    /// matches no outfit, including a null id, the player ends up with no pet.
    /// </summary>
    public void SummonUnsummonPet()
    {
        var raw = Client.DB.outfit.Find(x => x.id == core.pet_id);
        if (pet != null)
        {
            UnityEngine.Object.Destroy(pet.gameObject);
            pet = null;
        }
        if (raw == null) return;
        pet = GridController.Get().AddSprite("Prefabs/Pets/SideBySidePet").GetComponent<GameSprite>();
        pet.SetPet(raw);
        pet.Mirror(sprCtrl);
        pet.SetByCell(core.current_cell, true);
    }

    /// <summary>
    /// CreateFromJson does not copy flags, so they keep their local values.
    /// </summary>
    public class FlagsData
    {
        public bool combat = false;
        public bool offline = false;
    }

    public class StatsData
    {
        public int speed = 0;
    }
}
