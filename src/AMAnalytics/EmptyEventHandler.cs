/*
 * Declares a parameterless void delegate in the AMAnalytics namespace.
 */
namespace AMAnalytics {
    public delegate void EmptyEventHandler();
}
