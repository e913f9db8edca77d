// Stand-in for Google Universal Analytics (Strobotnik GUA): the analytics server is not rebuilt; each hit is printed as one line "analytics <- ...".
using System;

namespace Strobotnik.GUA.Analytics
{
    public static class gua
    {
        public static void sendPageViewHit(string hostName, string path)
        {
            Console.WriteLine($"analytics <- pageview {hostName}{path}");
        }

        public static void sendEventHit(string category, string action, string label)
        {
            Console.WriteLine($"analytics <- event {category} {action}" + (label == null ? "" : " " + label));
        }

        public static void ChangeClientId(string clientId)
        {
            Console.WriteLine($"analytics <- client id {clientId}");
        }
    }
}
