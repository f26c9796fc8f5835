/*
 * Runs the startup consent flow on Android. The first PolicyChecker to reach Start becomes the
 * shared instance, survives scene loads, and asks a native consent dialog to show the policy page
 * for this app. The native side reports back by calling OnPolicyCheckerClosed on this object by
 * name. That stores the choice in a static flag and in PlayerPrefs, then runs the pending
 * callback. At startup, that callback initializes MoPub. It then either runs MoPub's own consent
 * dialog or moves straight to the next build scene. The static IsEuUser and ShowDialog need Start
 * to have run first, because they use the instance and its Java class handle.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Dordevel.IDChecker;
using Object = UnityEngine.Object;

public class PolicyChecker : MonoBehaviour
{
    /// <summary>
    /// Other code reads this flag. It is reset to true in Start and then replaced by each dialog
    /// result.
    /// </summary>
    public static bool CanShowPersonalizedAds = true;
    /// <summary>
    /// Passed to the native showDialog call unchanged.
    /// </summary>
    [SerializeField] private bool testMode = false;

    private static PolicyChecker instance;

    /// <summary>
    /// Holds only one pending callback, so each ShowDialog call replaces the one before it.
    /// </summary>
    private System.Action<bool> onClose;

    private AndroidJavaClass contestDialogClass;

    /// <summary>
    /// Matching ignores case because of ToLower; for example "Com.Cytetix.Game" picks the second
    /// document.
    /// </summary>
    private string GetPolicyUrl()
    {
        string bundleId = Application.identifier.ToLower();
        // The bundle id prefix picks the policy document; unknown prefixes fall back to the same
        // document as com.welvenex.
        if (bundleId.StartsWith("com.selrarel") || bundleId.StartsWith("com.dordevel"))
        {
            return @"https://docs.google.com/document/d/POLICY_DOCUMENT_ID_1/edit";
        }
        if (bundleId.StartsWith("com.cytetix"))
        {
            return @"https://docs.google.com/document/d/POLICY_DOCUMENT_ID_2/edit";
        }
        if (bundleId.StartsWith("com.welvenex"))
        {
            return @"https://docs.google.com/document/d/POLICY_DOCUMENT_ID_3/edit";

        }
        
        return @"https://docs.google.com/document/d/POLICY_DOCUMENT_ID_3/edit";
    }

    private void Start()
    {
        // A duplicate removes only this component, not its GameObject.
        if (instance != this && instance != null)
        {
            Destroy(this);
            return;
        }
        
        CanShowPersonalizedAds = true;
        instance = this;
        DontDestroyOnLoad(gameObject);

        // This class name must match the native plugin class, or every static call below fails.
        contestDialogClass = new AndroidJavaClass("com.dordevel.consent.gdpr.ContestDialog");

        // At startup the dialog is not forced; the consent button passes true to ask again.
        ShowDialog(false, (res) =>
        {
            Debug.Log("On policy close: " + res);
            
            // The ad unit id comes from the token lookup, and five mediated networks are
            // registered.
            MoPubAndroid.InitializeSdk(new MoPubBase.SdkConfiguration
            {
                AdUnitId = DordevelIDChecker.GetTokenByType(TokenType.Mopub_interstitial),
                MediatedNetworks = new MoPubBase.MediatedNetwork[]
                {
                   new MoPubBase.SupportedNetwork.AdMob(),
                   new MoPubBase.SupportedNetwork.Unity(),
                   new MoPubBase.SupportedNetwork.AppLovin(),
                   new MoPubBase.SupportedNetwork.Facebook(),
                   new MoPubBase.SupportedNetwork.IronSource()
                }
            });
       
            // Once MoPub reports it is initialized, this either loads MoPub's consent dialog or
            // loads the next scene straight away.
            MoPubManager.OnSdkInitializedEvent += (s) =>
            {
                Debug.Log("Mopub inited, MoPub.ShouldShowConsentDialog = " + MoPubAndroid.ShouldShowConsentDialog);
                
                if (MoPubAndroid.ShouldShowConsentDialog)
                {
                    MoPubManager.OnConsentDialogLoadedEvent += () =>
                    {
                        MoPubAndroid.ShowConsentDialog();
                        Debug.Log("ShowConsentDialog");
                    };

                    // Failing to load the dialog also moves on, so startup does not stall on the
                    // consent screen.
                    MoPubManager.OnConsentDialogFailedEvent += error =>
                    {
                        Debug.Log("OnConsentDialogFailedEvent");
                        LoadNextScene();
                    };
                    MoPubManager.OnConsentStatusChangedEvent += (oldStatus, newStatus, canCollectPersonalInfo) =>
                    {
                        Debug.Log("OnConsentStatusChangedEvent");
                        LoadNextScene();
                    };

                    // Loading raises OnConsentDialogLoadedEvent, and the handler above then shows
                    // the dialog.
                    MoPubAndroid.LoadConsentDialog();
                }
                else
                {
                    LoadNextScene();
                }
            };
        });
    }


    public static bool IsEuUser()
    {
        // The current Unity activity is passed as the Android context.
        AndroidJavaClass currentActClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject context =
            currentActClass.GetStatic<AndroidJavaObject>("currentActivity");
        
        return instance.contestDialogClass.CallStatic<bool>("isEuUser", context);
    }
    
    public static void ShowDialog(bool forceAsk, Action<bool> onClose)
    {
        // The callback is stored before the native call, so the reply always has a handler to
        // find.
        instance.onClose = onClose;

        AndroidJavaClass currentActClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject context =
            currentActClass.GetStatic<AndroidJavaObject>("currentActivity");
        
        // The GameObject name and method name let the native side call OnPolicyCheckerClosed;
        // renaming either breaks the reply.
        instance.contestDialogClass.CallStatic("showDialog", context, forceAsk, instance.testMode,
            instance.GetPolicyUrl(), instance.gameObject.name, "OnPolicyCheckerClosed");
    }

    public void OnPolicyCheckerClosed(string message)
    {
        Debug.Log("OnClosed: " + message);

        // With no stored callback, the message is only logged; the flag and PlayerPrefs stay
        // unchanged.
        if (onClose != null)
        {
            // Only the exact text "1" means consent; "0", an empty string or any other reply
            // counts as refusal.
            CanShowPersonalizedAds = message == "1";
            PlayerPrefs.SetInt("CanShowPersonalizedAds", CanShowPersonalizedAds?1:0);
            
            onClose.Invoke(CanShowPersonalizedAds);
        }
    }

    private void LoadNextScene()
    {
        int index = SceneManager.GetActiveScene().buildIndex;
        // On the last scene nothing loads; for example, index 2 of 3 scenes gives 3, which is not
        // less than 3.
        if (index + 1 < SceneManager.sceneCountInBuildSettings)
        {
            SceneManager.LoadScene(index + 1);
        }
    }
}
