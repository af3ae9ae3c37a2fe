/*
 * The CharacterCreator scene: the creation window with its class, stat and body cells, the name
 * field, the buttons and tabs, the character preview, a log out button, and the listeners of the
 * server's answers.
 * The managers come from the MainMenu scene.
 */
using TMPro;
using UnityEngine;
using VelteTo.Components;
using VelteTo.UI;
using static VelteTo.Main.SceneBuilding;

namespace VelteTo.Main
{
    internal static class CharacterCreatorScene
    {
        /// <summary>
        /// These are field names on the creation component: four class cells and four stat cells go
        /// in the info panel, and the nine body cells go in the body panel.
        /// </summary>
        private static readonly string[] ClassCells = { "_artisanStatEditUi", "_explorerStatEditUi", "_warriorStatEditUi", "_asceticStatEditUi" };
        private static readonly string[] StatCells = { "_staminaStatEditUi", "_strengthStatEditUi", "_smartsStatEditUi", "_speedStatEditUi" };
        private static readonly string[] BodyCells =
        {
            "_hairEditUi", "_hairColorEditUi", "_facialHairEditUi", "_facialHairColorEditUi", "_skinColorEditUi",
            "_shirtEditUi", "_pantsEditUi", "_bulkEditUi", "_heightEditUi",
        };

        internal static void Build()
        {
            Shared.MainCamera();
            Shared.EventSystem();

            // The preview gets the same body and sockets as a character model, so
            // EquipmentComponent finds what it looks for there.
            var preview = NewObject("CharacterPreview").AddComponent<EquipmentComponent>();
            Assets.CharacterBody(preview.transform);

            GameObject canvas = NewUI("CharacterCreator");
            canvas.AddComponent<Canvas>();
            var creation = canvas.AddComponent<CharacterCreationUIComponent>();
            // All of the window's controls sit under one CanvasGroup, which the creation component
            // receives as _allControlsGroup.
            var controlsGroup = NewUI("allControlsGroup", canvas.transform).AddComponent<CanvasGroup>();
            Set(creation, ("_characterEquipment", preview), ("_allControlsGroup", controlsGroup));
            Transform controls = controlsGroup.transform;
            Transform info = NewUI("infoPanel", controls).transform;
            Transform body = NewUI("bodyPanel", controls).transform;
            Set(creation, ("_infoPanel", info.gameObject), ("_bodyPanel", body.gameObject));
            foreach (string cell in ClassCells) Cell(creation, cell, info);
            foreach (string cell in StatCells) Cell(creation, cell, info);
            foreach (string cell in BodyCells) Cell(creation, cell, body);
            foreach (string field in new[] { "_nameText", "_classText", "_editNameButton", "_resetButton", "_createButton", "_infoTabButton", "_infoTabIcon", "_bodyTabButton", "_bodyTabIcon" })
                FillOne(creation, field, controls);
            foreach (string field in new[] { "_classPointsRemainingText", "_classDescriptionText", "_statPointsRemainingText", "_statsDescriptionText" })
                FillOne(creation, field, info);
            FillOne(creation, "_nameInputField", controls);
            Fill(creation, ("_statusPanelGameObject", new[] { "_errorText" }));
            // Hides the first input field found under the window, searching inactive objects too,
            // so the creator opens without an editable name box.
            creation.GetComponentInChildren<TMP_InputField>(true).gameObject.SetActive(false);
            GameObject logOut = NewUI("logOutButton", canvas.transform);
            logOut.AddComponent<UnityEngine.UI.Button>();
            logOut.AddComponent<LogoutButtonUIComponent>();

            // Packet ids 49, 51 and 53 send the creation, class info and stat info responses to
            // the creation component.
            Listen(canvas.transform, 49, creation.HandleCharacterCreationResponsePacket);
            Listen(canvas.transform, 51, creation.HandleCharacterCreationClassInfoResponsePacket);
            Listen(canvas.transform, 53, creation.HandleCharacterCreationStatInfoResponsePacket);
        }

        private static void Cell(CharacterCreationUIComponent creation, string field, Transform panel)
        {
            // Object names lose the underscore and the suffix, with StatEditUi removed before
            // EditUi: _artisanStatEditUi becomes artisan and _hairColorEditUi becomes hairColor.
            var cell = NewUI(field.TrimStart('_').Replace("StatEditUi", "").Replace("EditUi", ""), panel).AddComponent<StatEditCellUIComponent>();
            Fill(cell);
            // The new cell is stored in the named field of the creation component.
            Set(creation, (field, cell));
        }
    }
}
