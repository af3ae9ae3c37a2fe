/*
 * Asset with fog settings and color-grading values, including a 3x3 channel mix where each output
 * channel has a weight for each input channel.
 */
using UnityEngine;

namespace Galrevia.World.Resources
{
    [CreateAssetMenu(menuName = "Resources/Ambience")]
    public class Ambience : ScriptableObject
    {
        [Header("Fog")]
        public bool isFogEnabled;

        /// <summary>
        /// New assets start with white fog and a rate of 10.
        /// </summary>
        public Color fogStartColor = Color.white;
        public float fogRateOverTime = 10;

        [Header("Color Grading")]
        public float saturation;
        public float brightness;
        public float contrast;

        public float redOutRedIn;
        public float redOutGreenIn;
        public float redOutBlueIn;

        public float greenOutRedIn;
        public float greenOutGreenIn;
        public float greenOutBlueIn;

        public float blueOutRedIn;
        public float blueOutGreenIn;
        public float blueOutBlueIn;
    }
}
