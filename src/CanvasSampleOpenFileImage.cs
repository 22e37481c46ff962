/*
 * Lets a button pick one PNG through the native open-file panel and show it in the RawImage. Start
 * hooks the click, the chosen path becomes a file URI, and a coroutine loads it with WWW and then
 * assigns the texture.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using SFB;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileImage : MonoBehaviour, IPointerDownHandler {
    public RawImage output;

    public void OnPointerDown(PointerEventData eventData) {
    }

    private void Start() {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    private void OnClick() {
        var paths = StandaloneFileBrowser.OpenFilePanel("Title", "", ".png", false);
        if (paths.Length > 0) {
            StartCoroutine(OutputRoutine(new System.Uri(paths[0]).AbsoluteUri));
        }
    }

    private IEnumerator OutputRoutine(string url) {
        using var loader = new WWW(url);
        yield return loader;
        output.texture = loader.texture;
    }
}
