// Stand-in for Photon Realtime's app settings and authentication values as Fusion carries them (not available from a registry).
using System;

namespace Fusion.Photon.Realtime
{
    [Serializable]
    public class FusionAppSettings
    {
    }

    public class AuthenticationValues
    {
        public AuthenticationValues() { }

        public string UserId { get; set; }
        public string AuthGetParameters { get; set; }

        public void AddAuthParameter(string key, string value)
        {
            var pair = Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value ?? "");
            AuthGetParameters = string.IsNullOrEmpty(AuthGetParameters) ? pair : AuthGetParameters + "&" + pair;
        }
    }
}
