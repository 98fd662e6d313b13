// Hand-written in place of the wrapper Unity generates from the input actions asset, which is not in the project.
using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions: one action map per control mode, each with its actions bound to the
/// keys the game's texts name. Controls enables the maps of the current mode.
/// </summary>
public class ActionsInput
{
    /// <summary>
    /// Each map is built once with its owner and kept for the object's life; the same key is bound
    /// in several maps (w in Player and TutoWASD, e in Player and Battle, c in UI and Map), and
    /// which action fires depends only on which maps are enabled at the time.
    /// </summary>
    public ALWAYSActions ALWAYS { get; } = new ALWAYSActions();
    public UIActions UI { get; } = new UIActions();
    public ChatActions Chat { get; } = new ChatActions();
    public GridActions Grid { get; } = new GridActions();
    public MapActions Map { get; } = new MapActions();
    public PlayerActions Player { get; } = new PlayerActions();
    public NPCTalkActions NPCTalk { get; } = new NPCTalkActions();
    public TutoWASDActions TutoWASD { get; } = new TutoWASDActions();
    public BattleActions Battle { get; } = new BattleActions();

    /// <summary>
    /// Turns on all nine maps together, so while they are all on, one press of a shared key
    /// performs an action in each map that binds it, e.g. q performs UI.QuestLog, Map.QuestLog and
    /// Battle.LeftItem.
    /// </summary>
    public void Enable()
    {
        ALWAYS.Enable();
        UI.Enable();
        Chat.Enable();
        Grid.Enable();
        Map.Enable();
        Player.Enable();
        NPCTalk.Enable();
        TutoWASD.Enable();
        Battle.Enable();
    }

    /// <summary>
    /// Turns off all nine maps, ALWAYS included, so no action here reports input until its map is
    /// enabled again.
    /// </summary>
    public void Disable()
    {
        ALWAYS.Disable();
        UI.Disable();
        Chat.Disable();
        Grid.Disable();
        Map.Disable();
        Player.Disable();
        NPCTalk.Disable();
        TutoWASD.Disable();
        Battle.Disable();
    }

    #region ALWAYS

    /// <summary>
    /// Enabled once by Controls and never switched off: the cursor follows the left button.
    /// </summary>
    public class ALWAYSActions
    {
        /// <summary>
        /// Each nested class owns one map created in code, with no asset behind it; its actions are
        /// added in the constructor, before anything can enable the map.
        /// </summary>
        private readonly InputActionMap map = new InputActionMap("ALWAYS");
        /// <summary>
        /// Set only in the constructor; listeners subscribe to its started, performed or canceled
        /// events.
        /// </summary>
        public InputAction LeftMouseDown { get; }

        public ALWAYSActions()
        {
            LeftMouseDown = map.AddAction("LeftMouseDown", "<Mouse>/leftButton");
        }

        /// <summary>
        /// Get hands out the underlying map itself, so callers can read or change it directly, such
        /// as enabling it apart from Enable.
        /// </summary>
        public InputActionMap Get() { return map; }
        public void Enable() { map.Enable(); }
        public void Disable() { map.Disable(); }
        /// <summary>
        /// Read from the map each time, so it reflects Enable or Disable calls made through this
        /// class, through ActionsInput or on the map returned by Get.
        /// </summary>
        public bool enabled => map.enabled;
    }

    #endregion

    #region UI

    /// <summary>
    /// Panel hotkeys close their panel (UIX); arrows step through a modal amount or the units.
    /// </summary>
    public class UIActions
    {
        private readonly InputActionMap map = new InputActionMap("UI");
        /// <summary>
        /// The four arrow keys are bound only in this map, so stepping with the arrows works only
        /// while UI is enabled.
        /// </summary>
        public InputAction DPAD_Up { get; }
        public InputAction DPAD_Down { get; }
        public InputAction DPAD_Left { get; }
        public InputAction DPAD_Right { get; }
        /// <summary>
        /// The panel hotkeys use the same letters as MapActions, one action per key, so a handler
        /// subscribes per panel rather than working out which key was pressed.
        /// </summary>
        public InputAction MyUnits { get; }
        public InputAction MyInventory { get; }
        public InputAction MyCards { get; }
        public InputAction WorldMap { get; }
        public InputAction Professions { get; }
        public InputAction AlphaTasks { get; }
        public InputAction Avatars { get; }
        public InputAction QuestLog { get; }
        public InputAction PVP { get; }
        /// <summary>
        /// Enter and Escape are also bound in Map and NPCTalk, and Escape in Battle as well.
        /// </summary>
        public InputAction Enter { get; }
        public InputAction Cancel { get; }

        public UIActions()
        {
            DPAD_Up = map.AddAction("DPAD_Up", "<Keyboard>/upArrow");
            DPAD_Down = map.AddAction("DPAD_Down", "<Keyboard>/downArrow");
            DPAD_Left = map.AddAction("DPAD_Left", "<Keyboard>/leftArrow");
            DPAD_Right = map.AddAction("DPAD_Right", "<Keyboard>/rightArrow");
            MyUnits = map.AddAction("MyUnits", "<Keyboard>/c");
            MyInventory = map.AddAction("MyInventory", "<Keyboard>/i");
            MyCards = map.AddAction("MyCards", "<Keyboard>/g");
            WorldMap = map.AddAction("WorldMap", "<Keyboard>/m");
            Professions = map.AddAction("Professions", "<Keyboard>/p");
            AlphaTasks = map.AddAction("AlphaTasks", "<Keyboard>/t");
            Avatars = map.AddAction("Avatars", "<Keyboard>/v");
            QuestLog = map.AddAction("QuestLog", "<Keyboard>/q");
            PVP = map.AddAction("PVP", "<Keyboard>/j");
            Enter = map.AddAction("Enter", "<Keyboard>/enter");
            Cancel = map.AddAction("Cancel", "<Keyboard>/escape");
        }

        public InputActionMap Get() { return map; }
        public void Enable() { map.Enable(); }
        public void Disable() { map.Disable(); }
        public bool enabled => map.enabled;
    }

    #endregion

    #region Chat

    /// <summary>
    /// Enabled alone while a text field is typed in, so letters reach no hotkey; it has no actions.
    /// </summary>
    public class ChatActions
    {
        /// <summary>
        /// Having no actions, enabling this map reports no input; its enabled flag still turns
        /// true, which a mode check can read.
        /// </summary>
        private readonly InputActionMap map = new InputActionMap("Chat");

        public InputActionMap Get() { return map; }
        public void Enable() { map.Enable(); }
        public void Disable() { map.Disable(); }
        public bool enabled => map.enabled;
    }

    #endregion

    #region Grid

    /// <summary>
    /// Enabled in the map and battle modes; it has no actions.
    /// </summary>
    public class GridActions
    {
        /// <summary>
        /// As with Chat, its enabled flag is the only thing this map offers.
        /// </summary>
        private readonly InputActionMap map = new InputActionMap("Grid");

        public InputActionMap Get() { return map; }
        public void Enable() { map.Enable(); }
        public void Disable() { map.Disable(); }
        public bool enabled => map.enabled;
    }

    #endregion

    #region Map

    /// <summary>
    /// Panel hotkeys as named in the panel tooltips; Enter focuses the chat, Esc opens settings.
    /// </summary>
    public class MapActions
    {
        /// <summary>
        /// Same nine panel letters and Enter/Escape as UIActions but without the arrows; being a
        /// separate map, the map mode's hotkeys can be on while the UI arrows are off.
        /// </summary>
        private readonly InputActionMap map = new InputActionMap("Map");
        public InputAction MyUnits { get; }
        public InputAction MyInventory { get; }
        public InputAction MyCards { get; }
        public InputAction WorldMap { get; }
        public InputAction Professions { get; }
        public InputAction AlphaTasks { get; }
        public InputAction Avatars { get; }
        public InputAction QuestLog { get; }
        public InputAction PVP { get; }
        public InputAction Enter { get; }
        public InputAction Cancel { get; }

        public MapActions()
        {
            MyUnits = map.AddAction("MyUnits", "<Keyboard>/c");
            MyInventory = map.AddAction("MyInventory", "<Keyboard>/i");
            MyCards = map.AddAction("MyCards", "<Keyboard>/g");
            WorldMap = map.AddAction("WorldMap", "<Keyboard>/m");
            Professions = map.AddAction("Professions", "<Keyboard>/p");
            AlphaTasks = map.AddAction("AlphaTasks", "<Keyboard>/t");
            Avatars = map.AddAction("Avatars", "<Keyboard>/v");
            QuestLog = map.AddAction("QuestLog", "<Keyboard>/q");
            PVP = map.AddAction("PVP", "<Keyboard>/j");
            Enter = map.AddAction("Enter", "<Keyboard>/enter");
            Cancel = map.AddAction("Cancel", "<Keyboard>/escape");
        }

        public InputActionMap Get() { return map; }
        public void Enable() { map.Enable(); }
        public void Disable() { map.Disable(); }
        public bool enabled => map.enabled;
    }

    #endregion

    #region Player

    /// <summary>
    /// Movement keys are held (started/canceled); Interact acts on performed.
    /// </summary>
    public class PlayerActions
    {
        private readonly InputActionMap map = new InputActionMap("Player");
        /// <summary>
        /// One action per movement key so each can be held on its own; pressing two at once gives
        /// two held actions rather than one combined direction.
        /// </summary>
        public InputAction W { get; }
        public InputAction A { get; }
        public InputAction S { get; }
        public InputAction D { get; }
        /// <summary>
        /// Interact shares e with Battle's RightItem, and D shares d with Battle's Discard; with
        /// both maps on, one press performs both.
        /// </summary>
        public InputAction Interact { get; }

        public PlayerActions()
        {
            W = map.AddAction("W", "<Keyboard>/w");
            A = map.AddAction("A", "<Keyboard>/a");
            S = map.AddAction("S", "<Keyboard>/s");
            D = map.AddAction("D", "<Keyboard>/d");
            Interact = map.AddAction("Interact", "<Keyboard>/e");
        }

        public InputActionMap Get() { return map; }
        public void Enable() { map.Enable(); }
        public void Disable() { map.Disable(); }
        public bool enabled => map.enabled;
    }

    #endregion

    #region NPCTalk

    /// <summary>
    /// Enter or Space goes on, Esc closes, a digit picks the option with that shortcut.
    /// </summary>
    public class NPCTalkActions
    {
        private readonly InputActionMap map = new InputActionMap("NPCTalk");
        public InputAction Enter { get; }
        public InputAction Cancel { get; }
        public InputAction Numbers { get; }

        public NPCTalkActions()
        {
            // Enter gets a second binding, so enter and space perform the same action and have the
            // same effect for any handler of Enter.
            Enter = map.AddAction("Enter", "<Keyboard>/enter");
            Enter.AddBinding("<Keyboard>/space");
            Cancel = map.AddAction("Cancel", "<Keyboard>/escape");
            // Numbers is one action bound to ten keys, 1 to 9 then 0, so a single handler serves
            // all digits and works out the digit itself.
            Numbers = map.AddAction("Numbers", "<Keyboard>/1");
            Numbers.AddBinding("<Keyboard>/2");
            Numbers.AddBinding("<Keyboard>/3");
            Numbers.AddBinding("<Keyboard>/4");
            Numbers.AddBinding("<Keyboard>/5");
            Numbers.AddBinding("<Keyboard>/6");
            Numbers.AddBinding("<Keyboard>/7");
            Numbers.AddBinding("<Keyboard>/8");
            Numbers.AddBinding("<Keyboard>/9");
            Numbers.AddBinding("<Keyboard>/0");
        }

        public InputActionMap Get() { return map; }
        public void Enable() { map.Enable(); }
        public void Disable() { map.Disable(); }
        public bool enabled => map.enabled;
    }

    #endregion

    #region TutoWASD

    /// <summary>
    /// The WASD choice tutorial previews the keys while they are held.
    /// </summary>
    public class TutoWASDActions
    {
        /// <summary>
        /// Binds the same four keys as PlayerActions in a map of its own, so the tutorial can watch
        /// them while the Player map, and its Interact, stay off.
        /// </summary>
        private readonly InputActionMap map = new InputActionMap("TutoWASD");
        public InputAction W { get; }
        public InputAction A { get; }
        public InputAction S { get; }
        public InputAction D { get; }

        public TutoWASDActions()
        {
            W = map.AddAction("W", "<Keyboard>/w");
            A = map.AddAction("A", "<Keyboard>/a");
            S = map.AddAction("S", "<Keyboard>/s");
            D = map.AddAction("D", "<Keyboard>/d");
        }

        public InputActionMap Get() { return map; }
        public void Enable() { map.Enable(); }
        public void Disable() { map.Disable(); }
        public bool enabled => map.enabled;
    }

    #endregion

    #region Battle

    /// <summary>
    /// Keys the battle tutorials name: 1-9 and 0 pick a hand card, D discards the hovered one, Q/E
    /// use the consumables, ' passes the turn or ends placement, Esc cancels.
    /// </summary>
    public class BattleActions
    {
        private readonly InputActionMap map = new InputActionMap("Battle");
        /// <summary>
        /// Numbers mirrors NPCTalk's ten digit bindings; BattleController finds the digit as the
        /// index of the key pressed this frame in a list from 0 to 9, so 1 gives 1 and 0 gives 0.
        /// </summary>
        public InputAction Numbers { get; }
        public InputAction Discard { get; }
        public InputAction LeftItem { get; }
        public InputAction RightItem { get; }
        public InputAction PassTurn { get; }
        public InputAction Cancel { get; }

        public BattleActions()
        {
            Numbers = map.AddAction("Numbers", "<Keyboard>/1");
            Numbers.AddBinding("<Keyboard>/2");
            Numbers.AddBinding("<Keyboard>/3");
            Numbers.AddBinding("<Keyboard>/4");
            Numbers.AddBinding("<Keyboard>/5");
            Numbers.AddBinding("<Keyboard>/6");
            Numbers.AddBinding("<Keyboard>/7");
            Numbers.AddBinding("<Keyboard>/8");
            Numbers.AddBinding("<Keyboard>/9");
            Numbers.AddBinding("<Keyboard>/0");
            // In BattleController, Discard acts on the hovered card, or on the selected one when
            // none is hovered.
            Discard = map.AddAction("Discard", "<Keyboard>/d");
            // Here q and e use the consumable items, while in Map and UI q opens the quest log and
            // in Player e interacts, so what a press does depends on which maps are enabled.
            LeftItem = map.AddAction("LeftItem", "<Keyboard>/q");
            RightItem = map.AddAction("RightItem", "<Keyboard>/e");
            // The quote path is the apostrophe key; BattleController ends placement with it while
            // placing and passes the turn otherwise.
            PassTurn = map.AddAction("PassTurn", "<Keyboard>/quote");
            // Escape is handled by BattleController.OnCancelPerformed.
            Cancel = map.AddAction("Cancel", "<Keyboard>/escape");
        }

        public InputActionMap Get() { return map; }
        public void Enable() { map.Enable(); }
        public void Disable() { map.Disable(); }
        public bool enabled => map.enabled;
    }

    #endregion
}
