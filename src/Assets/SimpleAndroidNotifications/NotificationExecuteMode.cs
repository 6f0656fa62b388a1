/*
 * Chooses how an Android notification is scheduled: inexact, exact, or exact while idle.
 */
namespace Assets.SimpleAndroidNotifications {
    public enum NotificationExecuteMode {
        Schedule = 0,
        Exact = 1,
        ExactAndAllowWhileIdle = 2
    }
}
