/*
 * Writes a generated image to a path chosen in the native save panel. Awake paints a 100×100 RGB24
 * texture red, keeps only its PNG bytes and destroys the texture, and each click writes those same
 * bytes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.IO;
using SFB;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileImage : MonoBehaviour, IPointerDownHandler {
    public Text output;

    private byte[] _textureBytes;

    private void Awake() {
        int width = 100;
        int height = 100;
        var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                tex.SetPixel(x, y, Color.red);
            }
        }

        tex.Apply();
        _textureBytes = tex.EncodeToPNG();
        Destroy(tex);
    }
    public void OnPointerDown(PointerEventData eventData) {
    }

    private void Start() {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void OnClick() {
        var path = StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "png");
        // Nothing is written for an empty or null path, as when no file is chosen.
        if (!string.IsNullOrEmpty(path)) {
            File.WriteAllBytes(path, _textureBytes);
        }
    }
}
