/*
 * Shows the chosen cross-promotion image as a modal popup that fades in and out. Update polls
 * every frame until CrossPromotion has a popupAd whose image has downloaded, shows it once, and
 * marks it displayed on the shared instance. While the popup is visible, the GraphicRaycaster of
 * the other UI is disabled so taps do not reach it. It is re-enabled when the fade-out finishes.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrossPromotionPopup : MonoBehaviour {

    public static bool visible = false;

	public GraphicRaycaster otherUI;

    public Image overlay;
    public Button closeButton;
    public Button frame;
    public Image adTexture;
    
    public Canvas canvas;

    protected float opacity;
    protected float targetOpacity;
    
    protected bool fingerDown;
    
    protected string url = "http://www.gamestudio.example";

    void Start() {
        canvas.enabled = false;
        CameraControl.FitCameraSize(overlay, 5.0f);
        CameraControl.FitCameraSize(gameObject, 0.0f);
    }

    void Update() {
		// The displayed flag lives on the persistent CrossPromotion instance, so the popup appears
		// at most once per launch even across scene reloads.
		if (!AdsManager.instance.AreAdsRemoved() && !CrossPromotion.instance.GetCrossPromotionDisplayed() && 
			    CrossPromotion.instance.popupAd != null && CrossPromotion.instance.popupAd.image != null) {
            ShowPopup();
            url = CrossPromotion.instance.popupAd.url;
            CrossPromotion.instance.SetCrossPromotionDisplayed(true);
        }
        
        if (canvas.enabled) { // FADE
            // Eases a quarter of the remaining distance each frame. Example: 0 gives 0.25, then
            // 0.4375, then about 0.58 toward 1.
            opacity += (targetOpacity-opacity)*0.25f;
            
            // The fade-out never reaches 0 exactly, so below 0.05 it snaps to 0 and hands input
            // back to the other UI.
            if (opacity < 0.05f && targetOpacity == 0) {
				canvas.enabled = false;
		        otherUI.enabled = true;
                opacity = 0;
            }
            
            SetOpacity(opacity);
        }
    }
    
    void ShowPopup() {    

        visible = true;

        canvas.enabled = true;
        otherUI.enabled = false;
        
        overlay.color = new Color(0, 0, 0, 0.6f);

        Texture2D tex = CrossPromotion.instance.popupAd.image;
        tex.filterMode = FilterMode.Point;
        
        // One pixel per unit and a size delta equal to the texture size show the image at its
        // native pixel size.
        adTexture.sprite = Sprite.Create(tex, new Rect(0f,0f,tex.width,tex.height), new Vector2(0.5f, 0.5f), 1.0f);
        adTexture.enabled = true;
        
        RectTransform rt = adTexture.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(tex.width, tex.height);
        
        opacity = 0;
        targetOpacity = 1;
        
        SetOpacity(opacity);
    }
    
    public void HidePopup() {
        visible = false;
        targetOpacity = 0;
        
        SoundManager.UIButtonSound();
    }
    
    public void TapAd() {
        // The flag is never cleared, so only the first tap on this popup opens the link and
        // records the event.
        if (fingerDown) return;
        fingerDown = true;
        
        SoundManager.UIButtonSound();
        Application.OpenURL(url);
       	GameServices.TrackEvent("Cross Promotion", url, null);
        HidePopup();
    }
    
    void SetOpacity(float value) {
        overlay.color = new Color(0, 0, 0, 0.6f*value);

        closeButton.image.color = new Color(1, 1, 1, 1*value);
        frame.image.color = new Color(1, 1, 1, 1*value);
        adTexture.color = new Color(1, 1, 1, 1*value);
    }
}
