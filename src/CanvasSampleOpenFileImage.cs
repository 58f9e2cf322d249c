/*
 * Opens a native file dialog for a single .png file and loads it into a RawImage. The chosen path
 * becomes a file URI so WWW can read it, and the coroutine waits for the load before assigning the
 * texture; a cancelled dialog does nothing.
 */
using System.Collections;
using System;
using TMPro;
using System.Collections.Generic;
using CADImport;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileImage : MonoBehaviour, IPointerDownHandler
{
	
    public RawImage output;

    public void OnPointerDown(PointerEventData eventData)
    {
    }



    void Start()
	{
		GetComponent<Button>().onClick.AddListener(OnClick);
	}


	private void OnClick()
	{
		var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Title", "", ".png", false);
		if (paths.Length > 0)
		{
			StartCoroutine(OutputRoutine(new System.Uri(paths[0]).AbsoluteUri));
		}
	}


    private IEnumerator OutputRoutine(string url)
    {
        var loader = new WWW(url);
        yield return loader;
        output.texture = loader.texture;
        loader.Dispose();
    }

	
}
