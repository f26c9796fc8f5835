/*
 * Adapts the analytics interface to Tenjin. Init connects once. It takes the key from the custom
 * ID first and the token second, and opts in or out from the plugin's personalized-ads flag. Event
 * calls with one or two strings are passed straight through. Calls with three to five strings are
 * joined into a single event name. Each event call looks up the instance by the token key. The
 * dictionary overload, GetStatus, SessionStart and SetUserProperties do nothing.
 */
using System.Collections.Generic;
using Dordevel;
using Dordevel.IDChecker;

public class TenjinAnalytics : AbstractAnalytics
{
    /// <summary>
    /// Set only after Connect, so if a step before it throws, the next Init tries again.
    /// </summary>
    private bool _isInited;
    
    public override void GetStatus()
    {
    }

    public override void Init()
    {
        if (!_isInited)
        {
            BaseTenjin instance = null;
            
            // A non-empty custom key takes priority over the token.
            if (!string.IsNullOrEmpty(DordevelSDK.DordevelCustomID.Instance.TenjinKey))
            {
                instance = Tenjin.getInstance(DordevelSDK.DordevelCustomID.Instance.TenjinKey);
            }
            else if (!string.IsNullOrEmpty(DordevelIDChecker.GetTokenByType(TokenType.Tenjin)))
            {
                instance = Tenjin.getInstance(DordevelIDChecker.GetTokenByType(TokenType.Tenjin));
            }
            // The consent choice is applied before Connect.
            if (DordevelLocator.getPlugin().CanShowPersonalizedAds)
            {
                instance.OptIn();
            }
            else
            {
                instance.OptOut();
            }
        
            instance.Connect();

            _isInited = true;
        }

    }

    public override void SessionStart(Dictionary<string, object> dict)
    {
    }

    public override void SendEvent(string p1)
    {
        Tenjin.getInstance(DordevelIDChecker.GetTokenByType(TokenType.Tenjin)).SendEvent(p1);
    }

    public override void SendEvent(string p1, Dictionary<string, object> properties)
    {
    }

    public override void SendEvent(string p1, string p2)
    {
        Tenjin.getInstance(DordevelIDChecker.GetTokenByType(TokenType.Tenjin)).SendEvent(p1,p2);

    }

    public override void SendEvent(string p1, string p2, string p3)
    {
        // For example, ("a", "b", "c") sends "a : b : c".
        Tenjin.getInstance(DordevelIDChecker.GetTokenByType(TokenType.Tenjin)).SendEvent(string.Format("{0} : {1} : {2}", p1, p2, p3));

    }

    public override void SendEvent(string p1, string p2, string p3, string p4)
    {
        Tenjin.getInstance(DordevelIDChecker.GetTokenByType(TokenType.Tenjin)).SendEvent(string.Format("{0} : {1} : {2} : {3}", p1, p2, p3, p4));
        
    }

    public override void SendEvent(string p1, string p2, string p3, string p4, string p5)
    {
        Tenjin.getInstance(DordevelIDChecker.GetTokenByType(TokenType.Tenjin)).SendEvent(string.Format("{0} : {1} : {2} : {3} : {4}", p1, p2, p3, p4, p5));

    }

    public override void SetUserProperties(Dictionary<string, object> dict)
    {
    }
}
