/*
 * Decides when to load and show an ad through GameServices, using a per-launch session count and
 * an XML config fetched at startup. Awake keeps one persistent instance and runs Init, which
 * counts the session and starts the config download. When the download succeeds, SetAdsParameters
 * replaces the defaults. Game code then calls EndOfGame or RestartPressed; whichever matches
 * displayMode runs the shared gate in DisplayAdsIfNeeded. That gate either counts seconds since
 * launch or counts finished games, and it schedules ShowAd after a delay. ShouldLoadAd repeats the
 * same gate without side effects, so LoadAd only requests an ad when one would be shown.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Xml;
using System.Collections.Generic;

public class AdsManager : MonoBehaviour {
	/// <summary>
	/// TimeBased measures startThreshold and frequency in seconds; GameBased measures them in
	/// finished games.
	/// </summary>
	public enum AdsMode{TimeBased, GameBased};
	public enum AdsDisplayMode{OnRestart, OnEndScreen};
	
	public const string androidAdMobID = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";
    public const string iosAdMobID = "ca-app-pub-XXXXXXXXXXXXXXXX/YYYYYYYYYY";

    /// <summary>
    /// Number of earlier launches, read before the stored counter is incremented, so the first
    /// launch is 0.
    /// </summary>
    protected int currentSession;
    protected AdsMode mode = AdsMode.GameBased;
	protected AdsDisplayMode displayMode;
	protected int endOfGameCount;

	protected double startTime; 
	protected double lastAdDisplayedTime;

	protected bool active = true;
	/// <summary>
	/// Defaults used until the config overrides them; frequency must be non-zero because the
	/// GameBased check takes a modulo by it.
	/// </summary>
	protected int frequency = 3;
	protected int startThreshold = 2;
	
	protected float delayBeforeDisplayingAd;
	
	/// <summary>
	/// True from the moment an ad is scheduled until 0.5 s after it is shown; callers read it
	/// through ShouldWaitForAds.
	/// </summary>
	protected bool adsDelayedFlag;

	protected string adsConfigURL = "http://www.gamestudio.example/dev/rustbucket/admob_config.xml";

    protected string platformFilter = "android";

    public bool forceCrossPromotion;
    public bool popUpDisplayed;

    public static AdsManager instance;

    /// <summary>
    /// Only the first instance runs Init and survives scene loads; later copies destroy themselves,
    /// so the session counter is incremented once per launch.
    /// </summary>
    void Awake() {
		if (instance==null) {
			Init ();
			instance = this;
			DontDestroyOnLoad(gameObject);
		} else {
			Destroy (gameObject);
		}
	}

	void Init() {
        currentSession = PlayerPrefs.GetInt("sessionNumber", 0);
        PlayerPrefs.SetInt("sessionNumber", currentSession+1);
        PlayerPrefs.Save();

        if (Application.platform == RuntimePlatform.Android) {
            platformFilter = "android";
        } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
            platformFilter = "ios";
        }
 
		DateTime sometime = new DateTime(1970,1,1,8,0,0,DateTimeKind.Utc);
		
		// Whole seconds since a fixed UTC reference; the same reference is used by every time
		// check in this class.
		int t = (int)(DateTime.UtcNow - sometime).TotalSeconds;
		
        // Appending the current second makes each request URL different; the coroutine applies the
        // config only when the download has no error.
        StartCoroutine(WaitForXMLFileRequest(new WWW(adsConfigURL + "?t=" + t)));
       
        // Launch time in the same seconds scale, used as the origin for the TimeBased start
        // threshold.
        startTime = (DateTime.UtcNow - sometime).TotalSeconds;
		endOfGameCount = 0;
	}
	
	IEnumerator WaitForXMLFileRequest(WWW www)
	{
		yield return www;
		if (www.error == null) {
			SetAdsParameters(www.text);
		}
	}
	
	/// <summary>
	/// Collects start and frequency values keyed by the session they apply from, then applies the
	/// highest key not above currentSession.
	/// </summary>
	void SetAdsParameters(string data) {
        SortedDictionary<int, int> sortedFrequency = new SortedDictionary<int, int>();
        SortedDictionary<int, int> sortedStartThreshold = new SortedDictionary<int, int>();

        XmlDocument xmlDoc = new XmlDocument();
        // With no resolver, parsing does not fetch any external resources referenced by the
        // document.
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(data);
			
        XmlNodeList categoryNodes = xmlDoc.GetElementsByTagName("ads");
        XmlNode ads = null;
			
        if (categoryNodes.Count > 0) {
            ads = categoryNodes.Item(0);
        }

        bool useApple = false;

        foreach (XmlNode s in ads.ChildNodes) {				
            if (s.Name == "config") {
                // A config with no platform attribute applies everywhere; one naming another
                // platform is skipped. Values from later matching configs overwrite earlier ones.
                if (s.Attributes.GetNamedItem("platform") != null && s.Attributes.GetNamedItem("platform").Value != platformFilter) {
                    continue;
                }

                foreach (XmlNode n in s.ChildNodes) {
                    if (n.Name == "mode") {
                        mode = n.InnerText == "time" ? AdsMode.TimeBased : AdsMode.GameBased;
                    } else if (n.Name == "display") {
                        displayMode = n.InnerText == "onRestart" ? AdsDisplayMode.OnRestart : AdsDisplayMode.OnEndScreen;
                        if (n.Attributes.GetNamedItem("delay") != null) {
                            // InvariantCulture makes "1.5" parse as 1.5 seconds whatever the
                            // device locale.
                            delayBeforeDisplayingAd = float.Parse(n.Attributes.GetNamedItem("delay").Value, System.Globalization.CultureInfo.InvariantCulture);
                        }
                    } else if (n.Name == "enabled") {
                        active = n.InnerText == "true";
                    } else if (n.Name == "forceCrossPromotion") {
                        // Never set on the first launch, because currentSession is 0 there.
                        forceCrossPromotion = n.InnerText == "true" && currentSession > 0;
                    } else if (n.Name == "useAppleAds") {
                        useApple = n.InnerText == "true";
                    } else if (n.Name == "start") {
                        int mapSession = 0;
                        if (n.Attributes.GetNamedItem("session") != null) {
                            mapSession = int.Parse(n.Attributes.GetNamedItem("session").Value);
                        }
                        // SortedDictionary.Add throws on a repeated session key, so each session
                        // value may appear only once per tag.
                        sortedStartThreshold.Add(mapSession, int.Parse(n.InnerText));
                    } else if (n.Name == "frequency") {
                        int mapSession = 0;
                        if (n.Attributes.GetNamedItem("session") != null) {
                            mapSession = int.Parse(n.Attributes.GetNamedItem("session").Value);
                        }
                        sortedFrequency.Add(mapSession, int.Parse(n.InnerText));
                    }			
                }
            }
        }

        // Keys iterate in ascending order, so the last matching key wins. Example: entries {0:3,
        // 5:2} with currentSession 7 give frequency 2; with currentSession 4 they give 3.
        foreach (KeyValuePair<int, int> pair in sortedFrequency) {
            if (pair.Key <= currentSession) {
                frequency = pair.Value;
            }
        }
        foreach (KeyValuePair<int, int> pair in sortedStartThreshold) {
            if (pair.Key <= currentSession) {
                startThreshold = pair.Value;
            }
        }

        if (useApple) {
            GameServices.UseAppleAds();
        }
    }

	/// <summary>
	/// Ads are scheduled only when an ad is already loaded; the delay comes from the config's
	/// display delay attribute.
	/// </summary>
	protected void DisplayAdsIfNeeded() {
        if (AreAdsRemoved()) {
            return;
        }

        if (mode == AdsMode.TimeBased) {
	        DateTime sometime = new DateTime(1970,1,1,8,0,0,DateTimeKind.Utc);
	        int t = (int)(DateTime.UtcNow - sometime).TotalSeconds;
	
	        // Example: startThreshold 2 and frequency 3 mean nothing in the first 2 s after
	        // launch, then at most one ad per 3 s. lastAdDisplayedTime starts at 0, so the first
	        // eligible call passes the frequency test.
	        if (t >= startTime + startThreshold) {
		        if (t > (lastAdDisplayedTime + frequency)) {
                    if (GameServices.IsAdLoaded()) {
                        adsDelayedFlag = true;
                        Invoke("ShowAd", delayBeforeDisplayingAd);

                        lastAdDisplayedTime = t;
                    }
		        }
	        }
        } else if (mode == AdsMode.GameBased) {
	        if (endOfGameCount >= startThreshold) {
		        // Example: startThreshold 2 and frequency 3 allow ads at counts 2, 5, 8 and so on.
		        if ((endOfGameCount - startThreshold) % frequency == 0) {
                    if (GameServices.IsAdLoaded()) {
                        adsDelayedFlag = true;
                        Invoke("ShowAd", delayBeforeDisplayingAd);
                    }
		        }
	        }
			
	        // The count advances on every call, whether or not an ad was scheduled, so skipped
	        // games still move the cycle.
	        endOfGameCount++;
        } else  {
            adsDelayedFlag = false;
        }
	}
	
	protected void ShowAd() {
        GameServices.ShowAd();
		// Invoke looks the method up by name, so renaming DisableDelayFlag breaks the call without
		// a compile error.
		Invoke("DisableDelayFlag", 0.5f);
	}

	protected void DisableDelayFlag() {
		adsDelayedFlag = false;
 	}	
	
	public void EndOfGame() {
		if (displayMode == AdsDisplayMode.OnEndScreen) {
			DisplayAdsIfNeeded();
		}
	}
	
	public void RestartPressed() {
		if (displayMode == AdsDisplayMode.OnRestart) {
			DisplayAdsIfNeeded();
		}
	}
	
	public void DisplayAd() {
		Debug.Log("*---------DisplayAd---------*");
		DisplayAdsIfNeeded();
	}
	
	public bool AreAdsRemoved() {
        return true;
    }
	
	public bool ShouldWaitForAds() {
		return adsDelayedFlag;
	}
	
	public int GetCurrentSession() {
		return currentSession;
	}
    
    /// <summary>
    /// Mirrors the DisplayAdsIfNeeded gate but changes no state, so it can be checked ahead of
    /// showing.
    /// </summary>
    protected bool ShouldLoadAd() {
        if (AreAdsRemoved()) {
            return false;
        }
        
        if (mode == AdsMode.TimeBased) {
	        DateTime sometime = new DateTime(1970,1,1,8,0,0,DateTimeKind.Utc);
	        int t = (int)(DateTime.UtcNow - sometime).TotalSeconds;
	
	        if (t >= startTime + startThreshold) {
		        if (t > (lastAdDisplayedTime + frequency)) {
                    return true;
		        }
	        }
        }  else if (mode == AdsMode.GameBased) {
	        if (endOfGameCount >= startThreshold) {
		        if ((endOfGameCount - startThreshold) % frequency == 0) {
                   return true;
		        }
	        }
        }
        
        return false;
    }
    
    /// <summary>
    /// Only Android and iOS request an ad; other platforms do nothing.
    /// </summary>
    public void LoadAd() {
        if (ShouldLoadAd()) {
            if (Application.platform == RuntimePlatform.Android) {
                GameServices.LoadAd(androidAdMobID);
            } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
                GameServices.LoadAd(iosAdMobID);
            }
        }
    }
}
