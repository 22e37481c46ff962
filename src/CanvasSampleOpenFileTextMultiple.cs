/*
 * Lets a button pick several files of any extension and show their combined text. Each path
 * becomes a file URI, and one coroutine loads them in turn and sets the Text only after all are
 * read, so it updates once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using SFB;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileTextMultiple : MonoBehaviour,IPointerDownHandler  {
    public Text output;

    public void OnPointerDown(PointerEventData eventData) {
    }

    private void Start() {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    private void OnClick() {
        var paths = StandaloneFileBrowser.OpenFilePanel("Open File", "", "", true);
        if (paths.Length > 0) {
            var uris = new List<string>(paths.Length);
            for (int i = 0; i < paths.Length; i++) {
                uris.Add(new System.Uri(paths[i]).AbsoluteUri);
            }
            StartCoroutine(OutputRoutine(uris.ToArray()));
        }
    }

    private IEnumerator OutputRoutine(string[] urlArr) {
        var outputText = "";
        for (int i = 0; i < urlArr.Length; i++) {
            using var loader = new WWW(urlArr[i]);
            yield return loader;
            // Texts are joined with no separator: files holding "ab" and "cd" give "abcd".
            outputText += loader.text;
        }
        output.text = outputText;
    }
}
