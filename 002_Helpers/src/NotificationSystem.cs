/*
 * Static entry points for local notifications. As written, scheduling and cancelling only write
 * debug log lines, and clearing received notifications does nothing.
 */
using System;
using UnityEngine;

public static class NotificationSystem
{
    /// <summary>
    /// Starts as an empty delegate, so it can be invoked with no subscribers without a null check.
    /// </summary>
    public static Action OnNewNotifications = delegate { };    

    //Push
    private static string NotificationTypeToString(SnowfallNotificationType type)
	{
        string alertAction = string.Empty;

        switch (type)
        {
            case SnowfallNotificationType.VEHICLE_CRAFTING:
                alertAction = Localization.Get("NotificationActionVehicleCrafing");
                break;
            case SnowfallNotificationType.COME_BACK:
            default:
                alertAction = Localization.Get("NotificationActionComeBack");
                break;
        }
        return alertAction;
    }

    public static void ScheduleNotification(DateTime triggerTime, SnowfallNotificationType type, string alertText, PlayerPhysics.ItemFlags gadget = PlayerPhysics.ItemFlags.None)
    {
        Debug.Log("Scheduling Notifs of type: " + type.ToString() + ", for time: " + triggerTime.ToString());
    }

    public static void CancelAllScheduledNotificationsOfType(SnowfallNotificationType type, PlayerPhysics.ItemFlags gadget = PlayerPhysics.ItemFlags.None)
    {
        Debug.Log("Cancelling Scheduled Notifs of type: " + type.ToString());
    }

    public static void CancellAllReceivedNotificationsOfType()
    {
    }
}
