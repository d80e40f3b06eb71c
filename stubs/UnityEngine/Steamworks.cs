// Stand-in for the Steamworks API's SteamClient and SteamId (a sign-in
// service, not contacted): the signed-in player's id comes from the STEAM_ID environment variable
// when it holds a number, else a fixed default id.
using System;

namespace Steamworks
{
    public static class SteamClient
    {
        private const ulong DefaultId = 76561197960287930UL;

        public static SteamId SteamId
        {
            get
            {
                string value = Environment.GetEnvironmentVariable("STEAM_ID");
                return new SteamId { Value = ulong.TryParse(value, out ulong id) ? id : DefaultId };
            }
        }
    }

    public struct SteamId
    {
        public ulong Value;

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
