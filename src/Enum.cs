// Options for parsing of Alpha Tasks
public enum AlphaTaskParseType
{
    /// <summary>
    /// Explicit numbers pin each value, so adding members cannot shift the stored or sent values.
    /// </summary>
    NONE = 0,
    CARD = 1,
    CARD_MAINTYPE = 2,
    ELEMENT = 3,
    JOB = 4,
    ITEM = 5,
    ITEM_CATEGORY = 6,
    ITEM_TYPE = 7,
    ITEM_SUBTYPE = 8,
    ITEM_RARITY = 9,
    MAP = 10,
    PROFESSION = 11,
    QUEST = 12
}

public enum AlphaTaskTpEvent
{
    NONE = 0,
    ADD = 1,
    SET = 2,
    LIST = 3,
    DAILY = 4
}

public enum AudioChannel
{
    MASTER = 0,
    MUSIC = 1,
    EFFECT = 2,
    AMBIENT = 3
}

public enum BattleCardListingType
{
    DECK = 0,
    METATARGET = 1,
    GRAVEYARD = 2,
    VOIDED = 3
}

public enum BattleCardLocation
{
    HAND = 0,
    SELECTED = 1,
    DISPLAY = 2,
    LIST = 3,
    CONSUMABLES = 4
}

/// <summary>
/// Members have implicit values, so inserting one in the middle shifts every setting stored after
/// it; new settings belong at the end.
/// </summary>
public enum BooleanSetting
{
    NONE,
    SHOW_OWN_NAME,
    SHOW_NPC_NAMES,
    SHOW_MONSTER_NAMES,
    SHOW_PORTAL_NAMES,
    EVENTS_QUEST_STATE,
    EVENTS_QUEST_PROGRESS,
    EVENTS_ALPHATASK_PROGRESS,
    EVENTS_ALPHATASK_COMPLETE,
    EVENTS_PROFESSION_EXP,
    EVENTS_PROFESSION_LEVEL,
    AUDIO_MASTER_ENABLED,
    AUDIO_MUSIC_ENABLED,
    AUDIO_EFFECT_ENABLED,
    AUDIO_AMBIENT_ENABLED,
    GRAPHICS_VSYNC,
    GRAPHICS_FPS_LIMIT,
    EDGE_PANNING
}

public enum BoundType
{
    NONE,
    BOE,
    BOP
}

/// <summary>
/// WorldSpaceController.RemoveEntry matches on these values; each Add method replaces only entries
/// of its own type.
/// </summary>
public enum CanvasObjectType
{
    NAME,
    HANDLER,
    QUESTICON,
    TOOLTIP,
    BALOON
}

public enum CardMechanic
{
    MAINTYPE_MOVE,
    MAINTYPE_ACT,
    CANT_MOVE,
    AGGRO
}

/// <summary>
/// NONE comes last here, so the default value of a CoreElement field is FIRE rather than NONE.
/// </summary>
public enum CoreElement
{
    FIRE,
    WATER,
    WIND,
    EARTH,
    DARK,
    LIGHT,
    NONE
}

/// <summary>
/// CanvasString.SetIcon takes this as nullable; null means no icon.
/// </summary>
public enum CanvasStringIcon
{
    GEAR,
    REST,
    MEAL,
    ELITE1
}

public enum ControlsMode
{
    MAP,
    CHAT,
    BATTLE,
    UI,
    TRADE,
    NPCTALK,
    SUSPENDED,
    TUTO_WASD,
    NONE,
    FASTTRAVEL
}

/// <summary>
/// The trailing comma is legal C#, and the member count is three.
/// </summary>
public enum ControlDirectional
{
    DEFAULT,
    TOP_LEFT,
    TOP_RIGHT,
}

public enum ConfirmMode
{
    NORMAL,
    DANGER
}

// Identify Datafile parsing
public enum DataPrefix
{
    NONE,
    ALL,
    CHAT,
    CLIENT,
    CONNECTION,
    GAMESTATE,
    GM,
    INVENTORY,
    MAP,
    PANELS_UNLOCKED,
    SETTINGS,
    TUTORIAL,
    TESTS
}

// What property gets colored when a button is disabled
internal enum DisabledColorType
{
    UNCHANGED,
    COLOR,
    ALPHA
}

public enum EffectType
{
    /// <summary>
    /// NONE is last, so a default EffectType is PHYSICAL.
    /// </summary>
    PHYSICAL,
    MAGICAL,
    NONE
}

public enum FloatingAttachX
{
    LEFT,
    RIGHT,
    CENTER,
    DEFAULT
}

public enum FloatingAttachY
{
    TOP,
    BOTTOM,
    CENTER,
    DEFAULT
}

public enum FloatingGrowX
{
    RIGHT,
    LEFT,
    BOTH,
    DEFAULT
}

public enum FloatingGrowY
{
    /// <summary>
    /// DEFAULT and BOTH are in the opposite order from FloatingGrowX, so the same position does not
    /// mean the same choice on both axes.
    /// </summary>
    TOP,
    BOTTOM,
    DEFAULT,
    BOTH
}

public enum FloatingType
{
    CARD,
    ITEM,
    CHATLINK,
    TEXT,
    PANEL_BUTTON,
    SHOPLIST,
    DEFAULT
}

// Grids
public enum GridType
{
    WORLD,
    BATTLE,
    TEST,
    DUNGEON
}

// Currencies of the game
public enum GameCurrency
{
    NONE,
    GOLD,
    ALPHATOKENS,
    FIRE_ESSENCE,
    WATER_ESSENCE,
    WIND_ESSENCE,
    EARTH_ESSENCE,
    DARK_ESSENCE,
    LIGHT_ESSENCE
}

// Events that controller respond to
public enum GameEvent
{
    PLAYER_STARTED_MOVING
}

/// <summary>
/// Names use underscores because dots are not allowed in identifiers; the order follows increasing
/// version, so comparing values is the same as comparing versions.
/// </summary>
public enum GameVersion
{
    v0_0_0,
    v0_36_3,
    v0_39_0,
    v0_41_0
}

// How to set a value for things like game settings
public enum GenericDataChangeMethod
{
    SET,
    ADD,
    MULTI,
    TOGGLE
}

public enum GenericDataChangeType
{
    INT,
    FLOAT,
    STRING
}

public enum GenericOrdering
{
    NONE,
    ASC,
    DESC
}

// Position of a character related to previous location
public enum KeyDir
{
    NONE,
    TOP_LEFT,
    DOWN_RIGHT,
    DOWN_LEFT,
    TOP_RIGHT
}

// Texts that have translations
public enum Language
{
    /// <summary>
    /// Description holds the locale string; the languages start at 1, and 0 is NONE, what
    /// GameData.language reads before the player has picked one.
    /// </summary>
    NONE = 0,
    [System.ComponentModel.Description("pt_BR")]
    pt_BR = 1,
    [System.ComponentModel.Description("en_US")]
    en_US
}

public enum HelpMessageType
{
    NORMAL,
    ERROR
}

public enum InventoryHelpBlockType
{
    REGULAR,
    EQUIPPED,
    WILLBIND,
    BOUND,
    QUESTSTARTER,
    QUEST
}

public enum ItemCategory
{
    NONE,
    GEAR,
    CONSUMABLE,
    MATERIAL,
    QUEST
}

public enum ItemFilterFilter
{
    NONE,
    GEAR_HAND1,
    GEAR_HAND2,
    GEAR_HEAD,
    GEAR_BODY,
    GEAR_FEET,
    GEAR_ACCESSORY,
    GEAR_CONSUMABLE,
    CONSUMABLE,
    MATERIAL,
    QUEST
}

public enum ItemSlot
{
    NONE,
    HAND1,
    HAND2,
    HEAD,
    BODY,
    FEET,
    ACCESSORY1,
    ACCESSORY2,
    CONSUMABLE1,
    CONSUMABLE2
}

public enum ItemSubType
{
    NONE,
    SWORD,
    SPEAR,
    BOW,
    STAFF,
    SHIELD,
    BOOK,
    CLOTH,
    LEATHER,
    MAIL,
    FOOD,
    DRINK,
    ELIXIR,
    BELT,
    EARRING,
    NECKLACE,
    RING,
    GLOVE
}

public enum ItemTooltipSource
{
    /// <summary>
    /// NONE is not first here, so a default value is GEARSLOT.
    /// </summary>
    GEARSLOT,
    NONE,
    ITEMICON
}

public enum ItemType
{
    NONE,
    HAND1,
    HAND2,
    HEAD,
    BODY,
    FEET,
    ACCESSORY,
    GCONSUMABLE,
    RECOVER,
    BUFF_TEMP,
    BUFF_FIXED,
    TELEPORT,
    ANIMAL,
    MAGICAL,
    MINERAL,
    VEGETAL,
    MAINQUEST,
    SIDEQUEST,
    DAILYQUEST,
    QUESTSTARTER,
    RECIPE
}

public enum MapDifficulty
{
    TRIVIAL,
    PROGRESSING,
    NORMAL,
    HARD
}

public enum MapType
{
    CITY,
    FIELD,
    ARENA,
    DUNGEON
}

public enum NewItemType
{
    ITEM,
    GOLD
}

public interface IClosableWindow
{
    void OpenWindow();
    bool CloseWindow();
    UnityEngine.GameObject gameObject { get; }
}

public interface IPooledObject
{
    void OnInstantiated();
    void OnEnabledFromPool();
    void OnDisabledFromPool();
}

public enum IntSetting
{
    NONE,
    WASD_MODE,
    AUDIO_MASTER_VOLUME,
    AUDIO_MUSIC_VOLUME,
    AUDIO_EFFECT_VOLUME,
    AUDIO_AMBIENT_VOLUME,
    /// <summary>
    /// This name is spelled differently from BooleanSetting.GRAPHICS_FPS_LIMIT, so the two do not
    /// match when joined by name.
    /// </summary>
    GRAPHICS_FSP_LIMIT,
    GRAPHICS_DISPLAY_MODE,
    GRAPHICS_DISPLAY_SIZE
}

public enum MusicCode
{
    NONE,
    SYSTEM_LOGIN,
    BATTLE_GENERIC_001,
    CITY_PORT_001,
    CITY_DESERT_001,
    TROPICAL_PH101,
    DESERT_PH101,
    DESERT_PH110,
    CAVE_PH301,
    MEADOWS_PH102,
    MEADOWS_PH110,
    FOREST_001,
    FOREST_PH110,
    MOUNTAIN_001,
    SWAMP_001
}

public enum OutfitIconLocation
{
    CASHSHOP,
    PURCHASES
}

public enum OutfitSectionCode
{
    HEAD,
    FACE,
    CHEST,
    LEGS,
    BACK,
    PETS
}

public enum OutfitSpriteMode
{
    FRAME,
    FULL
}

public enum PlayerItemAmountType
{
    QTY,
    FREE
}

// Reward for logging into PvP with less than average FAME
public enum PVPRewardCode
{
    BASE,
    FAMEDIFF,
    TOOFAST,
    BORINGENEMY,
    SAMEIP,
    TOTAL
}

public enum PanelBarKey
{
    UNITS,
    ITEMS,
    CARDS,
    QUESTLOG,
    MAP,
    PROFESSIONS,
    PVP,
    ALPHATASKS,
    CASHSHOP,
    SETTINGS,
    AVATARS
}

// Strength of password
public enum PasswordStrength
{
    Blank = 0,
    VeryWeak = 1,
    Weak = 2,
    Medium = 3,
    Strong = 4,
    VeryStrong = 5
}

public enum QuestGoalType
{
    /// <summary>
    /// The meaning of the quantity depends on the goal type, as the notes on each member say.
    /// </summary>
    KILL, // qty=0: Just kill X monsters; qty=X: Kill X of specified monster
    ITEM, // Collect qty of item
    VAR, // Just play the game for X
    BATTLE, // Win X battles (all, battlecode, monstercode)
    DELIVER, // Find NPC on map to deliver some item
}

public enum QuestIcon
{
    START,
    END
}

public enum QuestRemoveType
{
    DONE,
    ABANDON,
    FAILED
}

public enum QuestRepeatInterval
{
    NONE,
    DAILY,
    WEEKLY,
    MONTHLY,
    YEARLY
}

public enum QuestRewardType
{
    ITEM,
    GOLD,
    CARD,
    UNIT,
    AVATAR
}

public enum QuestType
{
    MAIN,
    SIDE,
    REPEAT
}

// Color of movement range tiles
public enum RangeColor
{
    ATTACK,
    MIXED,
    BUFF,
    SUMMON,
    MOVE
}

public enum RangeMode
{
    MOVE,
    MAGIC,
    SHOT,
    NORMAL
}

public enum RangeStyle
{
    CELL,
    LINE,
    SQUARE
}

public enum RarityQuality
{
    POOR,
    COMMON,
    UNCOMMON,
    RARE,
    EPIC,
    LEGENDARY,
    AUTO,
    AVATAR
}

public enum RollActionType
{
    NONE,
    NEED,
    GREED,
    PASS
}

// What type of skill data is being rendered into a SkillTreeItem Unit
public enum SkillType
{
    GEAR,
    CLASS,
    GRIMORY,
    BATTLE_HAND,
    BATTLE_DETAIL,
    UNDEFINED
}

public enum SkillTabCode
{
    UNIT,
    PLAYER
}

public enum SpriteMovementType
{
    NORMAL,
    FORCED
}

// All the attributes a unit may have
public enum Stat
{
    NONE,
    /* Temp Stats */
    HP,             // Health: Reach 0 and you get KO'ed
    MAX_HP,
    MP,             // Mana: Spend it to cast spells
    MAX_MP,
    AP,             // Action Points
    MAX_AP,
    /* Base Stats */
    VIT,            // Vitality
    STA,
    WIS,
    STR,
    DEX,
    INT,            // Affects bonus INT damage
    SPR,            // Affects bonus INT healing
    /* Derived Stats */
    MOVE,           // Base movement (2)
    /// <summary>
    /// As a worked example, a SPD of 20 gives a CT of 100/20 = 5.
    /// </summary>
    SPD,            // CT = 100/SPD: if SPD 10, CT 10, if SPD 30, CT 3...
    POWER,          // Affects bonus STR damage
    WEAPON,         // Uses a die from poker hand to generate a base weapon damage which then is multiplied by power stat
    DMGDONE,        // Damage bonus to anything
    DMGTAKEN,       // Damage tax of anything
    BONUSDMG,       // Multiplier for card effects that depend on unit atk value
    BONUSHEAL,      // Multiplier for card effects that depend on unit recover value
    HITCHANCE,      // Chance of landing an attack
    CRITCHANCE,     // Chance of applying double damage
    AGGRO,          // AI Preferences for targets
    ARMOR,          // Physical armor, do not count down
    PROT,           // Chance of ignoring an attack, Fixed damage reduction. Count down.
    RESIST,         // Chance releatd of ignoring an attack, Fixed damage taken reduction. Count down
    DODGE,          // Chance of ignoring an attack
    RANGE_WEAPON,
    CT,             // Countdown for a unit to act, should be kept abstract but the value is always a positive number
    MAX_CT,         // Countdown reset on unit turn. Lower is earlier, higher is later.
    HAND_SIZE,
    /* Card Range */
    RANGE_CONSUMABLE,
    RANGE_BLADE,
    RANGE_SPEAR,
    RANGE_BOW,
    RANGE_STAFF,
    /* Generic */
    EXP,            // Experience: Unlocks new levels
    MAX_EXP,
    LEVEL,          // Composed of all stats; Also sometimes unlock cards/skills
    /* Unused */
    HITBACK,
    HP_REGEN,
    AP_REGEN,
    MP_REGEN,
    HP_STEAL,
    AP_STEAL,
    MP_STEAL
}

public enum SummonQuality
{
    NONE,
    MINION,
    NORMAL,
    ELITE
}

public enum SystemHealth
{
    AMAZING,
    GOOD,
    NORMAL,
    BAD,
    REALLYBAD
}

public enum TalentSkill
{
    NONE,
    ANY,
    SWORD,
    DAGGER,
    SPEAR,
    BOW,
    STAFF,
    CONSUMABLE
}

public enum ToggleButtonType
{
    CHECKBOX,
    RADIOBUTTON
}

public enum TutxDoneFor
{
    NONE,
    DISPLAYED,
    OLD_CONTENT,
    KNOWN_VERSION
}
