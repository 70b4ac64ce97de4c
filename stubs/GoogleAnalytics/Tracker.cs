// Stand-in for the Google Analytics client library (an outside service, not rebuilt here):
// the tracker keeps the hits it is sent instead of posting them.
using System.Collections.Generic;

namespace GoogleAnalytics
{
    public class Tracker
    {
        public List<IDictionary<string, string>> Sent { get; } = new List<IDictionary<string, string>>();

        public void Send(IDictionary<string, string> hit)
        {
            lock (Sent) Sent.Add(hit);
        }
    }

    public class SimpleTracker : Tracker { }

    public class HitBuilder
    {
        private readonly Dictionary<string, string> hit = new Dictionary<string, string>();

        public static HitBuilder CreateCustomEvent(string category, string action, string label, long value)
        {
            HitBuilder builder = new HitBuilder();
            builder.hit["t"] = "event";
            builder.hit["ec"] = category;
            builder.hit["ea"] = action;
            builder.hit["el"] = label;
            builder.hit["ev"] = value.ToString();
            return builder;
        }

        public IDictionary<string, string> Build() => new Dictionary<string, string>(hit);
    }
}
