// Stand-in for the mobile plugin's ads and sharing: each call prints one line of what it would show or
// share, and does nothing more.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SA_Singleton<T> where T : new() {
  public static T instance = new T();
}

public class UM_AdManager : SA_Singleton<UM_AdManager> {
  List<TextAnchor> banners = new List<TextAnchor>();

  public bool IsInited { get; private set; }

  public void Init() {
    IsInited = true;
    Console.WriteLine("ad: init");
  }

  public int CreateAdBanner(TextAnchor anchor) {
    banners.Add(anchor);
    return banners.Count;
  }

  public void ShowBanner(int id) {
    Console.WriteLine("ad: banner " + id + " at " + banners[id - 1]);
  }

  public void StartInterstitialAd() {
    Console.WriteLine("ad: interstitial");
  }
}

public static class UM_ShareUtility {
  public static void FacebookShare(string caption, Texture2D texture) {
    Console.WriteLine("share: " + caption + " (" + texture.width + "x" + texture.height + ")");
  }
}
