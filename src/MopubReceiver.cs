using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Persistent singleton that receives ad-loaded messages and looks up the price per 1000
/// impressions for each loaded placement.
/// </summary>
public class MopubReceiver : MonoBehaviour 
{
    // Имя ключа, записывающего сервер-данные в PlayerPrefs, чтобы данные об адердах всегда были под рукой
    private const string PrefsKey = "_lastLoadedPrices32525756rdfb33b43b";

    // Цены, полученные с сервера (на них можно шаманить в обход проблемы MoPub на андроиде, когда он подгружает рекламу с рейтингом 10.0) 
    public PlacementPrice[] Prices;

    // Строка, содержащая placement и цену сообщения об успешной загрузке межстраничного объявления
    public string InterstitialString { get; private set; }

    // Строка, содержащая placement и цену, сообщения об успешной загрузке вознаграждаемого объявления
    public string RewardedString { get; private set; }

    // Стоимость показов данного межстраничного объявления за 1000 показов
    public float InterstitialPrice { get; private set; }

    // Стоимость показов данного вознаграждаемого объявления за 1000 показов
    public float RewardedPrice { get; private set; }

    private static MopubReceiver instance;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;    
        }

        // Later copies destroy their whole GameObject at once, so only the first receiver handles
        // messages.
        if (instance != this)
        {
            DestroyImmediate(this.gameObject);
            return;
        }
        
        // Fixed name, so messages sent to "MopubReceiver" reach this instance whatever the scene
        // named it.
        this.gameObject.name = "MopubReceiver";
        DontDestroyOnLoad(this.gameObject);

        InterstitialPrice = 0;
        RewardedPrice = 0;

        // Cached server text is applied first, so prices exist before the download finishes; it is
        // not written back.
        ParseServerPrices(PlayerPrefs.GetString(PrefsKey, ""), false);
        StartCoroutine(LoadPlacementPrices());
    }

    public void OnInterstitialLoaded(string data)
    {
        Debug.Log("OnInterstitialLoaded: " + data);
        InterstitialString = data;

        // Needs an exact, case-sensitive match on the full placement string; with no match the
        // price resets to 0 rather than keeping the last value.
        foreach (PlacementPrice item in Prices)
        {
            if (item.Placement != null && item.Placement.Equals(data))
            {
                InterstitialPrice = item.Price;
                return;
            }
        }

        InterstitialPrice = 0;
    }

    public void OnRewardedLoaded(string data)
    {
        Debug.Log("OnRewardedLoaded: " + data);
        RewardedString = data;

        foreach (PlacementPrice item in Prices)
        {
            if (item.Placement != null && item.Placement.Equals(data))
            {
                RewardedPrice = item.Price;
                return;
            }
        }

        RewardedPrice = 0;
    }

    // Корутина - подгружаем с сервера актуальные данные о ценах
    private IEnumerator LoadPlacementPrices() 
    {
        string storeName = "google_play";

        string url = string.Format(@"http://db.placements.example/api/getPlacementsPrice/{0}/{1}", Application.identifier, storeName);
        using UnityWebRequest request = UnityWebRequest.Get(url);

        yield return request.SendWebRequest();

        // On a network error or an empty body, the cached prices stay in effect.
        if (string.IsNullOrEmpty(request.error) && !string.IsNullOrEmpty(request.downloadHandler.text))
        {
            ParseServerPrices(request.downloadHandler.text, true);
        }
    }

    // Адаптируем серверный текст в формат, используемый скриптом, и записываем данные
    private void ParseServerPrices(string text, bool loadedFromServer)
    {
        // Entries are separated by ';' and hold "a|b|price", e.g. "x|y|1.5" gives placement "x|y"
        // at 1.5. Entries with fewer than three fields or an unparsable price are skipped; fields
        // after the third are ignored.
        string[] splittedByPair = text.Trim().Split(';');

        List<PlacementPrice> pricesList = new List<PlacementPrice>();
        // Parsed entries merge into the existing ones: matches are updated in place, new
        // placements are appended, and none are removed.
        pricesList.AddRange(Prices);

        for (int i = 0; i < splittedByPair.Length; i++)
        {
            string[] splittedValue = splittedByPair[i].Trim().Split('|');

            if (splittedValue.Length < 3)
            {
                continue;
            }

            float parsedPrice = 0;
            if (float.TryParse(splittedValue[2], NumberStyles.Float, CultureInfo.InvariantCulture, out parsedPrice))
            {
                string placement = splittedValue[0] + "|" + splittedValue[1];
                bool changedValue = false;

                foreach (PlacementPrice item in pricesList)
                {
                    if (item.Placement != null && item.Placement.Equals(placement))
                    {
                        item.Price = parsedPrice;
                        changedValue = true;
                        break;
                    }
                }

                if (!changedValue)
                {
                    pricesList.Add(new PlacementPrice(){ Placement = placement, 
                        Price = parsedPrice});
                }


            }
        }

        Prices = pricesList.ToArray();

        if (loadedFromServer)
        {
            // Only downloaded text is saved, and it is the raw text rather than the merged list.
            PlayerPrefs.SetString(PrefsKey, text);
        }
    }

    [Serializable]
    public class PlacementPrice
    {
        public string Placement;
        public float Price;
    }
}
