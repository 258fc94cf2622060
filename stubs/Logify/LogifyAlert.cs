// Stand-in for Logify.Alert.Win (not served by NuGet; an error-reporting service): the one member
// that EvteBex names.
namespace DevExpress.Logify.Win
{
    public class LogifyAlert
    {
        public static LogifyAlert Instance { get; } = new LogifyAlert();
    }
}
