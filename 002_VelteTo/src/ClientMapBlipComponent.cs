/*
 * Extends the shared map blip so that after base setup, blips created while a game scene is loaded
 * also register a white icon, sized by SizeOverride, on the minimap.
 */
using VelteTo;
using VelteTo.Managers;
using UnityEngine;

public class ClientMapBlipComponent : Galrevia.World.Components.MapBlipComponent
{
    /// <summary>
    /// Static and shared by all blips, so a change applies to every blip registered afterwards.
    /// </summary>
    public static Vector2 SizeOverride = new Vector2(32, 32);

    public override void Initialize(long iconId, Texture2D icon, Galrevia.World.TerrainChunk chunk)
    {
        base.Initialize(iconId, icon, chunk);

        if (SceneManager.Instance.IsInGameScene())
        {
            var tex = ResourceManager.Instance.Resources.GetIcon(iconId);
            UIManager.Instance.MinimapUI.RegisterBlip(transform, Color.white, SizeOverride, tex, true);
        }
    }
}
