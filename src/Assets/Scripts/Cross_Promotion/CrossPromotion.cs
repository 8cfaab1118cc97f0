/*
 * Runs cross-promotion for other games. At startup it downloads an XML slot list for this game and
 * platform and keeps the slots whose target game is not installed and is not this game. It then
 * picks at most one slot to show as a popup in this session. Awake keeps one persistent instance.
 * Init counts the session and starts the request, and a successful download triggers
 * LoadCrossPromotionParameters, followed by SelectCurrentSlot. The chosen slot becomes popupAd.
 * CrossPromotionPopup polls popupAd and reports back through SetCrossPromotionDisplayed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Xml;
using System.Collections.Generic;

public class CrossPromotion : MonoBehaviour {
    protected string gameIdentifier = "rustbucket";
    protected string crossPromotionConfigFileURL = "http://www.gamestudio.example/interchange/crosspromotion/xml/";
    protected string moreRalnozoURL = "http://www.gamestudio.example/";
    
    /// <summary>
    /// Launch count from a separate preference key, read before incrementing, so the first launch
    /// is 0.
    /// </summary>
    protected int currentSession;
    /// <summary>
    /// Position in the slot rotation; it is stored in preferences and continues across launches
    /// until the reset period passes.
    /// </summary>
    protected int rollingCounter;
    
    protected int frequency = 1;
    protected int startSessionThreshold = 1;
    /// <summary>
    /// Reset period in hours; SelectCurrentSlot multiplies it by 3600 to compare with seconds.
    /// </summary>
    protected int resetPeriod = 24;
    /// <summary>
    /// -1 means no slot has been chosen, and it stays -1 when the session is not eligible or no
    /// slot survives filtering.
    /// </summary>
    protected int currentSlotId = -1;
    
    protected bool crossPromotionDisplayed;

    [HideInInspector]
    public AdUnit popupAd;

    [HideInInspector]
    public List<AdUnit> units = new List<AdUnit>();
    
    public static CrossPromotion instance;

    void Awake() {
        if (instance == null) {
            Init();
            instance = this;
            DontDestroyOnLoad(gameObject);
        } else {
            Destroy(gameObject);
        }
    }
    
    void Init() {
        currentSession = PlayerPrefs.GetInt("crossPromotionSessionNumber", 0);
        
        PlayerPrefs.SetInt("crossPromotionSessionNumber", currentSession + 1);
        PlayerPrefs.Save();

        DateTime sometime = new DateTime(1970,1,1,8,0,0,DateTimeKind.Utc);
		int t = (int)(DateTime.UtcNow - sometime).TotalSeconds;
		
		// The type query value is "play" on Android, "ios" on iOS, and "browser" on every other
		// platform.
		string platform = "browser";
        
        if (Application.platform == RuntimePlatform.Android) {
            platform = "play";
            moreRalnozoURL = "https://play.google.com/store/apps/developer?id=Ralnozo";
        } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
            platform = "ios";
            moreRalnozoURL = "https://itunes.apple.com/developer/ralnozo/id000000000";
        }

        string url = crossPromotionConfigFileURL + "?app=" + gameIdentifier + "&type=" + platform + "&t=" + t; 
        Debug.Log(url);
        StartCoroutine(WaitForXMLFileRequest(new WWW(url)));
	}

    IEnumerator WaitForXMLFileRequest(WWW www) {
        yield return www;
		
        if (www.error == null) {
            LoadCrossPromotionParameters(www.text);
        }
    }

    void LoadCrossPromotionParameters(string data) {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(data);
        
        Debug.Log(data);

        XmlNodeList categoryNodes = xmlDoc.GetElementsByTagName("crossPromotion");
        XmlNode ads = null;
        
        if (categoryNodes.Count > 0) {
            ads = categoryNodes.Item(0);
        }
        
        // Each attribute is optional; when it is missing or the crossPromotion element is absent,
        // the field default is kept.
        if (ads != null && ads.Attributes.GetNamedItem("frequency") != null) {
            frequency = int.Parse(ads.Attributes.GetNamedItem("frequency").Value);
        }
        
        if (ads != null && ads.Attributes.GetNamedItem("start") != null) {
            startSessionThreshold = int.Parse(ads.Attributes.GetNamedItem("start").Value);
        }
        
        if (ads != null && ads.Attributes.GetNamedItem("reset") != null) {
            resetPeriod = int.Parse(ads.Attributes.GetNamedItem("reset").Value);
        }
        
        XmlNodeList slots = xmlDoc.GetElementsByTagName("slot");

        // Only slots with both image and url become AdUnit components on this GameObject. Those
        // for installed games or for this game's own package are not added to units.
        foreach (XmlNode node in slots) {
            if (node.Attributes.GetNamedItem("image") != null && node.Attributes.GetNamedItem("url") != null) {
                AdUnit unit = gameObject.AddComponent<AdUnit>();
                
                unit.Init(node.Attributes.GetNamedItem("url").Value, node.Attributes.GetNamedItem("image").Value);
                
                if (node.Attributes.GetNamedItem("urlScheme") != null) {
                    unit.urlScheme = node.Attributes.GetNamedItem("urlScheme").Value;
                }
                if (node.Attributes.GetNamedItem("packageName") != null) {
                    unit.packageName = node.Attributes.GetNamedItem("packageName").Value;
                }                
                
                if (IsGameInstalled(unit.urlScheme, unit.packageName)) {
                    continue;
                }

                if (unit.packageName == "com.ralnozo." + gameIdentifier) {
                    continue;
                }
                
                // The image download starts now, so the popup can appear once the chosen unit's
                // image has arrived.
                unit.Load();
                units.Add(unit);
            }
        }
        
        SelectCurrentSlot();
        
    }
    
    void SelectCurrentSlot() {
        int lastSessionTime = PlayerPrefs.GetInt("crossPromotionLastSessionTime", 0);
        DateTime sometime = new DateTime(1970,1,1,8,0,0,DateTimeKind.Utc);
		int t = (int)(DateTime.UtcNow - sometime).TotalSeconds;
	
        int timeInterval = t - lastSessionTime;

        // The session shows a slot only when it is at or past the start threshold and on a
        // frequency step. Example: start 1 and frequency 2 give sessions 1, 3, 5. A frequency of 0
        // or below never shows one.
        if (frequency > 0 && ((currentSession - startSessionThreshold) % frequency == 0) && currentSession >= startSessionThreshold) {
            
            // The stored time is written only on reset, so the window counts from the last reset
            // rather than from the last session.
            if (timeInterval >= resetPeriod*3600) {
                PlayerPrefs.SetInt("crossPromotionLastSessionTime", t);	
                rollingCounter = 0;
            } else {
                // With nothing stored, -1 + 1 starts the counter at 0.
                rollingCounter = PlayerPrefs.GetInt("crossPromotionRollingCounter", -1)+1;
            }
        
            PlayerPrefs.SetInt("crossPromotionRollingCounter", rollingCounter);
        
            if (units.Count > 0) {
                // The counter cycles through the surviving units. Example: 3 units and counter 4
                // select slot 1.
                currentSlotId = rollingCounter%units.Count;
            }
        }
        
        if (currentSlotId >= 0) {
            popupAd = units[currentSlotId];
            popupAd.Load();
        }
    }
    
    public void SetCrossPromotionDisplayed(bool value) {
        crossPromotionDisplayed = value;
    }

    public bool GetCrossPromotionDisplayed() {
        return crossPromotionDisplayed;
    }
    
    /// <summary>
    /// Android checks the package name and iOS checks the URL scheme; any other platform reports
    /// the game as not installed.
    /// </summary>
    public bool IsGameInstalled(string urlScheme, string packageName) {
        if (Application.platform == RuntimePlatform.Android) {
            return GameServices.IsAppInstalled(packageName);
        } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
            return GameServices.IsAppInstalled(urlScheme);
        }
        
        return false;
    }
    
    public void OpenMoreRalnozo() {
        if (moreRalnozoURL != null) {
            Application.OpenURL(moreRalnozoURL);
        }
    }
    
    public void OpenMobileRalnozo() {
        Application.OpenURL("http://www.gamestudio.example/mobile/?app=" + gameIdentifier);    
    }
}
