/*
 * UI tests that drive the character panels through simulated key presses and pointer clicks, then
 * check both the client's MyPlayer state and the player JSON held by GameServer. Each test builds
 * a fresh account with NewAccount, optionally adds items or cards or edits the JSON, and enters
 * the game through the shared GameFixture. Reads and writes of server JSON go through
 * GameServer.sync, because the server code shares that state. The helpers run the game for short
 * spans after each input so that handlers and replies get frames to act.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The character panels, opened from the map as a user does, against the server stand-in. Each test
/// logs in a player of its own: the new player's kit, every profession and alpha task, and what the
/// job needs on top.
/// </summary>
[Collection("Engine")]
public class PanelTests
{
    /// <summary>
    /// Shared engine fixture that xUnit injects into every test of the "Engine" collection, so
    /// these tests run one at a time against the same engine.
    /// </summary>
    readonly GameFixture game;

    public PanelTests(GameFixture game)
    {
        this.game = game;
    }

    #region helpers

    /// <summary>
    /// NewAccount builds the account and player under GameServer.sync and runs the caller's edit
    /// before adding it to GameServer.accounts. The server therefore never sees a half-built
    /// account. One NextId value serves as both account id and player id and also makes the email
    /// and name unique.
    /// </summary>
    static Account NewAccount(Action<Account> change = null)
    {
        lock (GameServer.sync) {
            int id = GameServer.NextId();
            var a = new Account { id = id, email = $"keeper{id}@demo.example", password = "secret" };
            a.player = Account.NewPlayer(id, "Keeper " + id, new JObject { ["body"] = 1, ["hair_style"] = 1, ["hair_color"] = 60, ["hair_shade"] = 1 });
            change?.Invoke(a);
            GameServer.accounts.Add(a);
            return a;
        }
    }

    /// <summary>
    /// Appends an inventory row with a fresh row id. Each call here runs inside NewAccount's
    /// callback, so it already holds the lock.
    /// </summary>
    static void AddItem(Account a, int item_id, int qty)
    {
        ((JArray)a.player["items"]).Add(new JObject { ["id"] = GameServer.NextId(), ["player_id"] = a.id, ["item_id"] = item_id, ["qty"] = qty });
    }

    /// <summary>
    /// Appends a grimoire card at rank 1. Like AddItem, each call here runs under NewAccount's
    /// lock.
    /// </summary>
    static void AddCard(Account a, int card_id, int qty)
    {
        ((JArray)a.player["cards"]).Add(new JObject { ["id"] = GameServer.NextId(), ["card_id"] = card_id, ["qty"] = qty, ["rank"] = 1 });
    }

    /// <summary>
    /// A read of the player's state on the server.
    /// </summary>
    static T Server<T>(Account a, Func<JObject, T> read)
    {
        // The lock keeps the read from racing the server's handling of client requests.
        lock (GameServer.sync) {
            return read(a.player);
        }
    }

    static int ServerQty(Account a, int item_id)
    {
        // Sums qty over every row of that item_id, so split stacks count together and a missing
        // item gives 0.
        return Server(a, p => p["items"].Where(i => (int)i["item_id"] == item_id).Sum(i => (int)i["qty"]));
    }

    static JObject ServerUnit(Account a, int unit_id)
    {
        // DeepClone hands back a copy of the unit's core, so callers can inspect it after the lock
        // is released.
        return Server(a, p => (JObject)p["units"].First(u => (int)u["core"]["id"] == unit_id)["core"].DeepClone());
    }

    /// <summary>
    /// The client-side player that the panels show.
    /// </summary>
    static MyPlayer Me => MyPlayer.Get();


    /// <summary>
    /// Sends the click straight to the component's IPointerClickHandler rather than through
    /// raycasts. The 0.1 s run gives the handlers and any server round trip frames to act.
    /// </summary>
    static void Click(Component pointer, bool right = false)
    {
        var button = right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left;
        ((IPointerClickHandler)pointer).OnPointerClick(new PointerEventData(EventSystem.current) { button = button });
        GameFixture.RunFor(0.1f);
    }

    /// <summary>
    /// Invokes the button's listeners directly, so it fires even when the button is not
    /// interactable.
    /// </summary>
    static void Click(Button button)
    {
        button.onClick.Invoke();
        GameFixture.RunFor(0.1f);
    }

    /// <summary>
    /// The first shown T under the panel that matches, once there is one.
    /// </summary>
    static T Shown<T>(Component panel, Func<T, bool> match) where T : Component
    {
        // Re-queries the children on every poll, so an element built after the click that
        // triggered it is still found.
        T found = null;
        GameFixture.Wait(() => (found = panel.GetComponentsInChildren<T>().FirstOrDefault(match)) != null);
        return found;
    }

    /// <summary>
    /// The shown icon of that item in a panel's item lists.
    /// </summary>
    static ItemIcon Icon(Component panel, int item_id)
    {
        // Only icons whose grandparent has an ItemList count, which keeps other ItemIcons under
        // the same panel from matching.
        return Shown<ItemIcon>(panel, i => i.transform.parent?.parent?.GetComponent<ItemList>() != null && i.pItem?.core.item_id == item_id);
    }

    /// <summary>
    /// The component's own "pointer" child (not one of an icon inside it).
    /// </summary>
    static T Pointer<T>(Component c) where T : Component
    {
        // Transform.Find with a plain name searches direct children only, which is why icons
        // nested inside don't match.
        return c.transform.Find("pointer").GetComponent<T>();
    }

    /// <summary>
    /// The inventory's tab of that filter.
    /// </summary>
    static void Tab(ItemFilterFilter filter)
    {
        // The tab's path is built from the enum name, so each ItemFilterFilter value must match a
        // child object name under itemFilter.
        Click(CanvasController.Inventory().transform.Find("itemList/itemFilter/" + filter + "/button").GetComponent<Button>());
    }

    static Modal WaitModal(string title)
    {
        // Matches on the title, then runs 0.05 s more so the modal's buttons and text are set up
        // before they are used.
        GameFixture.Wait(() => ModalController.Get().GetModal()?.GetTitle() == title);
        GameFixture.RunFor(0.05f);
        return ModalController.Get().GetModal();
    }

    static void Ok(string title)
    {
        // Waits for a modal with that title and presses its OK button.
        Click(WaitModal(title).GetButtonOk());
    }

    /// <summary>
    /// The entry of the open right-click menu with that label.
    /// </summary>
    static void Menu(string label)
    {
        // Matches the translated label and includes inactive texts, since the menu entries may
        // still be switching on.
        RightClickItem item = Shown<RightClickItem>(RightClickMenuController.Get(), i => i.GetComponentsInChildren<TextMeshProUGUI>(true).Any(t => t.text == Translator.Translate(label)));
        // A short run lets the menu finish showing before its first button, including inactive
        // ones, is clicked.
        GameFixture.RunFor(0.05f);
        Click(item.GetComponentsInChildren<Button>(true).First());
    }

    #endregion

    /// <summary>
    /// Each key must toggle its panel on and then off. Where a bar button exists, the button must
    /// open the panel. T has no bar button, so only its key is tested.
    /// </summary>
    [Fact]
    public void PanelsOpenByTheirKeysAndTheBar()
    {
        // The account gets no changes, only the new player's kit.
        game.Enter(NewAccount());
        var panels = new (Key key, string button, Func<Component> panel)[] {
            (Key.C, "Units", CanvasController.Units), (Key.I, "Inventory", CanvasController.Inventory),
            (Key.G, "Cards", CanvasController.MyCards), (Key.P, "Professions", CanvasController.Professions),
            (Key.V, "Avatars", CanvasController.Avatar), (Key.T, null, CanvasController.AlphaTasks),
        };
        foreach (var (key, button, panel) in panels) {
            GameFixture.Press(key);
            Assert.True(panel().gameObject.activeSelf, key + " opens its panel");
            GameFixture.Press(key);
            Assert.False(panel().gameObject.activeSelf, key + " closes its panel");
            if (button != null) {
                Click(GameFixture.Find<Button>("Canvas/PanelsBar/" + button));
                Assert.True(panel().gameObject.activeSelf, button + " button opens its panel");
                // Closes the panel the button opened, so the next pair starts from a closed panel.
                GameFixture.Press(key);
            }
        }
    }

    [Fact]
    public void ItemsAreUsedOnUnitsLearnedAndDiscarded()
    {
        // Items 122, 121, 124 and 131 are added on top of the kit. The red tonics (120) used later
        // come from the kit: there are 3 before use and 2 after.
        Account a = NewAccount(x => {
            AddItem(x, 122, 1);
            AddItem(x, 121, 1);
            AddItem(x, 124, 1);
            AddItem(x, 131, 2);
            // Lowers the first unit's pr_hp so the tonic below has HP to restore.
            x.player["units"][0]["core"]["pr_hp"] = 0.2;
        });
        game.Enter(a);
        GameFixture.Press(Key.I);
        MyInventoryController inventory = CanvasController.Inventory();
        Tab(ItemFilterFilter.CONSUMABLE);
        PlayerUnit unit = Me.units[0];
        // Re-finds the unit's icon on each call, since the list can be rebuilt between clicks.
        UnitIcon UnitIcon() => Shown<UnitIcon>(inventory, u => u.pUnit == unit);

        // a fixed buff: more maximum HP for good
        int maxHp = unit.GetStat(Stat.MAX_HP);
        // The VIT value before the temporary buff, to compare against afterwards.
        int vit = unit.GetStat(Stat.VIT);
        // Using an item is two clicks: the item's icon, then the target unit's icon.
        Click(Icon(inventory, 122).clickPointer);
        Click(UnitIcon().pointer);
        // Waits for the server's count to drop before checking the client stats, so both sides
        // have applied the use.
        GameFixture.Wait(() => ServerQty(a, 122) == 0);
        Assert.Equal(maxHp + 5, unit.GetStat(Stat.MAX_HP));
        Assert.Equal(5, (int)ServerUnit(a, unit.core.id)["perm_buffs"]["max_hp"]);

        // a temporary buff
        Click(Icon(inventory, 121).clickPointer);
        Click(UnitIcon().pointer);
        GameFixture.Wait(() => ServerQty(a, 121) == 0);
        Assert.Contains(unit.tempBuffs, b => b.item.id == 121);
        Assert.Equal(vit + 2, unit.GetStat(Stat.VIT));
        // The server records the temporary buff under the item id "121" with the value 3.
        Assert.Equal(3, (int)ServerUnit(a, unit.core.id)["temp_buffs"]["121"]);

        // a red tonic heals 40 HP (of the 65 the buff made): the server keeps what the client shows
        int hp = unit.HP;
        Click(Icon(inventory, 120).clickPointer);
        Click(UnitIcon().pointer);
        GameFixture.Wait(() => ServerQty(a, 120) == 2);
        Assert.Equal(hp + 40, unit.HP);
        // The client's pr_hp and the server's must agree to four decimal places after the heal.
        Assert.Equal(unit.core.pr_hp, (float)ServerUnit(a, unit.core.id)["pr_hp"], 4);
        // at full health it heals nothing and stays
        Click(Shown<UnitIcon>(inventory, u => u.pUnit == Me.units[1]).pointer);
        // Runs a full second so a use, had it been sent, would show in both counts.
        GameFixture.RunFor(1);
        Assert.Equal(2, Me.GetItemByItemId(120).core.qty);
        Assert.Equal(2, ServerQty(a, 120));
        // Closes the item-use window left open by the last pick, before the next item is clicked.
        inventory.GetComponentInChildren<ItemUseController>().CloseWindow();

        // a recipe item teaches its recipe
        Click(Icon(inventory, 124).clickPointer);
        // Two modals with this title come one after the other; both are confirmed before the
        // recipe is checked.
        Ok("$unlock_recipe");
        Ok("$unlock_recipe");
        // Item 124 teaches recipe 2: the player gains the recipe and loses the item, on both
        // client and server.
        Assert.NotNull(Me.GetPlayerRecipeByRecipeId(2));
        Assert.Null(Me.GetItemByItemId(124));
        Assert.True(Server(a, p => p["recipes"].Any(r => (int)r["recipe_id"] == 2)));
        Assert.Equal(0, ServerQty(a, 124));

        // discard from the item's right-click menu
        Tab(ItemFilterFilter.MATERIAL);
        // A right click on the icon opens its menu instead of the use flow.
        Click(Icon(inventory, 131).clickPointer, true);
        Menu("$rc_drop");
        // Both units of 131 go with one drop, since the server quantity reaches 0.
        GameFixture.Wait(() => ServerQty(a, 131) == 0);
        Assert.Null(Me.GetItemByItemId(131));
        // The icon must also be gone from the list itself, not just from the player data.
        Assert.DoesNotContain(inventory.GetComponentsInChildren<ItemIcon>(), i => i.pItem?.core.item_id == 131 && i.transform.parent?.parent?.GetComponent<ItemList>() != null);
    }

    /// <summary>
    /// The inventory's tabs: one for each kind the player holds, the first picked, a click narrows
    /// the list; an item's icon shows its tooltip while hovered.
    /// </summary>
    [Fact]
    public void InventoryTabsNarrowTheListAndItemsShowTooltips()
    {
        // Item 130 is added so that a MATERIAL tab exists beside the kit's kinds.
        game.Enter(NewAccount(x => AddItem(x, 130, 2)));
        GameFixture.Press(Key.I);
        MyInventoryController inventory = CanvasController.Inventory();
        Transform tabs = inventory.transform.Find("itemList/itemFilter");
        // Item ids of the icons in the list, in display order.
        int[] Listed() => inventory.GetComponentsInChildren<ItemIcon>().Where(i => i.transform.parent?.parent?.GetComponent<ItemList>() != null).Select(i => i.pItem.core.item_id).ToArray();
        // The first tab is selected on open and lists only the kit's item 101.
        GameFixture.Wait(() => Listed().SequenceEqual(new[] { 101 }));
        // Tab order is fixed: gear, gear consumable, consumable, material.
        Assert.Equal(new[] { "GEAR_HAND1", "GEAR_CONSUMABLE", "CONSUMABLE", "MATERIAL" },
            tabs.GetComponentsInChildren<ItemFilterEntry>().Select(t => t.name));

        Tab(ItemFilterFilter.MATERIAL);
        GameFixture.Wait(() => Listed().SequenceEqual(new[] { 130 }));
        ItemIcon moonleaf = Icon(inventory, 130);
        // HoverItem returns the tooltip text, which must be the item's translated name.
        Assert.Equal(Translator.Translate(moonleaf.item.core.name), GameFixture.HoverItem(moonleaf));
    }

    /// <summary>
    /// A listed icon is set up again each time the list refreshes: after a few tab switches, one click
    /// on the sealed letter adds its quest once, with no failure.
    /// </summary>
    [Fact]
    public void AClickOnARefreshedListUsesTheItemOnce()
    {
        // Item 140 adds quest 3 when used. Item 130 makes the MATERIAL tab available to switch
        // through.
        Account a = NewAccount(x => {
            AddItem(x, 140, 1);
            AddItem(x, 130, 2);
        });
        game.Enter(a);
        GameFixture.Press(Key.I);
        // QUEST, MATERIAL, QUEST rebuilds the quest list twice before the click.
        foreach (ItemFilterFilter tab in new[] { ItemFilterFilter.QUEST, ItemFilterFilter.MATERIAL, ItemFilterFilter.QUEST }) {
            Tab(tab);
        }
        Click(Icon(CanvasController.Inventory(), 140).clickPointer);
        GameFixture.Wait(() => Me.GetQuestByQuestId(3) != null);
        // Runs a further second so that any repeated use, and the failure modal it would raise,
        // has time to appear.
        GameFixture.RunFor(1);
        Assert.DoesNotContain(ModalController.Get().GetComponentsInChildren<Modal>(), m => m.GetTitle().StartsWith("$add_quest_failed"));
        // Exactly one quest 3 row on the server shows the click was sent once.
        Assert.Equal(1, Server(a, p => p["quests"].Count(q => (int)q["core"]["quest_id"] == 3)));
    }

    /// <summary>
    /// Icons built from other prefabs show their item's tooltip too: a recipe's materials, in its row
    /// and on the craft table, a quest's rewards and an equipped sword.
    /// </summary>
    [Fact]
    public void MaterialRewardAndGearIconsShowTooltips()
    {
        // Adds quest 2 and equips the kit's item 101 in HAND1 by the inventory row's id, not the
        // item_id.
        game.Enter(NewAccount(x => {
            ((JArray)x.player["quests"]).Add(GameFixture.Quest(2, 2, 0));
            x.player["units"][0]["core"]["gears"]["HAND1"] = x.player["items"].First(i => (int)i["item_id"] == 101)["id"];
        }));
        // The translated name from the client's item table, which the tooltip is expected to show.
        string Name(int item_id) => Translator.Translate(Client.DB.item.Find(i => i.id == item_id).name);

        GameFixture.Press(Key.P);
        ProfessionsController professions = CanvasController.Professions();
        // Profession 2 lists recipe 1. Its material icons are matched by item.core.id here.
        Click(Shown<ProfessionIcon>(professions, i => i.profession.id == 2).pointer);
        ProfessionRecipe recipe = Shown<ProfessionRecipe>(professions, r => r.recipe?.id == 1);
        Assert.Equal(Name(130), GameFixture.HoverItem(Shown<ItemIcon>(recipe, i => i.item?.core.id == 130)));
        // Opens recipe 1 on the craft table, whose material icons are built separately from the
        // recipe row.
        Click(recipe.button);
        CraftTableController table = professions.GetComponentInChildren<CraftTableController>();
        Assert.Equal(Name(131), GameFixture.HoverItem(Shown<ItemIcon>(table, i => i.item?.core.id == 131)));
        // Closes the professions panel before opening the quest log.
        GameFixture.Press(Key.P);

        GameFixture.Press(Key.Q);
        // Only quest 2 was added, so any log entry is the right one.
        QuestLogItem entry = Shown<QuestLogItem>(CanvasController.Get(), e => true);
        Click(entry.transform.Find("pointer").GetComponent<ClickPointer>());
        // Reward 5 of quest 2 is item 111, and its icon is reached through the quest's reward
        // list.
        Assert.Equal(Name(111), GameFixture.HoverItem(Me.GetQuestByQuestId(2).rewards.Find(r => r.id == 5).itemIcon));
        // Closes the quest log before opening the units panel.
        GameFixture.Press(Key.Q);

        GameFixture.Press(Key.C);
        GearSlotMini sword = Shown<GearSlotMini>(CanvasController.Units(), s => s.itemSlot == ItemSlot.HAND1);
        // The HAND1 slot holds the sword equipped in the account setup.
        Assert.Equal(Name(101), GameFixture.HoverItem(sword.GetComponentInChildren<ItemIcon>()));
    }

    [Fact]
    public void ReturnScrollTakesThePlayerToNucleo()
    {
        // The player starts on map 10 with one item 123.
        Account a = NewAccount(x => {
            AddItem(x, 123, 1);
            x.core["current_map"] = 10;
        });
        game.Enter(a);
        GameFixture.Press(Key.I);
        Tab(ItemFilterFilter.CONSUMABLE);
        Click(Icon(CanvasController.Inventory(), 123).clickPointer);
        // The confirm modal must be accepted before the teleport happens.
        Ok("$teleport_map");
        // Map 4 is where the scroll leads: the client loads it, the server's current_map matches
        // and the scroll is used up.
        GameFixture.WaitMap(4);
        Assert.Equal(4, (int)Server(a, p => p["core"]["current_map"]));
        Assert.Equal(0, ServerQty(a, 123));
        Assert.Null(Me.GetItemByItemId(123));
    }

    [Fact]
    public void CraftingUsesMaterialsAndIsRefusedWithoutThem()
    {
        // Two of item 130 and one of item 131 are exactly what recipe 1 uses, since both run out
        // after one craft.
        Account a = NewAccount(x => {
            AddItem(x, 130, 2);
            AddItem(x, 131, 1);
        });
        game.Enter(a);
        GameFixture.Press(Key.P);
        ProfessionsController professions = CanvasController.Professions();
        Click(Shown<ProfessionIcon>(professions, i => i.profession.id == 2).pointer);
        Click(Shown<ProfessionRecipe>(professions, r => r.recipe?.id == 1).button);
        // The craft button is found by name among the table's buttons.
        Button craft = professions.GetComponentInChildren<CraftTableController>().GetComponentsInChildren<Button>()
            .First(b => b.name == "btnCraft");
        // With the materials held, the button starts interactable.
        Assert.True(craft.interactable);

        // the server has lost the water: refused, nothing changes
        JToken water = Server(a, p => p["items"].First(i => (int)i["item_id"] == 131));
        lock (GameServer.sync) {
            // The client still lists the water, so the button stays enabled and the refusal can
            // only come from the server.
            water.Remove();
        }
        // The click goes through even though only the server lacks the material.
        Click(craft);
        Assert.Equal("$craft_no_materials", WaitModal("$craft_item_failed").GetDescription());
        // Clears the failure modal so it doesn't cover the next click.
        ModalController.Get().RemoveAll();
        Assert.Equal(2, Me.GetItemByItemId(130).core.qty);
        // After the refusal the client still shows its old counts: 2 of 130 and the kit's 3
        // tonics.
        Assert.Equal(3, Me.GetItemByItemId(120).core.qty);

        // with it back, one craft: materials used, a red tonic made, experience for Alchemy
        lock (GameServer.sync) {
            ((JArray)a.player["items"]).Add(water);
        }
        // The same token is back in the server list, so this craft succeeds.
        Click(craft);
        WaitModal("$craft_item_result");
        Assert.Null(Me.GetItemByItemId(130));
        Assert.Null(Me.GetItemByItemId(131));
        // One craft takes the tonics from 3 to 4 and gives profession 2 ten experience, starting
        // from 0.
        Assert.Equal(4, Me.GetItemByItemId(120).core.qty);
        Assert.Equal(10, Me.GetProfessionByProfessionId(2).core.experience);
        Assert.Equal(4, ServerQty(a, 120));
        Assert.Equal(0, ServerQty(a, 130));
        // Without materials the button turns off.
        Assert.False(craft.interactable);
    }

    [Fact]
    public void GearIsEquippedAndUnequipped()
    {
        // Item 108 is the chain shirt used at the end.
        Account a = NewAccount(x => AddItem(x, 108, 1));
        game.Enter(a);
        GameFixture.Press(Key.C);
        MyUnitsController units = CanvasController.Units();
        PlayerUnit unit = Me.units[0];
        GearSlotMini Slot(ItemSlot slot) => Shown<GearSlotMini>(units, s => s.itemSlot == slot);
        // The changer may be inactive until a slot is clicked, hence the true flag.
        GearChangerController changer = units.GetComponentInChildren<GearChangerController>(true);
        // The sword's inventory row id, which the server stores in gears.
        int swordId = Me.GetItemByItemId(101).core.id;

        // A click on the slot's icon opens the changer for that slot, and a click on an item there
        // equips it.
        Click(Slot(ItemSlot.HAND1).GetComponentInChildren<ItemIcon>().clickPointer);
        Click(Icon(changer, 101).clickPointer);
        // Waits until the server's HAND1 holds the sword's row id.
        GameFixture.Wait(() => (int?)ServerUnit(a, unit.core.id)["gears"]["HAND1"] == swordId);
        Assert.Equal(swordId, unit.GetEquipped(ItemSlot.HAND1).pItem.core.id);
        Assert.True(unit.GetStat(Stat.WEAPON) > 0);

        // the sword's card (beside the kit's Slash) into the deck and out
        int Thrusts() => Server(a, p => p["units"][0]["cards"].Count(c => (int)c["card_id"] == 15));
        CardIcon thrust = Shown<CardIcon>(units, c => c.card?.core.id == 15);
        // The sword's card 15 and the kit's card 10 must be separate icons.
        Assert.NotSame(thrust, Shown<CardIcon>(units, c => c.card?.core.id == 10));
        // A left click adds the card to the deck and a right click removes it. "15.1" is the deck
        // key for card 15 at rank 1.
        Click(thrust.pointer);
        GameFixture.Wait(() => Thrusts() == 1 && unit.GetCardCount("15.1") == 1);
        Click(thrust.pointer, true);
        GameFixture.Wait(() => Thrusts() == 0 && unit.GetCardCount("15.1") == 0);

        Click(Slot(ItemSlot.HAND1).GetComponentInChildren<ItemIcon>().clickPointer);
        // goActionButton in the changer unequips the current gear.
        Click(Shown<Button>(changer, b => b.name == "goActionButton"));
        // An empty HAND1 slot is null on the server.
        GameFixture.Wait(() => ServerUnit(a, unit.core.id)["gears"]["HAND1"] == null);
        Assert.Null(unit.GetEquipped(ItemSlot.HAND1));
        Assert.Equal(0, unit.GetStat(Stat.WEAPON));

        // the chain shirt binds when equipped (asked first) and needs level 3
        Click(Slot(ItemSlot.BODY).GetComponentInChildren<ItemIcon>().clickPointer);
        Click(Icon(changer, 108).clickPointer);
        Ok("$equip_bind_confirm");
        // The shirt needs unit level 3. The bind is confirmed first, and the check then fails on
        // the client, as the title's "(local)" marks.
        Assert.Equal("$unit_not_level@3", WaitModal("$equip_failed (local)").GetDescription());
        Assert.Null(unit.GetEquipped(ItemSlot.BODY));
    }

    [Fact]
    public void CardsRanksAndTalentsAndARefusalRollsBack()
    {
        // Two copies of grimoire card 30 are added.
        Account a = NewAccount(x => AddCard(x, 30, 2));
        game.Enter(a);
        GameFixture.Press(Key.C);
        MyUnitsController units = CanvasController.Units();
        PlayerUnit unit = Me.units[0];
        int id = unit.core.id;

        // a grimoire card into the deck and out
        Click(units.GetComponentsInChildren<ClickPointer>().First(p => p.name == "grimoirePointer"));
        GrimoirePopup grimoire = GrimoirePopup.Get();
        CardIcon Fireball() => Shown<CardIcon>(grimoire, c => c.card.core.id == 30);
        // Deck size before adding, so one card should add exactly 1.
        int deckSize = unit.currentDeckSize;
        Click(Fireball().pointer);
        // The server deck gains one card 30 for this unit.
        GameFixture.Wait(() => Server(a, p => p["units"].First(u => (int)u["core"]["id"] == id)["cards"].Count(c => (int)c["card_id"] == 30)) == 1);
        Assert.Equal(deckSize + 1, unit.currentDeckSize);
        Click(Fireball().pointer, true);
        GameFixture.Wait(() => Server(a, p => p["units"].First(u => (int)u["core"]["id"] == id)["cards"].Count(c => (int)c["card_id"] == 30)) == 0);
        Assert.Equal(deckSize, unit.currentDeckSize);
        grimoire.CloseWindow();

        // a class card's first rank, filling the deck with it, then the rank back
        Click(units.GetComponentsInChildren<ClickPointer>().First(p => p.name == "talentPointer"));
        UnitTalentsController talents = UnitTalentsController.Get();
        SkillRankIcon Rank1() => Shown<SkillRankIcon>(talents, s => s.card.core.id == 20 && s.card.rank == 1);
        // Buying rank 1 of card 20 asks whether to fill the deck. Accepting brings the deck to
        // MyUnitsController.minCards on both sides and spends the rank point.
        Click(Pointer<CompletePointer>(Rank1()));
        Ok("$fill_deck_option");
        GameFixture.Wait(() => (int?)ServerUnit(a, id)["ranks"]["20"] == 1);
        Assert.Equal(1, unit.GetCardRank(20));
        Assert.Equal(0, unit.rank_points);
        Assert.Equal(MyUnitsController.minCards, unit.puCards.Count);
        Assert.Equal(MyUnitsController.minCards, Server(a, p => p["units"].First(u => (int)u["core"]["id"] == id)["cards"].Count()));
        // A right click on the rank takes it back and removes every card 20 from the deck.
        Click(Pointer<CompletePointer>(Rank1()), true);
        GameFixture.Wait(() => (int?)ServerUnit(a, id)["ranks"]["20"] == 0);
        Assert.Equal(0, unit.GetCardRank(20));
        Assert.DoesNotContain(unit.puCards, c => c.core.card_id == 20);

        // a talent and back
        TalentIcon Talent(int talent_id) => Shown<TalentIcon>(talents, t => t.config.id == talent_id);
        // A left click adds a talent rank and a right click removes it, each checked on the
        // server.
        Click(Pointer<ClickPointer>(Talent(1)));
        GameFixture.Wait(() => (int?)ServerUnit(a, id)["talents"]["1"] == 1);
        Assert.Equal(1, unit.GetTalentCurrentRank(1));
        Click(Pointer<ClickPointer>(Talent(1)), true);
        GameFixture.Wait(() => (int?)ServerUnit(a, id)["talents"]["1"] == 0);
        Assert.Equal(0, unit.GetTalentCurrentRank(1));

        // the server has the point spent already: the talent is refused and its state comes back
        lock (GameServer.sync) {
            // Giving talent 4 a rank on the server alone spends the point the client still thinks
            // it has.
            a.player["units"].First(u => (int)u["core"]["id"] == id)["core"]["talents"]["4"] = 1;
        }
        Click(Pointer<ClickPointer>(Talent(1)));
        // The server refuses with 0 points available. The client then takes the server's state:
        // talent 1 stays at 0, talent 4 shows 1 and no talent points remain.
        Assert.Equal("$points_available@0", WaitModal("$add_talent_failed").GetDescription());
        Assert.Equal(0, unit.GetTalentCurrentRank(1));
        Assert.Equal(1, unit.GetTalentCurrentRank(4));
        Assert.Equal(0, unit.talent_points);
    }

    [Fact]
    public void GrimoireCardsEvolveAndDisenchant()
    {
        Account a = NewAccount(x => {
            // Five copies of card 30 are enough to evolve it. Two copies of card 31 are used up by
            // the disenchant.
            AddCard(x, 30, 5);
            AddCard(x, 31, 2);
        });
        game.Enter(a);
        GameFixture.Press(Key.G);
        MyCardsController cards = CanvasController.MyCards();
        CardIcon Icon(int card_id) => Shown<CardIcon>(cards, c => c.card.core.id == card_id);

        // A right click on the card opens its menu with evolve and disenchant.
        Click(Icon(30).pointer, true);
        Menu("$rc_card_evolve");
        Ok("$evolve_card_title");
        // The confirm and the result modal share a title, so a second wait picks up the result.
        WaitModal("$evolve_card_title");
        PlayerCard evolved = Me.GetPCardByCardIdRank(30, 2);
        Assert.Equal(1, evolved.core.qty);
        Assert.Null(Me.GetPCardByCardIdRank(30, 1));
        // The evolved card keeps the server row id, with the rank raised from 1 to 2 and one copy
        // left.
        Assert.Equal(Server(a, p => (int)p["cards"].First(c => (int)c["card_id"] == 30)["id"]), evolved.core.id);
        Assert.Equal(2, Server(a, p => (int)p["cards"].First(c => (int)c["card_id"] == 30)["rank"]));
        // Clears the result modal before the next right-click menu.
        ModalController.Get().RemoveAll();

        Click(Icon(31).pointer, true);
        Menu("$rc_card_disenchant");
        Ok("$disenchant_card_title");
        WaitModal("$disenchant_card_title");
        // Disenchanting the two copies of card 31 gives 20 of the EARTH currency. The server then
        // holds a single currency row with qty 20 and no card 31.
        Assert.Equal(20, Me.GetCurrencyQty(CoreElement.EARTH));
        Assert.Null(Me.GetPCardByCardIdRank(31, 1));
        Assert.Equal(20, Server(a, p => (int)p["currencies"].Single()["qty"]));
        Assert.False(Server(a, p => p["cards"].Any(c => (int)c["card_id"] == 31)));
    }

    [Fact]
    public void PushesReachThePlayerAndItsPanels()
    {
        Account a = NewAccount();
        game.Enter(a);
        int unit_id = Me.units[0].core.id;
        // The four pushes are sent under the lock in one batch. The unit push comes last, so the
        // test waits on it and then checks the earlier ones.
        lock (GameServer.sync) {
            a.session.Push("player.avatarXp", new JObject { ["avatar_id"] = 1, ["amount"] = 40 });
            a.session.Push("player.profession", new JObject { ["profession_id"] = 2, ["level"] = 1, ["experience"] = 30 });
            a.session.Push("player.item", new JObject { ["id"] = 777, ["item_id"] = 130, ["qty"] = 3 });
            // A deep copy of the unit with level 2, so the push carries new data while the
            // server's own record stays unchanged.
            JObject unit = (JObject)a.player["units"].First(u => (int)u["core"]["id"] == unit_id).DeepClone();
            unit["core"]["level"] = 2;
            a.session.Push("player.unit", unit);
        }
        GameFixture.Wait(() => Me.units[0].core.level == 2);
        Assert.Equal(30, Me.GetProfessionByProfessionId(2).core.experience);
        Assert.Equal(3, Me.GetItemById(777).core.qty);

        GameFixture.Press(Key.V);
        // The avatar panel must reflect the 40 avatar experience pushed for avatar 1.
        AvatarEntry fox = Shown<AvatarEntry>(CanvasController.Avatar(), e => e.id == 1);
        Assert.Equal(40, fox.experience);
    }
}
