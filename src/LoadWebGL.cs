/*
 * Receives a file URL from the web page, downloads its bytes and hands them to
 * ControlManager.LoadWebGL. It then hides the panel two levels above this button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class LoadWebGL : MonoBehaviour, IPointerDownHandler
{
    /// <summary>
    /// Empty body that satisfies IPointerDownHandler.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void DisableGameObject()
    {
        gameObject.transform.parent.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Called by the web page with the url of the file the user chose.
    /// </summary>
    public void OnFileUpload(string url)
    {
        StartCoroutine(OutputRoutine(url));
    }

    private IEnumerator OutputRoutine(string url)
    {
        // The using declaration disposes the loader when the coroutine ends, after its bytes were
        // passed on.
        using var loader = new WWW(url);
        yield return loader;
        ControlManager.current.LoadWebGL(loader.bytes);
        gameObject.transform.parent.parent.gameObject.SetActive(false);
    }
}
