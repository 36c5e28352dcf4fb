// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): no ad service. An ad loads when asked;
// showing a loaded ad prints a line, raises its events as for an ad watched to the end and leaves
// it unloaded.
using System;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) { }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class Reward : EventArgs { }
    public class AdFailedToLoadEventArgs : EventArgs { }
    public class CustomNativeEventArgs : EventArgs { }

    public class BannerView
    {
        /// <summary>position is the game's AdPosition, which lives beside the game's code.</summary>
        public BannerView(string adUnitId, AdSize adSize, Enum position) { }
        public void LoadAd(AdRequest request) { }
    }

    public abstract class LoadedAd
    {
        bool loaded;
        public event EventHandler<EventArgs> OnAdClosed;

        public bool IsLoaded() => loaded;
        protected void Load() => loaded = true;

        public void Show()
        {
            if (!loaded)
                return;
            loaded = false;
            Console.WriteLine("ad: " + GetType().Name);
            Watched();
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void Watched() { }
    }

    public class InterstitialAd : LoadedAd
    {
        public InterstitialAd(string adUnitId) { }
        public void LoadAd(AdRequest request) => Load();
    }

    public class RewardBasedVideoAd : LoadedAd
    {
        internal static RewardBasedVideoAd instance;
        public static RewardBasedVideoAd Instance => instance ??= new RewardBasedVideoAd();

        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId) => Load();
        protected override void Watched() => OnAdRewarded?.Invoke(this, new Reward());
    }
}
