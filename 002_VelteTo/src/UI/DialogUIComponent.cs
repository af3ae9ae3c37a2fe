/*
 * Shows an NPC conversation as a list of NPC and player lines plus clickable reply options,
 * revealing them over time with DOTween sequences. Each DialogPacket given to Init or
 * UpdateContent becomes one paused sequence whose callbacks create the cells. Update plays queued
 * sequences one after another, so packets that arrive mid-animation do not interleave. Line and
 * option cells are recycled through active and inactive lists, while the spacers placed between
 * speaker changes are created and destroyed. IsBusy links the two directions:
 * OnClickDialogResponse refuses replies until a sequence has finished playing, and it sends the
 * chosen index through the NetworkManager.
 */
using DG.Tweening;
using System.Collections.Generic;
using VelteTo.Managers;
using VelteTo.Network.Packets;
using VelteTo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VelteTo.UI
{
    public class DialogUIComponent : WindowUIComponent
    {
        [Header("Dialog Window")]
        [SerializeField] private DialogLineUIComponent _playerDialogLineCellPrototype;
        [SerializeField] private DialogLineUIComponent _npcDialogLineCellPrototype;
        [SerializeField] private DialogOptionUIComponent _dialogOptionCellPrototype;
        [SerializeField] private GameObject _spacingPrototype;
        [SerializeField] private RectTransform _dialogLineContentRect;
        [SerializeField] private RectTransform _dialogOptionContentRect;
        [SerializeField] private TextMeshProUGUI _playerNameText;
        [SerializeField] private TextMeshProUGUI _npcNameText;

        /// <summary>
        /// Each kind of cell has a hidden pool and an active list. Creating a cell moves it from
        /// the pool, or from a fresh clone, into the active list, and clearing moves it back, so
        /// hidden cells are reused instead of instantiated again.
        /// </summary>
        private List<DialogLineUIComponent> _inactiveNpcDialogLines = new();
        private List<DialogLineUIComponent> _activeNpcDialogLines = new();
        private List<DialogLineUIComponent> _inactivePlayerDialogLines = new();
        private List<DialogLineUIComponent> _activePlayerDialogLines = new();

        private List<DialogOptionUIComponent> _inactiveDialogOptions = new();
        private List<DialogOptionUIComponent> _activeDialogOptions = new();

        /// <summary>
        /// Spacers are not pooled: one is instantiated on each speaker change and destroyed by
        /// ClearDialogLines.
        /// </summary>
        private List<GameObject> _spacings = new();
        /// <summary>
        /// Records the speaker of the most recent line so that a spacer is added only when the
        /// speaker changes. ClearDialogLines does not reset it.
        /// </summary>
        private bool _wasLastDialogLineFromPlayer = false;

        /// <summary>
        /// The line delay goes before each NPC line except the first line of a conversation, and
        /// the option delay follows each reply option. For example, a fresh three-line packet
        /// prints its lines at 0, 0.6 and 1.2 seconds, then its options 0.1 seconds apart.
        /// </summary>
        private const float DialogLinePrintDelaySeconds = 0.6f;
        private const float DialogOptionPrintDelaySeconds = 0.1f;

        /// <summary>
        /// Sequences waiting for the current one to finish. Update takes them from the front, in
        /// arrival order.
        /// </summary>
        private List<Sequence> _updateContentSequenceQueue = new();
        /// <summary>
        /// The sequence currently playing, or null once Update sees it finish with nothing queued.
        /// </summary>
        private Sequence? _updateContentSequence;
        public bool IsBusy { get; private set; } = false;

        private DialogOptionUIComponent CreateOptionUICell(string line, byte idx)
        {
            DialogOptionUIComponent cell;
            // Reuses the oldest hidden cell when one exists; otherwise it clones the prototype
            // under the options container.
            if (_inactiveDialogOptions.Count == 0)
                cell = Instantiate(_dialogOptionCellPrototype.gameObject, _dialogOptionContentRect, false).GetComponent<DialogOptionUIComponent>();
            else
            {
                cell = _inactiveDialogOptions[0];
                _inactiveDialogOptions.RemoveAt(0);
            }
            cell.Init(line, this, idx);
            // A reused cell keeps its old sibling index, so moving it last places it after the
            // options already shown.
            cell.transform.SetAsLastSibling();
            cell.gameObject.SetActive(true);
            _activeDialogOptions.Add(cell);
            return cell;
        }

        private DialogLineUIComponent CreateNpcLineUICell(string line)
        {
            // A spacer separates this NPC line from a preceding player line, and consecutive NPC
            // lines share one block. For example, NPC, NPC, player, NPC produces spacers before
            // the player line and before the last NPC line.
            if (_wasLastDialogLineFromPlayer)
            {
                GameObject spacing = Instantiate(_spacingPrototype, _dialogLineContentRect, false);
                spacing.transform.SetAsLastSibling();
                spacing.gameObject.SetActive(true);
                _spacings.Add(spacing);
            }
            _wasLastDialogLineFromPlayer = false;

            DialogLineUIComponent cell = null;

            if (_inactiveNpcDialogLines.Count == 0)
                cell = Instantiate(_npcDialogLineCellPrototype.gameObject, _dialogLineContentRect, false).GetComponent<DialogLineUIComponent>();
            else
            {
                cell = _inactiveNpcDialogLines[0];
                _inactiveNpcDialogLines.RemoveAt(0);
            }
            cell.Init(line);
            cell.gameObject.SetActive(true);
            cell.transform.SetAsLastSibling();

            _activeNpcDialogLines.Add(cell);
            return cell;
        }

        /// <summary>
        /// Mirrors CreateNpcLineUICell for the player's chosen reply. A player line that follows
        /// NPC lines gets a spacer before it.
        /// </summary>
        private DialogLineUIComponent CreatePlayerLineUICell(string line)
        {
            if (!_wasLastDialogLineFromPlayer)
            {
                GameObject spacing = Instantiate(_spacingPrototype, _dialogLineContentRect, false);
                spacing.transform.SetAsLastSibling();
                spacing.gameObject.SetActive(true);
                _spacings.Add(spacing);
            }
            _wasLastDialogLineFromPlayer = true;

            DialogLineUIComponent cell = null;

            if (_inactivePlayerDialogLines.Count == 0)
                cell = Instantiate(_playerDialogLineCellPrototype.gameObject, _dialogLineContentRect, false).GetComponent<DialogLineUIComponent>();
            else
            {
                cell = _inactivePlayerDialogLines[0];
                _inactivePlayerDialogLines.RemoveAt(0);
            }
            cell.Init(line);
            cell.gameObject.SetActive(true);
            cell.transform.SetAsLastSibling();

            _activePlayerDialogLines.Add(cell);
            return cell;
        }

        /// <summary>
        /// Hides all line cells and returns them to their pools so a new conversation can reuse
        /// them.
        /// </summary>
        private void ClearDialogLines()
        {
            foreach(var cell in _activeNpcDialogLines)
            {
                cell.gameObject.SetActive(false);
                _inactiveNpcDialogLines.Add(cell);
            }
            _activeNpcDialogLines.Clear();

            foreach (var cell in _activePlayerDialogLines)
            {
                cell.gameObject.SetActive(false);
                _inactivePlayerDialogLines.Add(cell);
            }
            _activePlayerDialogLines.Clear();

            // Unlike the cells, spacers are destroyed rather than kept for reuse.
            foreach(GameObject spacing in _spacings)
                Destroy(spacing);
            _spacings.Clear();
        }

        private void ClearDialogOptions()
        {
            foreach(var cell in _activeDialogOptions)
            {
                cell.gameObject.SetActive(false);
                _inactiveDialogOptions.Add(cell);
            }
            _activeDialogOptions.Clear();
        }

        /// <summary>
        /// Deactivates the prototypes so they are not shown themselves, and so their clones stay
        /// hidden until a Create method activates them.
        /// </summary>
        private void Start()
        {
            _playerDialogLineCellPrototype.gameObject.SetActive(false);
            _npcDialogLineCellPrototype.gameObject.SetActive(false);
            _dialogOptionCellPrototype.gameObject.SetActive(false);
            _spacingPrototype.SetActive(false);
        }

        /// <summary>
        /// Runs the sequence queue once per frame. While the current sequence is active it waits.
        /// Otherwise it starts the next queued sequence or, when none is left, ends the busy state.
        /// </summary>
        private void Update()
        {
            if (_updateContentSequence != null && _updateContentSequence.IsActive())
            {
                return;
            }

            if (_updateContentSequenceQueue.Count == 0)
            {
                // Busy until the content has played; a sent response stays busy until the answer to it has played
                if (_updateContentSequence != null)
                    IsBusy = false;
                _updateContentSequence = null;
                return;
            }

            // Queued sequences were created paused in UpdateContent, so they start only here.
            _updateContentSequence = _updateContentSequenceQueue[0];
            _updateContentSequenceQueue.RemoveAt(0);
            _updateContentSequence.Play();
        }

        public override void CloseRequest()
        {
            Close();
        }

        public override void OnDrop(PointerEventData eventData)
        {
            return;
        }

        /// <summary>
        /// Starts a new conversation. It kills any running or queued reveal so their callbacks
        /// cannot add cells later, sets the names, clears all cells, and then reveals the packet's
        /// content.
        /// </summary>
        public void Init(DialogPacket packet, string playerName, string entName)
        {
            if(_updateContentSequence != null)
            {
                if (_updateContentSequence.IsActive())
                    _updateContentSequence.Kill();
                _updateContentSequence = null;
            }
            foreach (var queuedSequence in _updateContentSequenceQueue)
                queuedSequence.Kill();
            _updateContentSequenceQueue.Clear();

            _playerNameText.text = playerName;
            _npcNameText.text = entName;

            // Set before UpdateContent so that replies stay blocked until the first packet has
            // fully played.
            IsBusy = true;
            ClearDialogLines();
            ClearDialogOptions();
            UpdateContent(packet);
        }

        /// <summary>
        /// Builds a paused sequence that adds the packet's NPC lines and then its reply options. It
        /// plays at once when nothing is playing; otherwise it is queued for Update.
        /// </summary>
        public void UpdateContent(DialogPacket packet)
        {
            bool wasAlreadyPlaying = _updateContentSequence != null && _updateContentSequence.IsPlaying();
            // When no NPC line is shown yet, the packet's first line prints with no leading delay.
            // Later packets wait 0.6 seconds before each of their lines, including their first.
            bool isFirst = _activeNpcDialogLines.Count == 0;

            Sequence seq = DOTween.Sequence().Pause();

            foreach(var line in packet.Lines)
            {
                if(!isFirst)
                    seq.AppendInterval(DialogLinePrintDelaySeconds);
                else
                    isFirst = false;

                // A foreach variable is a fresh copy on each iteration in C#, so each callback
                // prints its own line.
                seq.AppendCallback(() => CreateNpcLineUICell(line));
            }
            // The previous options are removed as soon as the packet arrives, not when its
            // sequence plays.
            ClearDialogOptions();
            // Every option callback captures this one variable and increments it as the callbacks
            // run in order. The options therefore get indices 0, 1, 2 and so on, in the packet's
            // order.
            byte idx = 0;
            foreach (var line in packet.ResponseOptions)
            {
                seq.AppendCallback(() =>
                {
                    CreateOptionUICell(line, idx);
                    idx++;
                });
                seq.AppendInterval(DialogOptionPrintDelaySeconds);
            }

            if (wasAlreadyPlaying) // If already going through dialog processing don't overlap
                _updateContentSequenceQueue.Add(seq);
            else
            {
                _updateContentSequence = seq;
                _updateContentSequence.Play();
            }
        }

        /// <summary>
        /// Called by an option cell with its index and text. It shows the chosen text at once as a
        /// player line and sends only the index to the server.
        /// </summary>
        public void OnClickDialogResponse(byte optionIdx, string line)
        {
            // Ignores clicks while a reveal is running or an answer is still pending, so at most
            // one option request is outstanding at a time.
            if (IsBusy)
                return;
            IsBusy = true;

            CreatePlayerLineUICell(line);

            DialogOptionRequestPacket packet = new DialogOptionRequestPacket()
            {
                OptionIdx = optionIdx
            };
            UnitySingleton<NetworkManager>.Instance.QueueOutgoingPacket(packet);
        }
    }
}
