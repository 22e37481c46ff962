/*
 * Lets a button pick one txt file through the native open-file panel and show its contents in a
 * Text field. The chosen path is turned into a file URI and read by a WWW coroutine, and the text
 * is set once the request finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using SFB;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileText : MonoBehaviour, IPointerDownHandler {
    public Text output;

    private void Start() {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void OnPointerDown(PointerEventData eventData) {
        Debug.Log("aaaeee");
    }

    private void OnClick() {
        var paths = StandaloneFileBrowser.OpenFilePanel("Title", "", "txt", false);
        if (paths.Length > 0) {
            StartCoroutine(OutputRoutine(new System.Uri(paths[0]).AbsoluteUri));
        }
    }

    private IEnumerator OutputRoutine(string url) {
        var loader = new WWW(url);
        yield return loader;
        output.text = loader.text;
    }
}
