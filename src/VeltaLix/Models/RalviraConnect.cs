/*
 * Gives the whole application one lazily created RalviraSDKController and a static login flag.
 * EnsureConnectedToRalvira logs in through that shared controller. Authenticate throws on failure,
 * so IsLoggedIn becomes true only after it returns.
 */
using Ralvira;
using Ralvira.Data;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace VeltaLix.Models
{
    public abstract class RalviraConnect : RalviraSDKController
    {
        private static RalviraSDKController _ralviraController;

        public static bool IsLoggedIn;

        public static RalviraSDKController RalviraController =>
            _ralviraController ?? (_ralviraController = new RalviraSDKController());

        /// <summary>
        ///     Authenticates against the RALVIRA server and marks the session as logged in.
        /// </summary>
        public static bool EnsureConnectedToRalvira(string emailAddress, string password)
        {
            RalviraController.Authenticate(emailAddress, password);
            IsLoggedIn = true;
            return IsLoggedIn;
        }
    }
}
