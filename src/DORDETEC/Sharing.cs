/*
 * Opens share dialogs for Facebook and Twitter by building a web URL from a SharePayload and
 * handing it to Application.OpenURL. A static constructor loads an optional SharingConfig, creates
 * the implementation and records the targets it reports. Share checks every request against that
 * set before passing it on. SharePayload supplies fallbacks: an empty link falls back to the image
 * URL, and an empty redirect falls back to a default for each target. Helper methods turn a
 * RuntimePlatform into a short display string.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace DORDETEC
{
    public static class Sharing
    {
        /// <summary>
        /// Sharing back end for a platform: it reports the targets it can handle and performs the
        /// share. CreateImplementation always returns the web version.
        /// </summary>
        private interface ISharingImpl
        {
            ShareTargets[] LoadShareTargets();
            void Share(ShareTargets shareTarget, SharePayload sharePayload);
        }

        private class WebSharingImpl : ISharingImpl
        {
            public ShareTargets[] LoadShareTargets()
            {
                return new ShareTargets[] { ShareTargets.Facebook, ShareTargets.Twitter };
            }

            public void Share(ShareTargets shareTarget, SharePayload sharePayload)
            {
                // Each field is added only when it is non-empty, so the dialog URL carries no
                // blank parameters. The config is optional and is skipped if the Resources load
                // found nothing.
                if (shareTarget == ShareTargets.Facebook)
                {
                    Dictionary<string, string> parameters = new Dictionary<string, string>();

                    if (config != null && !string.IsNullOrEmpty(config.FacebookAppId))
                        parameters.Add("app_id", config.FacebookAppId);
                    if (!string.IsNullOrEmpty(sharePayload.Title))
                        parameters.Add("name", sharePayload.Title);
                    if (!string.IsNullOrEmpty(sharePayload.Caption))
                        parameters.Add("caption", sharePayload.Caption);
                    if (!string.IsNullOrEmpty(sharePayload.MessageBody))
                        parameters.Add("description", sharePayload.MessageBody);

                    // The redirect falls back to the Facebook home URL when the payload has none,
                    // so redirect_uri is always added for this target.
                    string redirectUrl = sharePayload.GetRedirectUrlOrFallback(ShareTargets.Facebook);
                    if (!string.IsNullOrEmpty(redirectUrl))
                        parameters.Add("redirect_uri", redirectUrl);

                    // The link falls back to ImageUrl, so a payload with only an image still
                    // shares a link.
                    string linkUrl = sharePayload.GetLinkUrlOrFallback();
                    if (!string.IsNullOrEmpty(linkUrl))
                        parameters.Add("link", linkUrl);
                    if (!string.IsNullOrEmpty(sharePayload.ImageUrl))
                        parameters.Add("picture", sharePayload.ImageUrl);

                    OpenUrl("https://www.facebook.com/dialog/feed", parameters);
                }
                else if (shareTarget == ShareTargets.Twitter)
                {
                    Dictionary<string, string> parameters = new Dictionary<string, string>();

                    if (!string.IsNullOrEmpty(sharePayload.MessageBody))
                        parameters.Add("text", sharePayload.MessageBody);

                    string linkUrl = sharePayload.GetLinkUrlOrFallback();
                    if (!string.IsNullOrEmpty(linkUrl))
                        parameters.Add("url", linkUrl);

                    // Hashtags are joined with commas before escaping, e.g. {"game","score"}
                    // becomes the value game,score.
                    if (sharePayload.Hashtags != null && sharePayload.Hashtags.Length > 0)
                        parameters.Add("hashtags", string.Join(",", sharePayload.Hashtags));

                    if (config != null && config.TwitterRelatedHandles.Length > 0)
                        parameters.Add("related", string.Join(",", config.TwitterRelatedHandles));

                    OpenUrl("https://twitter.com/intent/tweet", parameters);
                }
                else
                {
                    // Sharing.Share cannot reach this for targets outside the supported set,
                    // because it filters on that set first.
                    throw new System.NotImplementedException();
                }
            }

            /// <summary>
            /// Builds path?k1=v1&amp;k2=v2 in dictionary enumeration order. Values are
            /// percent-escaped with Uri.EscapeDataString, while keys are fixed literals and are
            /// appended as is. Example: text "Hi there" gives .../intent/tweet?text=Hi%20there.
            /// </summary>
            private void OpenUrl(string path, Dictionary<string, string> parameters)
            {
                StringBuilder url = new StringBuilder();
                url.Append(path);

                int index = 0;
                foreach (var param in parameters)
                {
                    url.Append(index == 0 ? '?' : '&');
                    url.Append(param.Key);
                    url.Append('=');
                    url.Append(System.Uri.EscapeDataString(param.Value));
                    index++;
                }

                Application.OpenURL(url.ToString());
            }
        }

        /// <summary>
        /// Static field initializers run before this body, so the target list and set already exist
        /// when it fills them.
        /// </summary>
        static Sharing()
        {
            // Loads the config from a Resources path, so the Sharing asset must live under
            // Resources/SJ.
            config = Resources.Load<SharingConfig>("SJ/Sharing");
            impl = CreateImplementation();

            // Targets are kept twice: the list keeps the implementation's order for
            // SupportedShareTargets, and the set gives fast lookups for Share and
            // IsShareTargetSupported.
            foreach (var shareTarget in impl.LoadShareTargets())
            {
                supportedShareTargets.Add(shareTarget);
                supportedShareTargetsSet.Add(shareTarget);
            }
        }

        private static List<ShareTargets> supportedShareTargets = new List<ShareTargets>();
        private static HashSet<ShareTargets> supportedShareTargetsSet = new HashSet<ShareTargets>();

        /// <summary>
        /// Returns a new array on each access, so callers can modify it without touching the stored
        /// list.
        /// </summary>
        public static ShareTargets[] SupportedShareTargets { get { return supportedShareTargets.ToArray(); } }
        /// <summary>
        /// Every declared ShareTargets value, whether it is supported or not.
        /// </summary>
        public static readonly ShareTargets[] AllShareTargets = (ShareTargets[])System.Enum.GetValues(typeof(ShareTargets));

        public static bool IsShareTargetSupported(ShareTargets shareTarget)
        {
            return supportedShareTargetsSet.Contains(shareTarget);
        }

        private static SharingConfig config;
        private static ISharingImpl impl;

        private static ISharingImpl CreateImplementation()
        {
            return new WebSharingImpl();
        }

        /// <summary>
        /// Unsupported targets are logged and ignored rather than thrown, so callers may pass any
        /// value.
        /// </summary>
        public static void Share(ShareTargets shareTarget, SharePayload sharePayload)
        {
            if (!supportedShareTargetsSet.Contains(shareTarget))
            {
                Debug.LogError("Share target " + shareTarget + " is not supported on this platform.");
                return;
            }

            impl.Share(shareTarget, sharePayload);
        }

        /// <summary>
        /// Used when a payload has no RedirectUrl. Targets without a known site get about:blank.
        /// </summary>
        public static string GetRedirectUrlFallback(ShareTargets shareTarget)
        {
            switch (shareTarget)
            {
                case ShareTargets.Facebook:
                    return "https://facebook.com";
                case ShareTargets.Twitter:
                    return "https://twitter.com";
                default:
                    return "about:blank";
            }
        }

        /// <summary>
        /// Uses the running platform when none is given. Three platforms get fixed names. Others
        /// lose a trailing "Player", e.g. WindowsPlayer gives Windows, while OSXEditor stays
        /// OSXEditor.
        /// </summary>
        public static string GetPlatformDisplayName(RuntimePlatform? platform = null)
        {
            RuntimePlatform p = platform ?? Application.platform;
            switch (p)
            {
                case RuntimePlatform.WP8Player:
                    return "WP8";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.Android:
                    return "Android";
                default:
                    string s = p.ToString();
                    if (s.EndsWith("Player"))
                        s = s.Substring(0, s.Length - "Player".Length);
                    return s;
            }
        }

        /// <summary>
        /// Returns the display name unchanged, so the hashtag and the display text always match.
        /// </summary>
        public static string GetPlatformHashtag(RuntimePlatform? platform = null)
        {
            return GetPlatformDisplayName(platform);
        }
    }

    /// <summary>
    /// Contents of one share. It is Serializable so it can be filled in the Inspector.
    /// </summary>
    [System.Serializable]
    public class SharePayload
    {
        public string Title;
        public string MessageBody;
        public string Caption;
        public string ImageUrl;
        public string LinkUrl;
        public string RedirectUrl;
        public string[] Hashtags;

        public string GetLinkUrlOrFallback()
        {
            return string.IsNullOrEmpty(LinkUrl) ? ImageUrl : LinkUrl;
        }

        public string GetRedirectUrlOrFallback(ShareTargets shareTarget)
        {
            return string.IsNullOrEmpty(RedirectUrl) ? Sharing.GetRedirectUrlFallback(shareTarget) : RedirectUrl;
        }
    }
}
