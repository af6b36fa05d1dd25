// Stand-in for GoogleAnalysis.Shared, the maker's analytics (not served here): each event is
// written to the trace instead of being sent.
using System.Diagnostics;

namespace GoogleAnalysis.Shared
{
    public static class AnalysisServices
    {
        public static void SendDataBuriedPoint(string eventName)
        {
            Trace.WriteLine("Analytics event: " + eventName);
        }
    }
}
