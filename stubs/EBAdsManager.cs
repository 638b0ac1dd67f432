// Stand-in for the EBAdsManager ad service, which is not rebuilt: it shows no ad and prints
// "ad: interstitial" where one would be shown.
using System;

public class EBAdsManager
{
    public static EBAdsManager Instance { get; } = new EBAdsManager();

    public bool enableFullAdsAtOpen;

    public void ShowIntertitialAds()
    {
        Console.WriteLine("ad: interstitial");
    }
}
