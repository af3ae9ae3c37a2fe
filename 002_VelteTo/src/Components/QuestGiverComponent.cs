/*
 * Keeps a quest giver's marker in step with the local player's quest log. RestoreState sets the
 * quest id, Init creates the marker and shows its first state, and each quest log update refreshes
 * it. Refresh uses both the id and the marker, so RestoreState must come before Init, and Init
 * before any update arrives.
 */
using System;
using VelteTo.Events;
using VelteTo.Network;
using VelteTo.Utility;
using UnityEngine;

namespace VelteTo.Components
{
    public class QuestGiverComponent : MonoBehaviour
    {
        public long QuestId { get; private set; }

        /// <summary>
        /// Id returned by the subscription in Start; OnDestroy removes it.
        /// </summary>
        private Guid _onLocalPlayerQuestLogUpdatedEventListenerGuid;
        private QuestMarkerComponent _questMarker;

        private void Start()
        {
            _onLocalPlayerQuestLogUpdatedEventListenerGuid = UnitySingleton<Managers.EventManager>.Instance.AddEventListener<OnLocalPlayerQuestLogUpdatedEvent>(OnLocalPlayerQuestLogUpdated);
        }

        private void OnDestroy()
        {
            // Removal is skipped when the manager no longer exists.
            if (UnitySingleton<Managers.EventManager>.InstanceExists)
            {
                UnitySingleton<Managers.EventManager>.Instance.RemoveEventListener<OnLocalPlayerQuestLogUpdatedEvent>(_onLocalPlayerQuestLogUpdatedEventListenerGuid);
            }
        }

        private void Refresh()
        {
            Network.Packets.QuestCompletionState completionState = UnitySingleton<Managers.UIManager>.Instance.QuestLogUI.GetQuestCompletionState(QuestId);
            _questMarker.SetCompletionState(completionState);
        }

        public void Init(NetworkEntityComponent netEnt)
        {
            _questMarker = netEnt.Info.CreateQuestMarker();
            Refresh();
        }

        public void RestoreState(QuestGiverState state)
        {
            QuestId = state.QuestId;
        }

        public void OnLocalPlayerQuestLogUpdated(OnLocalPlayerQuestLogUpdatedEvent e)
        {
            Refresh();
        }
    }
}
