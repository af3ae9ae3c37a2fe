/*
 * The Game scene: the camera with its brain, the world (terrain, entity and player controller
 * prefabs, post-processing), the UI manager with its canvases, windows, HUD and overlays, the
 * managers of the stations and dialogs, the world indicators, and one packet listener for each
 * packet that these objects handle.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VelteTo.Components;
using VelteTo.Managers;
using VelteTo.UI;
using static VelteTo.Main.SceneBuilding;

namespace VelteTo.Main
{
    internal static class GameScene
    {
        /// <summary>
        /// The build order matters wherever a later step reads an earlier object. The world manager
        /// and UI manager come first, the dialog window needs the UI manager's main canvas, and the
        /// listener table at the end refers to the managers and windows made above.
        /// </summary>
        internal static void Build()
        {
            // The brain lets the player controller's virtual camera drive the main camera.
            Shared.MainCamera().gameObject.AddComponent<CinemachineBrain>();
            Shared.EventSystem();
            Shared.AudioManager();
            // The world manager takes its prefabs from Assets, so Assets.Register must have run
            // before this.
            WorldManager world = Shared.WorldManager(("_entityPrefab", Assets.EntityPrefab), ("_playerControllerPrefab", Assets.PlayerControllerPrefab));
            // Post-processing preferences attach to the first post-process volume found under the
            // world manager.
            world.GetComponentInChildren<UnityEngine.Rendering.PostProcessing.PostProcessVolume>().gameObject.AddComponent<PostProcessPreferencesComponent>();

            UIManager ui = UserInterface();
            var dialog = Dialog(Get<Canvas>(ui, "_mainCanvas").transform);
            var cooking = NewObject("CookingManager").AddComponent<CookingManager>();
            var barter = NewObject("BarterManager").AddComponent<BarterManager>();
            // The dialog manager gets the dialog window built just above.
            var dialogs = Set(NewObject("DialogManager").AddComponent<DialogManager>(), ("_dialogUi", dialog));
            var bank = NewObject("BankManager").AddComponent<BankManager>();
            var fishing = NewObject("FishingManager").AddComponent<FishingManager>();

            Transform canvas = Get<Canvas>(ui, "_mainCanvas").transform;
            // Crafting and ritual windows share one layout from Stations. Each then wires its own
            // buttons, and crafting also gets three sounds.
            var crafting = Stations<CraftingUIComponent>("CraftingWindow", canvas);
            Wire(Get<Button>(crafting, "_craftButton"), crafting.OnClickCraft);
            Set(crafting, ("_beginCraftSound", Assets.Sound("craftBegin")), ("_completeCraftSound", Assets.Sound("craftComplete")), ("_failCraftSound", Assets.Sound("craftFail")));
            var ritual = Stations<RitualUIComponent>("RitualWindow", canvas);
            // The target mode label is moved into a new button wired to OnClickTargetMode.
            Get<TextMeshProUGUI>(ritual, "_castTargetButtonText").transform.SetParent(WiredButton("targetModeButton", ritual.transform, ritual.OnClickTargetMode).transform, false);
            Wire(Get<Button>(ritual, "_performRitualButton"), ritual.OnClickPerformRitual);
            Widget<ItemComboInputUIComponent>("ItemComboInput", canvas);
            // The focus text reads the interaction menu from the UI manager's property, so it
            // relies on UserInterface having set _interactionUI.
            Widget<FocusUIComponent>("FocusText", canvas, ("_interactionMenu", ui.InteractionUI), ("_interactionsMenuTransform", ui.InteractionUI.transform));

            Set(NewObject("PlayerFocusIndicator").AddComponent<PlayerFocusIndicatorComponent>(), ("_material", new Material(Shader.Find("Unlit/Color"))));
            var walkMarker = NewObject("PlayerMovementIndicator");
            walkMarker.AddComponent<MeshFilter>();
            walkMarker.AddComponent<MeshRenderer>();
            Fill(walkMarker.AddComponent<PlayerMovementIndicatorComponent>());
            // Relies on Fill having created a child named outlineMeshFilter, which gets its own
            // renderer.
            walkMarker.transform.Find("outlineMeshFilter").gameObject.AddComponent<MeshRenderer>();

            // One listener per packet id, all under one parent; for example, id 4 sends moves to
            // the world manager and id 30 opens cooking.
            var listeners = NewObject("PacketListeners").transform;
            foreach ((byte id, UnityEngine.Events.UnityAction<Network.Packets.NetworkPacket> handler) in new (byte, UnityEngine.Events.UnityAction<Network.Packets.NetworkPacket>)[]
                     {
                         (29, world.HandleWorldEntitiesPacket), (27, world.HandleEntityStatePacket), (4, world.HandleMovePacket), (13, world.HandleHaltPacket),
                         (8, world.HandleSpawnEntityPacket), (9, world.HandleDespawnEntityPacket), (5, world.HandleChatPacket), (10, world.HandleSpeakPacket),
                         (11, world.HandleAttackPacket), (56, world.HandleCombatStartPacket), (57, world.HandleCombatStopPacket), (15, world.HandleExpPacket),
                         (16, world.HandleLvlUpPacket), (17, world.HandleSkillsPacket), (18, world.HandleStatsPacket), (19, world.HandleInventoryPacket),
                         (20, world.HandleInventoryAddPacket), (21, world.HandleInventoryRemovePacket), (26, world.HandleInventoryUnequipPacket),
                         (28, world.HandleHealPacket), (91, world.HandleDamagePacket), (85, world.HandleMovementFailedPacket), (90, world.HandleSpawnEffectPacket),
                         (92, world.HandleItemPropertyBagDeltaPacket), (93, world.HandleQuestLogPacket), (95, world.HandleQuestPacket), (96, world.HandleAnimatorSetBoolPacket),
                         (41, ui.HandleSkillGuideOpenPacket), (89, ui.HandleMapOpenPacket),
                         (30, cooking.HandleCookingOpenPacket), (32, cooking.HandleCookingClosePacket), (35, cooking.HandleCookingAddItemPacket),
                         (36, cooking.HandleCookingRemoveItemPacket), (38, cooking.HandleCookingBeginPacket), (39, cooking.HandleCookingFinishPacket),
                         (43, barter.HandleBarterOpenPacket), (45, barter.HandleBarterClosePacket), (47, barter.HandleBarterMoveItemPacket),
                         (58, dialogs.HandleDialogPacket), (60, dialogs.HandleDialogEndPacket),
                         (65, bank.HandleBankInventoryOpenPacket), (66, bank.HandleBankInventoryClosePacket), (68, bank.HandleBankInventoryDepositPacket),
                         (70, bank.HandleBankInventoryWithdrawPacket), (54, fishing.HandleFishingStartPacket), (55, fishing.HandleFishingStopPacket),
                         (73, crafting.HandleCraftingOpenPacket), (75, crafting.HandleCraftingClosePacket), (77, crafting.HandleCraftingCraftPacket),
                         (80, ritual.HandleRitualOpenPacket), (82, ritual.HandleRitualClosePacket), (84, ritual.HandleRitualCastPacket),
                     })
            {
                Listen(listeners, id, handler);
            }
        }

        /// <summary>The UI manager with its canvases, windows, HUD, overlays and prefabs.</summary>
        private static UIManager UserInterface()
        {
            var ui = NewObject("UIManager").AddComponent<UIManager>();
            GameObject main = NewUI("MainCanvas", ui.transform);
            main.AddComponent<Canvas>();
            // The main canvas is sized to the screen as it is at build time.
            main.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
            Transform canvas = main.transform;

            // The inventory, bank and barter windows all use the same item cell prefab.
            var inventory = Widget<InventoryUIComponent>("InventoryWindow", canvas, ("_uiInventoryItemPrefab", Assets.InventoryItemCell));
            // The deposit-all field holds a plain object, so a button is added to it before it is
            // wired.
            Get<GameObject>(inventory, "_depositAllButton").AddComponent<Button>();
            Wire(Get<GameObject>(inventory, "_depositAllButton").GetComponent<Button>(), inventory.OnClickDepositAll);

            var cooking = Widget<CookingUIComponent>("CookingWindow", canvas, ("_inventoryItemUiPrefab", Assets.InventoryItemCell));
            Get<Slider>(cooking, "_durationSlider").gameObject.AddComponent<CanvasGroup>();
            Wire(Get<Button>(cooking, "_cookButton"), cooking.OnClickBeginCooking);
            Wire(Get<Button>(cooking, "_quantityIncreaseButton"), cooking.OnClickIncreaseQuantity);
            Wire(Get<Button>(cooking, "_quantityDecreaseButton"), cooking.OnClickDecreaseQuantity);
            Wire(Get<Button>(cooking, "_quantityAllButton"), cooking.OnClickAllQuantity);

            GameObject skillGuideObject = NewUI("SkillGuideWindow", canvas);
            Transform skillCells = NewUI("skillCellRect", skillGuideObject.transform).transform;
            // The skill cell prototype is created inside the skill cell rect it stands in.
            var skillGuide = Set(skillGuideObject.AddComponent<SkillGuideUIComponent>(), ("_skillCellRect", skillCells),
                ("_skillCellPrototype", Widget<SkillCellUIComponent>("skillCellPrototype", skillCells).gameObject));
            Fill(skillGuide);

            var bank = Widget<BankInventoryUIComponent>("BankWindow", canvas, ("_uiInventoryItemPrefab", Assets.InventoryItemCell));
            Get<GameObject>(bank, "_bankEmptyIndicatorPanel").AddComponent<TextMeshProUGUI>().text = "The vault is empty.";

            var barter = Widget<BarterUIComponent>("BarterWindow", canvas, ("_uiInventoryItemPrefab", Assets.InventoryItemCell));
            Wire(Get<Button>(barter, "_confirmButton"), barter.OnClickConfirm);
            // Declining closes the barter window through the UI manager rather than through a
            // method of the window.
            Wire(Get<Button>(barter, "_declineButton"), () => ui.CloseWindow(barter));

            GameObject menuObject = NewUI("InteractionMenu", canvas);
            // The amount panel sits beside the menu, hidden until a cell opens it; it closes itself once the menu is hidden.
            var quantityInput = Widget<InteractionQuantityInputUIComponent>("quantityInput", canvas);
            quantityInput.gameObject.SetActive(false);
            Transform header = NewUI("headerContentRectTransform", menuObject.transform).transform;
            Transform content = NewUI("contentRectTransform", menuObject.transform).transform;
            // There is one cell per enum value: 15 for InteractionType and 18 for
            // ItemInteractionType, named interaction0 to interaction14 and itemInteraction0 to
            // itemInteraction17.
            var menu = Set(menuObject.AddComponent<InteractionMenuUIComponent>(),
                ("_headerContentRectTransform", header), ("_contentRectTransform", content), ("_quantityInput", quantityInput),
                ("_uiEntityItemPrototype", Widget<InteractionMenuEntityItemUIComponent>("entityItemPrototype", header).gameObject),
                ("_interactionItems", Cells(content, "interaction", System.Enum.GetValues(typeof(InteractionType)).Length)),
                ("_itemInteractionCells", Cells(content, "itemInteraction", System.Enum.GetValues(typeof(ItemInteractionType)).Length)));
            Fill(menu);

            var chat = Widget<ChatUIComponent>("Chat", canvas, ("messageTextPrefab", Assets.TextLine));
            // Tab names form the field and object names; for example, System uses
            // _systemTabButtonText and makes systemTabButton, and each label is moved into its new
            // button.
            foreach ((string tab, UnityEngine.Events.UnityAction select) in new (string, UnityEngine.Events.UnityAction)[]
                     { ("All", chat.SetChatTabAll), ("Chat", chat.SetChatTabChat), ("System", chat.SetChatTabSystem), ("Combat", chat.SetChatTabCombat) })
            {
                var label = Get<TextMeshProUGUI>(chat, $"_{tab.ToLowerInvariant()}TabButtonText");
                label.text = tab;
                label.transform.SetParent(WiredButton(tab.ToLowerInvariant() + "TabButton", chat.transform, select).transform, false);
            }

            var bugReport = Widget<BugReportUIComponent>("BugReportWindow", canvas);
            Wire(Get<Button>(bugReport, "_submitButton"), bugReport.OnClickSubmit);
            var report = Get<TMP_InputField>(bugReport, "_reportInputField");
            // Reports are capped at 500 characters, and every edit calls OnReportValueChanged
            // through a persistent listener.
            report.characterLimit = 500;
            EngineHost.AddPersistentListener(report.onValueChanged, (UnityEngine.Events.UnityAction<string>)bugReport.OnReportValueChanged);
            var questLog = Widget<QuestLogUIComponent>("QuestLogWindow", canvas, ("_questLogCellPrefab", Assets.QuestLogCell), ("_questLogLineCellPrefab", Assets.TextLine));
            var escape = Widget<EscapeMenuUIComponent>("EscapeMenu", canvas);
            WiredButton("resumeButton", escape.transform, escape.OnClickResume);
            WiredButton("optionsButton", escape.transform, escape.OnClickOptions);
            WiredButton("logOutButton", escape.transform, escape.OnClickLogOut);
            WiredButton("quitButton", escape.transform, escape.OnClickQuit);
            // The settings menu sits on the escape menu's own object.
            Fill(escape.gameObject.AddComponent<SettingsMenuUIComponent>());

            // The window fields are set by name before Fill runs on the UI manager.
            Set(ui, ("_mainCanvas", main.GetComponent<Canvas>()),
                ("_chatBubblePrefab", Assets.ChatBubble), ("_healthbarPrefab", Assets.Healthbar), ("_damageTextPrefab", Assets.DamageText),
                ("_characterUI", Widget<CharacterUIComponent>("CharacterWindow", canvas)), ("_inventoryUI", inventory),
                ("_minimapUI", Widget<MinimapUIComponent>("Minimap", canvas)), ("_cookingUI", cooking), ("_skillGuideUI", skillGuide),
                ("_statusHUDUI", Widget<StatusHUDUIComponent>("StatusHUD", canvas, ("_spellEffectCellPrefab", Assets.SpellEffectCell))), ("_barterUI", barter),
                ("_optionsUI", Shared.OptionsWindow(canvas)), ("_interactionUI", menu), ("_chatUI", chat),
                ("_bankUI", bank),
                ("_bugReportUI", bugReport), ("_questLogUI", questLog), ("_mapUI", Widget<MapUIComponent>("MapWindow", canvas)),
                ("_escapeMenuUI", escape), ("_tooltipUI", Widget<TooltipUIComponent>("Tooltip", canvas)));
            Fill(ui);
            // The load screen group starts fully transparent, so it does not cover the scene at
            // start.
            Get<CanvasGroup>(ui, "_loadScreenCanvasGroup").alpha = 0f;
            return ui;
        }

        /// <summary>
        /// Makes count menu cells, each named with its index appended, for example interaction0.
        /// </summary>
        private static List<InteractionMenuItemUIComponent> Cells(Transform parent, string name, int count)
            => Enumerable.Range(0, count).Select(i => Widget<InteractionMenuItemUIComponent>($"{name}{i}", parent)).ToList();

        /// <summary>A crafting or ritual window, whose recipe and material prototypes stand in its lists; a recipe cell's button selects it.</summary>
        private static T Stations<T>(string name, Transform canvas) where T : Component
        {
            // Recipe cells go in recipeContentRect and material cells in
            // recipeMaterialsContentRect; each prototype is created inside the list it fills.
            GameObject window = NewUI(name, canvas);
            Transform recipes = NewUI("recipeContentRect", window.transform).transform;
            Transform materials = NewUI("recipeMaterialsContentRect", window.transform).transform;
            var recipe = Widget<RecipeCellUIComponent>("recipeCellPrototype", recipes);
            Wire(recipe.GetComponent<Button>(), recipe.OnClick);
            var station = Set(window.AddComponent<T>(), ("_recipeContentRect", recipes), ("_recipeMaterialsContentRect", materials),
                ("_recipeCellPrototype", recipe.gameObject),
                ("_recipeMaterialItemCellPrototype", Widget<RecipeMaterialCellUIComponent>("recipeMaterialItemCellPrototype", materials).gameObject));
            // Fill runs last, after the four list fields are set, and returns the same station.
            return Fill(station);
        }

        private static DialogUIComponent Dialog(Transform canvas)
        {
            // The player and NPC line prototypes and the spacing prototype go in the line list,
            // and the option prototype goes in the option list.
            GameObject window = NewUI("DialogWindow", canvas);
            Transform lines = NewUI("dialogLineContentRect", window.transform).transform;
            Transform options = NewUI("dialogOptionContentRect", window.transform).transform;
            return Fill(Set(window.AddComponent<DialogUIComponent>(), ("_dialogLineContentRect", lines), ("_dialogOptionContentRect", options),
                ("_playerDialogLineCellPrototype", Widget<DialogLineUIComponent>("playerLinePrototype", lines)),
                ("_npcDialogLineCellPrototype", Widget<DialogLineUIComponent>("npcLinePrototype", lines)),
                ("_dialogOptionCellPrototype", Widget<DialogOptionUIComponent>("optionPrototype", options)),
                ("_spacingPrototype", NewUI("spacingPrototype", lines))));
        }
    }
}
