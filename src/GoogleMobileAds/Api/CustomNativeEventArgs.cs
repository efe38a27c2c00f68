using System;

namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Event data that hands the custom native template ad to handlers.
    /// </summary>
    public class CustomNativeEventArgs : EventArgs
    {
        ///<summary>
        /// Returns CustomNativeTemplateAd instance asociated with the Delegate.
        ///</summary>
        public CustomNativeTemplateAd nativeAd { get; set;}
    }
}
