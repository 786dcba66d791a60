namespace GoogleMobileAds.Api
{  
    /// <summary>
    /// Represents a banner ad position at the top or bottom of the device screen.
    /// </summary>
    /// 
    /// <seealso cref="GoogleMobileAds.Api.AdSize"/>
    /// <seealso cref="GoogleMobileAds.Api.BannerView"/>
    public enum AdPosition {
        /// <summary>Top of the device screen, centered horizontally.</summary>
        Top = 0,
        /// <summary>Bottom of the device screen, centered horizontally.</summary>
        Bottom = 1,
        
        /// <summary>Top of the device screen, aligned to the left.</summary>
        TopLeft = 2,
        /// <summary>Top of the device screen, aligned to the right.</summary>
        TopRight = 3,
        
        /// <summary>Bottom of the device screen, aligned to the left.</summary>
        BottomLeft = 4,
        /// <summary>Bottom of the device screen, aligned to the right.</summary>
        BottomRight = 5,
        
        /// <summary>Center of the device screen, centered horizontally.</summary>
        Center = 6,
    }  
}
