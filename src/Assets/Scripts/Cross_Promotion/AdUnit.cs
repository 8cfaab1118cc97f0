/*
 * Holds one promoted entry's link, image address and optional app identifiers; Load starts a
 * coroutine that downloads the image and sets image only when the request finishes without error.
 */
using UnityEngine;
using System.Collections;

public class AdUnit : MonoBehaviour {
    
    public string url;
    public string imageUrl;
    public Texture2D image;
    
    public string urlScheme;
    public string packageName;

    public void Init(string url, string imageUrl) {
        this.url = url;
        this.imageUrl = imageUrl;
    }

    public void Load() {
        StartCoroutine(LoadImage(new WWW(imageUrl)));
    }
    
    IEnumerator LoadImage(WWW www)
    {
        yield return www;
        
        if (www != null && www.error == null) {
            image = www.texture;
        }
    }

}
