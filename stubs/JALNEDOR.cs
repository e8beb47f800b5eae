// Stand-in for the JALNEDOR ad SDK (JALNEDOR.Ad) and log-server client (JALNEDOR.Json2): not the
// SDK, a plain replacement that lets the game's scripts run without a network.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace JALNEDOR.Ad
{
    public abstract class AdEventBase : MonoBehaviour
    {
        public abstract void OnAdLoaded(params object[] args);
        public abstract void OnAdFailedToLoad(params object[] args);
        public abstract void OnAdOpening(params object[] args);
        public abstract void OnAdClosed(params object[] args);
        public abstract void OnAdLeavingApplication(params object[] args);
        public abstract void OnAdRewarded(params object[] args);
    }

    // Has an ad unless a test sets refused (the load request is refused) or noFill (the load fails):
    // each report reaches the AdEventBase on this object on a later frame, one a frame.
    public class AdLauncher : MonoBehaviour
    {
        public int _spot;
        public bool refused, noFill;
        [NonSerialized] private readonly Queue<(int frame, Action<AdEventBase> report)> pending = new Queue<(int, Action<AdEventBase>)>();

        public bool LoadAd()
        {
            if (refused)
            {
                return false;
            }
            Later(e =>
            {
                if (noFill)
                {
                    e.OnAdFailedToLoad();
                }
                else
                {
                    e.OnAdLoaded();
                }
            });
            return true;
        }

        public void ShowAd()
        {
            Later(e =>
            {
                Console.Out.WriteLine("Ad shown: spot " + _spot);
                e.OnAdOpening();
            });
            Later(e => e.OnAdRewarded());
            Later(e => e.OnAdClosed());
        }

        public void CloseAd()
        {
            pending.Clear();
        }

        private void Later(Action<AdEventBase> report)
        {
            pending.Enqueue((Engine.frame, report));
        }

        private void Update()
        {
            if (pending.Count > 0 && pending.Peek().frame < Engine.frame)
            {
                Action<AdEventBase> report = pending.Dequeue().report;
                AdEventBase target = GetComponent<AdEventBase>();
                if (target != null)
                {
                    report(target);
                }
            }
        }
    }
}

namespace JALNEDOR.Json2
{
    // Appends the request as one JSON object a line to log_server.txt under persistentDataPath.
    public class JsonController
    {
        private readonly string url;
        private readonly object[] pairs;

        public JsonController(string url, params object[] pairs)
        {
            this.url = url;
            this.pairs = pairs ?? new object[0];
        }

        public void Start()
        {
            var line = new StringBuilder("{").Append(Quote("url")).Append(": ").Append(Quote(url));
            for (int i = 0; i < pairs.Length; i += 2)
            {
                line.Append(", ").Append(Quote(Text(pairs[i]))).Append(": ").Append(Quote(i + 1 < pairs.Length ? Text(pairs[i + 1]) : null));
            }
            File.AppendAllText(Path.Combine(Application.persistentDataPath, "log_server.txt"), line.Append("}\n").ToString());
        }

        private static string Text(object value)
        {
            return value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString();
        }

        private static string Quote(string s)
        {
            if (s == null)
            {
                return "null";
            }
            var b = new StringBuilder("\"");
            foreach (char c in s)
            {
                if (c == '"' || c == '\\')
                {
                    b.Append('\\').Append(c);
                }
                else if (c < ' ')
                {
                    b.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    b.Append(c);
                }
            }
            return b.Append('"').ToString();
        }
    }
}
