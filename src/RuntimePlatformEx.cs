/*
 * Extension method that treats Android, iPhone and Windows Phone 8 as mobile; every other platform
 * returns false.
 */
using UnityEngine;

public static class RuntimePlatformEx {
    public static bool IsMobile(this RuntimePlatform plat)
    {
        switch (plat) {
            case RuntimePlatform.Android:
            case RuntimePlatform.IPhonePlayer:
            case RuntimePlatform.WP8Player:
                return true;
            default:
                return false;
        }
    }
}
