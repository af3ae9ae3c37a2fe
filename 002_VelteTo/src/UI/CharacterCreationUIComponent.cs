/*
 * Runs a character creation screen where the player names a character, spends two fixed point
 * pools over four class values and four stat values, and picks body options that wrap around
 * ranges taken from the resource manager, with a live equipment preview. Each class or stat edit
 * is checked against its pool and its cap, and then the current values go to the server, which
 * answers with title and bonus text. Only one request of each kind is in flight at a time, and
 * edits made while waiting fold into one follow-up request. The create button sends every value in
 * one packet and unlocks only once both pools are spent and a name has been committed. The three
 * public handlers take the server's responses and clear the matching waiting flags.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using VelteTo.Components;
using VelteTo.Managers;
using VelteTo.Network;
using VelteTo.Network.Packets;
using VelteTo.Utility;
using DG.Tweening;

namespace VelteTo.UI
{
    public class CharacterCreationUIComponent : MonoBehaviour
    {
        /// <summary>
        /// Preview model that shows the body choices; each body edit and each reset push the whole
        /// _equipmentState into it through RestoreState.
        /// </summary>
        [SerializeField] private EquipmentComponent          _characterEquipment;

        /// <summary>
        /// Gates every control at once; Update locks it while a creation request is in flight and
        /// for good after a success response.
        /// </summary>
        [SerializeField] private CanvasGroup                 _allControlsGroup;

        [Header("Status Panel")]
        [SerializeField] private GameObject                  _statusPanelGameObject;
        [SerializeField] private TextMeshProUGUI             _errorText;

        [Header("Name")]
        [SerializeField] private TextMeshProUGUI             _nameText;
        /// <summary>
        /// Shown only while the name is being edited; its active state is the signal the edit
        /// handlers and Update check to commit or block.
        /// </summary>
        [SerializeField] private TMP_InputField              _nameInputField;

        [SerializeField] private TextMeshProUGUI             _classText;

        [SerializeField] private Button                      _editNameButton;

        [Header("Buttons")]
        [SerializeField] private Button                      _resetButton;
        [SerializeField] private Button                      _createButton;

        [Header("Tab Buttons")]
        [SerializeField] private Button                      _infoTabButton;
        [SerializeField] private Image                       _infoTabIcon;
        [SerializeField] private Button                      _bodyTabButton;
        [SerializeField] private Image                       _bodyTabIcon;
        [SerializeField] private Color                       _selectedTabButtonColor             = Color.white;
        [SerializeField] private Color                       _deselectedTabButtonColor           = Color.white;
        [SerializeField] private Color                       _selectedTabButtonIconColor         = Color.blue;
        [SerializeField] private Color                       _deselectedTabButtonIconColor       = Color.white;

        [Header("Panels")]
        [SerializeField] private GameObject                  _infoPanel;
        [SerializeField] private GameObject                  _bodyPanel;

        [Header("Class")]
        [SerializeField] private CanvasGroup                 _classEditControlsGroup;

        /// <summary>
        /// Class cells are capped at _maxClassStatValue in Start and draw from the class point
        /// pool.
        /// </summary>
        [SerializeField] private StatEditCellUIComponent     _artisanStatEditUi;
        [SerializeField] private StatEditCellUIComponent     _explorerStatEditUi;
        [SerializeField] private StatEditCellUIComponent     _warriorStatEditUi;
        [SerializeField] private StatEditCellUIComponent     _asceticStatEditUi;
        [SerializeField] private TextMeshProUGUI             _classPointsRemainingText;
        [SerializeField] private TextMeshProUGUI             _classDescriptionText;

        [Header("Stats")]
        [SerializeField] private CanvasGroup                 _statEditControlsGroup;

        /// <summary>
        /// Stat cells are capped at _maxStatValue in Start and draw from the stat point pool.
        /// </summary>
        [SerializeField] private StatEditCellUIComponent     _staminaStatEditUi;
        [SerializeField] private StatEditCellUIComponent     _strengthStatEditUi;
        [SerializeField] private StatEditCellUIComponent     _smartsStatEditUi;
        [SerializeField] private StatEditCellUIComponent     _speedStatEditUi;
        [SerializeField] private TextMeshProUGUI             _statPointsRemainingText;
        [SerializeField] private TextMeshProUGUI             _statsDescriptionText;

        [Header("Body")]
        [SerializeField] private StatEditCellUIComponent     _hairEditUi;
        [SerializeField] private StatEditCellUIComponent     _hairColorEditUi;
        [SerializeField] private StatEditCellUIComponent     _facialHairEditUi;
        [SerializeField] private StatEditCellUIComponent     _facialHairColorEditUi;
        [SerializeField] private StatEditCellUIComponent     _skinColorEditUi;
        [SerializeField] private StatEditCellUIComponent     _shirtEditUi;
        [SerializeField] private StatEditCellUIComponent     _pantsEditUi;
        [SerializeField] private StatEditCellUIComponent     _bulkEditUi;
        [SerializeField] private StatEditCellUIComponent     _heightEditUi;

        private NetworkManager                               _networkManager;
        private ResourceManager                              _resourceManager;

        /// <summary>
        /// Points left in each pool; Update enables the create button only when both are exactly
        /// zero.
        /// </summary>
        private int                                          _remainingClassPoints;
        private int                                          _remainingStatPoints;
        /// <summary>
        /// Option counts read from the resource manager in Start; they bound the random picks in
        /// OnClickReset and the wrap in OnEditBody. Bulk and height have fixed ranges of six, so
        /// their values run 0 to 5.
        /// </summary>
        private int                                          _maxHairStyles              = 0;
        private int                                          _maxFacialHairStyles        = 0;
        private int                                          _maxHairColors              = 0;
        private int                                          _maxClothingColors          = 0;
        private int                                          _maxSkinColors              = 0;
        private int                                          _maxBulkValue               = 6;
        private int                                          _maxHeightValue             = 6;

        /// <summary>
        /// The current body choices, kept in step with the body cells and re-applied to the preview
        /// after every change.
        /// </summary>
        private EquipmentState                               _equipmentState;

        /// <summary>
        /// True only after a non-blank name has been committed from the input field; Update
        /// requires it for the create button.
        /// </summary>
        private bool                                         _didEditName;

        /// <summary>
        /// A waiting flag means a request of that kind is in flight and is cleared by its response
        /// handler. A pending flag records that values changed meanwhile, so the handler sends one
        /// more request carrying the latest values.
        /// </summary>
        private bool                                         _isWaitingForClassInfoResponse;
        private bool                                         _isWaitingForStatInfoResponse;
        private bool                                         _isClassInfoRequestPending;
        private bool                                         _isStatInfoRequestPending;
        private bool                                         _isWaitingForCreationResponse;
        private bool                                         _gotCreationSuccessResponse;

        /// <summary>
        /// With 8 class points and a cap of 5 per class, spending the whole pool needs at least two
        /// classes, such as 5 and 3; likewise the 20 stat points against a cap of 10 need at least
        /// two stats.
        /// </summary>
        const int                                            _startingClassPoints        = 8;
        const int                                            _startingStatPoints         = 20;
        const int                                            _maxClassStatValue          = 5;
        const int                                            _maxStatValue               = 10;

        /// <summary>
        /// Tells OnEditBody which range to wrap a cell into and which _equipmentState field to
        /// write.
        /// </summary>
        private enum BodyCustomizationType
        {
            Hair,
            HairColor,
            FacialHair,
            FacialHairColor,
            SkinColor,
            Shirt,
            Pants,
            Bulk,
            Height
        }

        private void Start()
        {
            // The option counts must be read before OnClickReset runs at the end of Start, because
            // the random initial picks and the wrapping depend on them.
            _networkManager = UnitySingleton<NetworkManager>.Instance;
            _resourceManager = UnitySingleton<ResourceManager>.Instance;

            _characterEquipment.InitWithoutEntity();

            _maxHairStyles = _resourceManager.HairModels.Count;
            _maxFacialHairStyles = _resourceManager.FacialHairModels.Count;
            _maxHairColors = _resourceManager.HairColors.Count;
            _maxClothingColors = _resourceManager.ClothingColors.Count;
            _maxSkinColors = _resourceManager.SkinColors.Count;

            _editNameButton.onClick.AddListener(OnClickEditName);

            _resetButton.onClick.AddListener(OnClickReset);
            _createButton.onClick.AddListener(OnClickCreate);

            _infoTabButton.onClick.AddListener(OnClickInfoCustomizationTab);
            _bodyTabButton.onClick.AddListener(OnClickBodyCustomizationTab);

            _artisanStatEditUi.MaxValue = _maxClassStatValue;
            // Each class cell first validates the edit against the pool and the cap, then asks the
            // server for updated class text. The request is sent even when the edit was rolled
            // back, which does no harm because it carries the current values.
            _artisanStatEditUi.OnEdit = (amount, newVal) => {
                OnEditClassStat(_artisanStatEditUi, amount, newVal);
                SendClassInfoRequest();
            };

            _explorerStatEditUi.MaxValue = _maxClassStatValue;
            _explorerStatEditUi.OnEdit = (amount, newVal) => {
                OnEditClassStat(_explorerStatEditUi, amount, newVal);
                SendClassInfoRequest();
            };

            _warriorStatEditUi.MaxValue = _maxClassStatValue;
            _warriorStatEditUi.OnEdit = (amount, newVal) => {
                OnEditClassStat(_warriorStatEditUi, amount, newVal);
                SendClassInfoRequest();
            };

            _asceticStatEditUi.MaxValue = _maxClassStatValue;
            _asceticStatEditUi.OnEdit = (amount, newVal) => {
                OnEditClassStat(_asceticStatEditUi, amount, newVal);
                SendClassInfoRequest();
            };


            _staminaStatEditUi.MaxValue = _maxStatValue;
            _staminaStatEditUi.OnEdit = (amount, newVal) => {
                OnEditStat(_staminaStatEditUi, amount, newVal);
                SendStatInfoRequest();
            };

            _strengthStatEditUi.MaxValue = _maxStatValue;
            _strengthStatEditUi.OnEdit = (amount, newVal) => {
                OnEditStat(_strengthStatEditUi, amount, newVal);
                SendStatInfoRequest();
            };

            _smartsStatEditUi.MaxValue = _maxStatValue;
            _smartsStatEditUi.OnEdit = (amount, newVal) => {
                OnEditStat(_smartsStatEditUi, amount, newVal);
                SendStatInfoRequest();
            };

            _speedStatEditUi.MaxValue = _maxStatValue;
            _speedStatEditUi.OnEdit = (amount, newVal) => {
                OnEditStat(_speedStatEditUi, amount, newVal);
                SendStatInfoRequest();
            };


            // Body edits do not touch either point pool and send nothing to the server; they only
            // update the local state and the preview.
            _hairEditUi.OnEdit = (amount, newVal) => {
                OnEditBody(BodyCustomizationType.Hair, _hairEditUi, amount, newVal);
            };
            _hairColorEditUi.OnEdit = (amount, newVal) => {
                OnEditBody(BodyCustomizationType.HairColor, _hairColorEditUi, amount, newVal);
            };
            _facialHairEditUi.OnEdit = (amount, newVal) => {
                OnEditBody(BodyCustomizationType.FacialHair, _facialHairEditUi, amount, newVal);
            };
            _facialHairColorEditUi.OnEdit = (amount, newVal) => {
                OnEditBody(BodyCustomizationType.FacialHairColor, _facialHairColorEditUi, amount, newVal);
            };
            _skinColorEditUi.OnEdit = (amount, newVal) => {
                OnEditBody(BodyCustomizationType.SkinColor, _skinColorEditUi, amount, newVal);
            };
            _shirtEditUi.OnEdit = (amount, newVal) => {
                OnEditBody(BodyCustomizationType.Shirt, _shirtEditUi, amount, newVal);
            };
            _pantsEditUi.OnEdit = (amount, newVal) => {
                OnEditBody(BodyCustomizationType.Pants, _pantsEditUi, amount, newVal);
            };
            _bulkEditUi.OnEdit = (amount, newVal) => {
                OnEditBody(BodyCustomizationType.Bulk, _bulkEditUi, amount, newVal);
            };
            _heightEditUi.OnEdit = (amount, newVal) => {
                OnEditBody(BodyCustomizationType.Height, _heightEditUi, amount, newVal);
            };

            // Reset fills in the initial random body, the empty pools and the first info requests;
            // the info tab is then shown by default.
            OnClickReset();
            OnClickInfoCustomizationTab();
        }

        private void Update()
        {
            // Pressing Return while the name field is open commits the name, just as the edit
            // button does.
            if(_nameInputField.gameObject.activeSelf && Input.GetKeyDown(KeyCode.Return))
            {
                OnClickEditName();
            }

            // Creation is allowed only when the name field is closed, a name has been committed
            // and both pools are spent exactly to zero.
            _createButton.interactable = !_nameInputField.gameObject.activeSelf && _didEditName && _remainingClassPoints == 0 && _remainingStatPoints == 0;

            _allControlsGroup.interactable = !_isWaitingForCreationResponse && !_gotCreationSuccessResponse;
        }


        /// <summary>
        /// Gives a remainder in the range 0 to m-1 even for negative x, which the % operator alone
        /// does not do. Example: Modulo(-1, 5) = ((-1 % 5) + 5) % 5 = (-1 + 5) % 5 = 4, so stepping
        /// back from the first option lands on the last. m must be positive.
        /// </summary>
        private int Modulo(int x, int m)
        {
            return (x % m + m) % m;
        }


        private void SendClassInfoRequest()
        {
            // Coalesces rapid edits: while a response is outstanding, the request is only marked
            // as pending. The class info response handler then sends one fresh request with
            // whatever the cells hold at that moment.
            if(_isWaitingForClassInfoResponse)
            {
                _isClassInfoRequestPending = true;
                return;
            }

            // The byte casts hold because class values are kept within 0 to 5.
            _networkManager.QueueOutgoingPacket(new CharacterCreationClassInfoRequestPacket() {
                                                    ClassArtisan = (byte)_artisanStatEditUi.Value,
                                                    ClassExplorer = (byte)_explorerStatEditUi.Value,
                                                    ClassWarrior = (byte)_warriorStatEditUi.Value,
                                                    ClassAscetic = (byte)_asceticStatEditUi.Value
                                                }
            );

            _isWaitingForClassInfoResponse = true;
        }


        /// <summary>
        /// Same one-in-flight scheme as SendClassInfoRequest, driven by the stat info response
        /// handler.
        /// </summary>
        private void SendStatInfoRequest()
        {
            if(_isWaitingForStatInfoResponse)
            {
                _isStatInfoRequestPending = true;
                return;
            }

            // Stat values are kept within 0 to 10, so they fit in a byte.
            _networkManager.QueueOutgoingPacket(new CharacterCreationStatInfoRequestPacket() {
                                                    StatStamina = (byte)_staminaStatEditUi.Value,
                                                    StatStrength = (byte)_strengthStatEditUi.Value,
                                                    StatSmarts = (byte)_smartsStatEditUi.Value,
                                                    StatSpeed = (byte)_speedStatEditUi.Value
                                                }
            );

            _isWaitingForStatInfoResponse = true;
        }


        private void SendCharacterCreationRequest()
        {
            // Ignores repeat clicks until HandleCharacterCreationResponsePacket clears the flag.
            if(_isWaitingForCreationResponse)
            {
                return;
            }

            // The name comes from _nameText, the committed name, not from the input field, so text
            // still being typed is not sent.
            _networkManager.QueueOutgoingPacket(new CharacterCreationRequestPacket() {
                                                    Name = _nameText.text,
                                                    ClassArtisan = (byte)_artisanStatEditUi.Value,
                                                    ClassExplorer = (byte)_explorerStatEditUi.Value,
                                                    ClassWarrior = (byte)_warriorStatEditUi.Value,
                                                    ClassAscetic = (byte)_asceticStatEditUi.Value,
                                                    StatStamina = (byte)_staminaStatEditUi.Value,
                                                    StatStrength = (byte)_strengthStatEditUi.Value,
                                                    StatSmarts = (byte)_smartsStatEditUi.Value,
                                                    StatSpeed = (byte)_speedStatEditUi.Value,
                                                    Hair = (byte)_hairEditUi.Value,
                                                    HairColor = (byte)_hairColorEditUi.Value,
                                                    FacialHair = (byte)_facialHairEditUi.Value,
                                                    FacialHairColor = (byte)_facialHairColorEditUi.Value,
                                                    SkinColor = (byte)_skinColorEditUi.Value,
                                                    ShirtColor = (byte)_shirtEditUi.Value,
                                                    PantsColor = (byte)_pantsEditUi.Value,
                                                    Bulk = (byte)_bulkEditUi.Value,
                                                    Height = (byte)_heightEditUi.Value
                                                }
            );

            _isWaitingForCreationResponse = true;
        }


        /// <summary>
        /// Stores the pool, refreshes its label and toggles only the increase side of the four
        /// class cells. At zero (or below) none can be raised, and any positive amount turns all
        /// four back on.
        /// </summary>
        private void SetRemainingClassStatPoints(int value)
        {
            _remainingClassPoints = value;
            _classPointsRemainingText.text = $"<b>{_remainingClassPoints}</b> class points remaining";

            if(_remainingClassPoints <= 0)
            {
                // Disable increasing if there are no class points remaining.
                _artisanStatEditUi.IsIncreaseEnabled = false;
                _warriorStatEditUi.IsIncreaseEnabled = false;
                _explorerStatEditUi.IsIncreaseEnabled = false;
                _asceticStatEditUi.IsIncreaseEnabled = false;
            }
            else
            {
                _artisanStatEditUi.IsIncreaseEnabled = true;
                _warriorStatEditUi.IsIncreaseEnabled = true;
                _explorerStatEditUi.IsIncreaseEnabled = true;
                _asceticStatEditUi.IsIncreaseEnabled = true;
            }
        }


        /// <summary>
        /// Mirrors SetRemainingClassStatPoints for the stat pool and the four stat cells.
        /// </summary>
        private void SetRemainingStatPoints(int value)
        {
            _remainingStatPoints = value;
            _statPointsRemainingText.text = $"<b>{_remainingStatPoints}</b> stat points remaining";

            if(_remainingStatPoints <= 0)
            {
                // Disable increasing if there are no stat points remaining.
                _staminaStatEditUi.IsIncreaseEnabled = false;
                _strengthStatEditUi.IsIncreaseEnabled = false;
                _smartsStatEditUi.IsIncreaseEnabled = false;
                _speedStatEditUi.IsIncreaseEnabled = false;
            }
            else
            {
                _staminaStatEditUi.IsIncreaseEnabled = true;
                _strengthStatEditUi.IsIncreaseEnabled = true;
                _smartsStatEditUi.IsIncreaseEnabled = true;
                _speedStatEditUi.IsIncreaseEnabled = true;
            }
        }


        /// <summary>
        /// An empty string both clears the message and hides the status panel; any other text shows
        /// it.
        /// </summary>
        private void SetError (string error)
        {
            _errorText.text = error;
            _statusPanelGameObject.SetActive(error != string.Empty);
        }


        private void OnClickReset()
        {
            // Closing an open name editor first keeps the input field's state consistent; the
            // committed name is then overwritten with the default below.
            if(_nameInputField.gameObject.activeSelf)
            {
                OnClickEditName();
            }

            // Reset all flags
            _isWaitingForClassInfoResponse = false;
            _isWaitingForStatInfoResponse = false;
            _isWaitingForCreationResponse = false;

            // Clean up the UI.
            SetError(string.Empty);

            // Reset everything to initial values.
            _didEditName = false;
            _nameText.text = "Unnamed";

            // Randomize initial equipment state.
            byte hair = (byte)UnityEngine.Random.Range(0, _maxHairStyles);
            // Drawing from -3 and clamping to zero weights facial hair toward style 0. Example:
            // with 5 styles the draw has 8 outcomes, -3 to 4, and four of them become 0, so style
            // 0 comes up half the time.
            byte facialHair = (byte)Mathf.Max(0, UnityEngine.Random.Range(-3, _maxFacialHairStyles));
            byte hairColor = (byte)UnityEngine.Random.Range(0, _maxHairColors);
            byte skinColor = (byte)UnityEngine.Random.Range(0, _maxSkinColors);
            byte shirtColor = (byte)UnityEngine.Random.Range(0, _maxClothingColors);
            byte pantsColor = (byte)UnityEngine.Random.Range(0, _maxClothingColors);
            byte bulk = (byte)UnityEngine.Random.Range(0, _maxBulkValue);
            byte height = (byte)UnityEngine.Random.Range(0, _maxHeightValue);

            // Keeps the shirt and pants from starting in the same colour by moving the pants to
            // the next colour, wrapping at the end. Example: with 4 colours and both at 3, the
            // pants become Modulo(4, 4) = 0.
            if(shirtColor == pantsColor)
            {
                pantsColor = (byte)Modulo(pantsColor + 1, _maxClothingColors);
            }

            // Facial hair starts with the same colour as the hair; the two cells can be changed
            // apart afterwards.
            _equipmentState = new EquipmentState()
            {
                Hair = hair,
                HairColor = hairColor,
                FacialHair = facialHair,
                FacialHairColor = hairColor,
                SkinColor = skinColor,
                ShirtColor = shirtColor,
                PantsColor = pantsColor,
                Bulk = bulk,
                Height = height
            };

            _characterEquipment.RestoreState(_equipmentState);

            // Both pools go back to full before the cells are zeroed, so the remaining counts
            // match the zero values.
            SetRemainingClassStatPoints(_startingClassPoints);
            SetRemainingStatPoints(_startingStatPoints);

            // Class
            _artisanStatEditUi.Value = 0;
            _warriorStatEditUi.Value = 0;
            _explorerStatEditUi.Value = 0;
            _asceticStatEditUi.Value = 0;

            // Stat
            _strengthStatEditUi.Value = 0;
            _staminaStatEditUi.Value = 0;
            _speedStatEditUi.Value = 0;
            _smartsStatEditUi.Value = 0;

            // The body cells are set to the same random values as the state, so later edits start
            // from what the preview shows.
            _hairEditUi.Value = hair;
            _hairColorEditUi.Value = hairColor;
            _facialHairEditUi.Value = facialHair;
            _facialHairColorEditUi.Value = hairColor;
            _skinColorEditUi.Value = skinColor;
            _shirtEditUi.Value = shirtColor;
            _pantsEditUi.Value = pantsColor;
            _bulkEditUi.Value = bulk;
            _heightEditUi.Value = height;

            // Fetches the bonus text for the zeroed class and stat values so the descriptions
            // match the reset screen.
            SendStatInfoRequest();
            SendClassInfoRequest();
        }


        private void OnClickCreate()
        {
            // Clears any earlier server error before a new attempt; the response handler sets a
            // new message if this one fails too.
            SetError(string.Empty);

            SendCharacterCreationRequest();
        }


        /// <summary>
        /// Toggles the name editor. Closing it commits the text only when it is not blank, so an
        /// empty entry keeps the previous name and leaves _didEditName as it was. Opening it
        /// preloads the current name and focuses the field.
        /// </summary>
        private void OnClickEditName()
        {
            if(_nameInputField.gameObject.activeSelf)
            {
                _nameInputField.gameObject.SetActive(false);

                if(!string.IsNullOrWhiteSpace(_nameInputField.text))
                {
                    _nameText.text = _nameInputField.text;
                    _didEditName = true;
                }
            }
            else
            {
                _nameInputField.gameObject.SetActive(true);
                _nameInputField.Select();
                _nameInputField.text = _nameText.text;
            }
        }


        /// <summary>
        /// amount is the signed change the cell just applied and newVal its resulting value. An
        /// edit that would overdraw the pool or leave the 0 to 5 range is undone by subtracting
        /// amount from the cell. Example: with 0 points left, +1 gives -1 remaining, so the cell is
        /// set back. With 2 left, -1 gives 3.
        /// </summary>
        private void OnEditClassStat(StatEditCellUIComponent cell, int amount, int newVal)
        {
            // Any edit commits an open name field first, so the field never stays open while other
            // values change.
            if(_nameInputField.gameObject.activeSelf)
            {
                OnClickEditName();
            }

            int newRemaining = _remainingClassPoints - amount;

            if(newRemaining < 0 || newVal < 0 || newVal > _maxClassStatValue)
            {
                cell.Value -= amount;
                return;
            }

            SetRemainingClassStatPoints(newRemaining);
        }


        /// <summary>
        /// Same check as OnEditClassStat against the stat pool and the 0 to 10 range. Example: with
        /// 20 points left, raising stamina from 0 to 1 leaves 19.
        /// </summary>
        private void OnEditStat(StatEditCellUIComponent cell, int amount, int newVal)
        {
            if(_nameInputField.gameObject.activeSelf)
            {
                OnClickEditName();
            }

            int newRemaining = _remainingStatPoints - amount;

            if(newRemaining < 0 || newVal < 0 || newVal > _maxStatValue)
            {
                cell.Value -= amount;
                return;
            }

            SetRemainingStatPoints(newRemaining);
        }


        /// <summary>
        /// Body values have no pool. Each cell's value is wrapped into its option range, written
        /// back to the cell and copied into _equipmentState, and the whole state is then re-applied
        /// to the preview.
        /// </summary>
        private void OnEditBody(BodyCustomizationType ty, StatEditCellUIComponent cell, int amount, int newVal)
        {
            if(_nameInputField.gameObject.activeSelf)
            {
                OnClickEditName();
            }

            switch(ty)
            {
                case BodyCustomizationType.Hair:
                    // Wrapping makes the options cycle. Example: with 7 hair styles, stepping down
                    // from 0 gives -1, which Modulo turns into 6, and stepping up from 6 gives 7,
                    // which becomes 0.
                    cell.Value = Modulo(cell.Value, _maxHairStyles);
                    _equipmentState.Hair = (byte)cell.Value;
                    break;

                case BodyCustomizationType.HairColor:
                    cell.Value = Modulo(cell.Value, _maxHairColors);
                    _equipmentState.HairColor = (byte)cell.Value;
                    break;

                case BodyCustomizationType.FacialHair:
                    cell.Value = Modulo(cell.Value, _maxFacialHairStyles);
                    _equipmentState.FacialHair = (byte)cell.Value;
                    break;

                case BodyCustomizationType.FacialHairColor:
                    cell.Value = Modulo(cell.Value, _maxHairColors);
                    _equipmentState.FacialHairColor = (byte)cell.Value;
                    break;

                case BodyCustomizationType.SkinColor:
                    cell.Value = Modulo(cell.Value, _maxSkinColors);
                    _equipmentState.SkinColor = (byte)cell.Value;
                    break;

                case BodyCustomizationType.Shirt:
                    cell.Value = Modulo(cell.Value, _maxClothingColors);
                    _equipmentState.ShirtColor = (byte)cell.Value;
                    break;

                case BodyCustomizationType.Pants:
                    cell.Value = Modulo(cell.Value, _maxClothingColors);
                    _equipmentState.PantsColor = (byte)cell.Value;
                    break;

                // Bulk and height wrap over their fixed range of six, so stepping up from 5
                // returns to 0.
                case BodyCustomizationType.Bulk:
                    cell.Value = Modulo(cell.Value, _maxBulkValue);
                    _equipmentState.Bulk = (byte)cell.Value;
                    break;

                case BodyCustomizationType.Height:
                    cell.Value = Modulo(cell.Value, _maxHeightValue);
                    _equipmentState.Height = (byte)cell.Value;
                    break;

                default:
                    break;
            }

            _characterEquipment.RestoreState(_equipmentState);
        }


        /// <summary>
        /// Switching tabs swaps which panel is active and recolours only the two tab icons.
        /// </summary>
        private void OnClickInfoCustomizationTab()
        {
            _infoPanel.SetActive(true);
            _bodyPanel.SetActive(false);

            _infoTabIcon.color = _selectedTabButtonIconColor;
            _bodyTabIcon.color = _deselectedTabButtonIconColor;
        }


        private void OnClickBodyCustomizationTab()
        {
            _infoPanel.SetActive(false);
            _bodyPanel.SetActive(true);

            _infoTabIcon.color = _deselectedTabButtonIconColor;
            _bodyTabIcon.color = _selectedTabButtonIconColor;
        }


        //
        // Packet Handlers
        //


        public void HandleCharacterCreationResponsePacket(NetworkPacket pckt)
        {
            // On success the game scene is loaded and _gotCreationSuccessResponse keeps every
            // control locked through Update. Each failure status maps to a message for the status
            // panel, and statuses without their own message are shown by their enum name.
            var packet = (CharacterCreationResponsePacket)pckt;

            if(packet.Status == CharacterCreationResponseStatus.Success)
            {
                UnitySingleton<SceneManager>.Instance.LoadGameScene();
                _gotCreationSuccessResponse = true;
            }
            else
            {
                switch(packet.Status)
                {
                    case CharacterCreationResponseStatus.ErrorInvalidBodyCustomization:
                        SetError("Invalid customization");
                        break;

                    case CharacterCreationResponseStatus.ErrorInvalidClass:
                        SetError("Invalid class");
                        break;

                    case CharacterCreationResponseStatus.ErrorInvalidName:
                        SetError("That name contains invalid characters.");
                        break;

                    case CharacterCreationResponseStatus.ErrorInvalidStats:
                        SetError("Invalid stats");
                        break;

                    case CharacterCreationResponseStatus.ErrorNameTaken:
                        SetError("That name is already taken.");
                        break;

                    default:
                        SetError($"{packet.Status}");
                        break;
                }
            }

            // Cleared on every outcome, so after a failure the player can correct the entry and
            // send again.
            _isWaitingForCreationResponse = false;
        }


        /// <summary>
        /// Shows the server's class title and bonus text. The waiting flag must be cleared before
        /// the pending check, or the follow-up SendClassInfoRequest would only mark itself pending
        /// again and never be sent.
        /// </summary>
        public void HandleCharacterCreationClassInfoResponsePacket(NetworkPacket pckt)
        {
            var packet = (CharacterCreationClassInfoResponsePacket)pckt;
            _classText.text = packet.ClassTitle;
            _classDescriptionText.text = packet.ClassBonuses;
            _isWaitingForClassInfoResponse = false;
            if (_isClassInfoRequestPending)
            {
                _isClassInfoRequestPending = false;
                SendClassInfoRequest();
            }
        }


        /// <summary>
        /// Shows the server's stat bonus text, then sends the one queued follow-up if stat values
        /// changed while this response was outstanding; the same ordering as the class handler
        /// applies.
        /// </summary>
        public void HandleCharacterCreationStatInfoResponsePacket(NetworkPacket pckt)
        {
            var packet = (CharacterCreationStatInfoResponsePacket)pckt;
            _statsDescriptionText.text = packet.StatBonuses;
            _isWaitingForStatInfoResponse = false;
            if (_isStatInfoRequestPending)
            {
                _isStatInfoRequestPending = false;
                SendStatInfoRequest();
            }
        }
    }
}
