// Stands in for the Google Mobile Ads plug-in's event argument types and AdSize.
using System;

namespace GoogleMobileAds.Api
{
    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    // What a rewarded video pays out, as the network reports it.
    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    // Named only by the plug-in's native-ad client interface.
    public class CustomNativeEventArgs : EventArgs
    {
    }

    // Named only by the plug-in's banner client interfaces.
    public class AdSize
    {
        public AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }
}
