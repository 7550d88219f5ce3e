// Stands in for the Adjust SDK (com.adjust.sdk). Calls are accepted and do nothing.
namespace com.adjust.sdk
{
    /// <summary>
    /// Only Production is declared here; the SDK also offers Sandbox.
    /// </summary>
    public enum AdjustEnvironment { Production = 1 }

    public enum AdjustLogLevel { Info = 3 }

    public class AdjustConfig
    {
        public AdjustConfig(string appToken, AdjustEnvironment environment)
        {
        }

        public void setLogLevel(AdjustLogLevel logLevel)
        {
        }
    }

    public class AdjustEvent
    {
        public AdjustEvent(string eventToken)
        {
        }

        public void setRevenue(double amount, string currency)
        {
        }

        public void setTransactionId(string transactionId)
        {
        }
    }

    public static class Adjust
    {
        public static void start(AdjustConfig adjustConfig)
        {
        }

        public static void trackEvent(AdjustEvent adjustEvent)
        {
        }
    }
}
