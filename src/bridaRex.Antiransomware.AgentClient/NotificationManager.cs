/*
 * Keeps one shared, static list of on-screen notification windows and stacks them upward from the
 * bottom-right corner of the primary screen's working area. SendNotification first drops disposed
 * windows. Then, for each incoming item, it closes the oldest window when five are showing, opens
 * a new window and appends it. Each window's Closed handler removes it and restacks the rest, so
 * any closed window leaves no gap. List order is display order: index 0 is the oldest and sits
 * lowest.
 */
using System.Collections.Generic;
using bridaRex.AntiRansomware.Agent.Protos;

namespace bridaRex.Antiransomware.AgentClient
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class NotificationManager
    {
        /// <summary>
        /// Ordered oldest first; a window's index decides its slot in the stack.
        /// </summary>
        private static List<NotificationWindow> activeNotifications = new List<NotificationWindow>();
        private const int MARGIN = 10; // Space between notifications

        private const int MAX_NOTIFICATIONS = 5; // Maximum number of notifications

        public static void SendNotification(SetNotificationRequest notificationRequest)
        {
            // Clean up old notifications
            CleanupOldNotifications();

            foreach (var notificationItem in notificationRequest.NotificationItems)
            {
                // Remove oldest notification if at capacity
                if (activeNotifications.Count >= MAX_NOTIFICATIONS)
                {
                    RemoveOldestNotification();
                }

                // Create new notification
                var notification = new NotificationWindow();
                notification.Start();
                notification.SetValue(notificationItem);

                // Handle notification closure
                notification.Closed += (s, e) =>
                {
                    activeNotifications.Remove(notification);
                    RepositionAllNotifications();
                };

                activeNotifications.Add(notification);
                RepositionAllNotifications();
            }
        }

        public static void RepositionAllNotifications()
        {
            for (int i = 0; i < activeNotifications.Count; i++)
            {
                var notification = activeNotifications[i];
                int screenWidth = Screen.PrimaryScreen.WorkingArea.Width;
                int screenHeight = Screen.PrimaryScreen.WorkingArea.Height;

                var x = screenWidth - notification.Width - MARGIN;
                // Slot i sits i steps of window height plus margin above the lowest slot; for
                // example, working height 1040, window height 100 and i = 2 give 1040 - 100 - 10 -
                // 220 = 710. A negative y is clamped to 0 below, so an overflowing stack piles up
                // at the top edge.
                var y = screenHeight - notification.Height - MARGIN - (i * (notification.Height + MARGIN));

                notification.Location = new Point(x, Math.Max(0, y));
                notification.TopMost = true;
            }
        }
        
        private static void PositionNotification(NotificationWindow notification)
        {
            int screenWidth = Screen.PrimaryScreen.WorkingArea.Width;
            int screenHeight = Screen.PrimaryScreen.WorkingArea.Height;

            // Calculate position from bottom right
            int x = screenWidth - notification.Width - MARGIN;
            int y = screenHeight - notification.Height - MARGIN - (activeNotifications.Count * (notification.Height + MARGIN));

            notification.Location = new Point(x, y);
            notification.TopMost = true;
        }

        private static void CleanupOldNotifications()
        {
            // Drops windows that are already disposed so they neither count against the
            // five-window limit nor hold a slot in the stack.
            activeNotifications.RemoveAll(n => n.IsDisposed);
        }

        private static void RemoveOldestNotification()
        {
            if (activeNotifications.Count > 0)
            {
                var oldest = activeNotifications[0];
                // Close removes the window from the list through the Closed handler.
                oldest.Close();
            }
        }
    }
}
