using UnityEngine;

/// <summary>
/// Copies the island map out of a map screenshot into the map render texture, one pixel per tile,
/// for MakeGrid.CreateFromMap to read.
/// </summary>
public class ReadMap : MonoBehaviour
{
    [SerializeField] private RenderTexture mapRendTex;
    //Area of the island map in the screenshot, as fractions of its width and height, for each map style
    [SerializeField] private Rect mapArea;
    [SerializeField] private Rect mapArea2;

    public void SetTexture(Texture2D tex, int sys)
    {
        Rect area = (sys == 0) ? mapArea : mapArea2;
        MakeGrid mg = GetComponent<MakeGrid>();
        // The render texture is wider than the grid, so the scale runs past the map area by the
        // same factor and tile (i, j) samples the map at its own place.
        Vector2 scale = new Vector2(area.width * mapRendTex.width / mg.GetWidth(), area.height * mapRendTex.height / mg.GetHeight());
        Graphics.Blit(tex, mapRendTex, scale, new Vector2(area.x, area.y));
    }
}
