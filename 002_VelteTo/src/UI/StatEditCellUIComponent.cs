using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace VelteTo.UI
{
    /// <summary>
    /// A value of the character creator (a class, stat or body choice) that the player changes by
    /// one with the increase and decrease buttons; OnEdit gets the change and the new value.
    /// </summary>
    public class StatEditCellUIComponent : MonoBehaviour
    {
        [SerializeField] private Button _increaseButton;
        [SerializeField] private Button _decreaseButton;
        [SerializeField] private TextMeshProUGUI _valueText;

        private int _value;
        private bool _isIncreaseEnabled = true;

        public int Value
        {
            get => _value;
            set
            {
                _value = value;
                Refresh();
            }
        }

        /// <summary>The highest value the increase button goes to; 0 for none.</summary>
        public int MaxValue { get; set; }

        public bool IsIncreaseEnabled
        {
            get => _isIncreaseEnabled;
            set
            {
                _isIncreaseEnabled = value;
                Refresh();
            }
        }

        public Action<int, int> OnEdit { get; set; }

        // Use this for initialization
        void Start() {
            _increaseButton.onClick.AddListener(() => Edit(1));
            _decreaseButton.onClick.AddListener(() => Edit(-1));
            Refresh();
        }

        // Update is called once per frame
        void Update() {
        }

        private void Edit(int amount)
        {
            Value += amount;
            OnEdit?.Invoke(amount, Value);
        }

        private void Refresh()
        {
            _valueText.text = _value.ToString();
            _increaseButton.interactable = _isIncreaseEnabled && (MaxValue <= 0 || _value < MaxValue);
        }
    }
}
