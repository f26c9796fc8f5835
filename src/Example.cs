/*
 * Switches the localizer between languages: Russian becomes English, and any other current
 * language becomes Russian.
 */
using Dordevel;
using Dordevel.IDChecker;
using DordevelSDK;
using UnityEngine;

public class Example : MonoBehaviour {

    public void ToggleLanguage()
    {
        if (Localizator.GetLanguage() == SystemLanguage.Russian)
        {
            Localizator.LocalizatorSetEnglish();
        }
        else
        {
            Localizator.LocalizatorSetRussian();
        }
    }
}
