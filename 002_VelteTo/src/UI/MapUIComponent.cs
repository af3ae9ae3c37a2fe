/*
 * The world map window: the whole map rendered from the world's map tiles, with its map blips.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VelteTo.Managers;
using VelteTo.Utility;

namespace VelteTo.UI
{
    public class MapUIComponent : WindowUIComponent
    {
        [SerializeField] private RawImage _mapImage;

        public override void Open()
        {
            _titleText.text = "Map";
            _mapImage.texture = UnitySingleton<ResourceManager>.Instance.MapTexture;
            base.Open();
        }

        public override void CloseRequest()
        {
            Close();
        }

        public override void OnDrop(PointerEventData eventData)
        {
        }
    }
}
