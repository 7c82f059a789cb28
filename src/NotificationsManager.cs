/*
 * Schedules local reminders through UTNotifications whenever the app is paused or quits. Once
 * LEVELS reports a last level index of 0 or more, it builds a next-level reminder twelve hours
 * ahead and reminders three, seven and fourteen days ahead, each moved into the daily delivery
 * window by CorrectTime. Push then cancels everything already scheduled, resets the badge and
 * schedules only the entries still in the future. Awake initializes the UTNotifications manager
 * and clears pending notifications the same way.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NotificationsManager : MonoBehaviour {

    /// <summary>
    /// Delivery windows checked in list order; here one window from 9:00 to 21:00.
    /// </summary>
    static private List<DayTime> daytimes_to_call = new List<DayTime>{
        new DayTime{ timeFrom = 9f, timeTo = 21f}
    };

    /// <summary>
    /// Moves date into a delivery window by minute of the day. With the 9 to 21 window, 07:15 (435)
    /// becomes 09:00 the same day and 14:00 (840) is kept.
    /// </summary>
    static private DateTime CorrectTime(DateTime date) {
        var result = date;
        for (int i = 0; i < daytimes_to_call.Count; i++) {
            var dayTime = daytimes_to_call[i];

            // The whole part of timeFrom is the hour and the fraction times 100 is the minute, so
            // 9f gives 9*60+0 = 540 minutes.
            int hf = Mathf.FloorToInt(dayTime.timeFrom);
            int mf = Mathf.FloorToInt((dayTime.timeFrom - hf) * 100);
            int from = hf * 60 + mf;

            int ht = Mathf.FloorToInt(dayTime.timeTo);
            int mt = Mathf.FloorToInt((dayTime.timeTo - ht) * 100);
            int to = ht * 60 + mt;

            int ch = date.Hour * 60 + date.Minute;
            // The first window whose end lies after the current minute decides: before its start
            // the time moves to that start, and inside it the time is kept.
            if (ch < to) {
                if (ch >= from) result = date;
                else result = new DateTime(date.Year, date.Month, date.Day, hf, mf, 0);
                return result;
            }
        }
        // Past every window, the time moves to 23:59 of the same day. It then moves forward by the
        // first window's start hours and minutes in Tools.hourSecs and Tools.minSecs, plus one
        // more minSecs. The original seconds are dropped.
        int h = Mathf.FloorToInt(daytimes_to_call[0].timeFrom);
        int m = Mathf.FloorToInt((daytimes_to_call[0].timeFrom - h) * 100);
        TimeSpan deltaDay = (new DateTime(date.Year, date.Month, date.Day, 23, 59, 0) - date);
        result = date.AddSeconds(deltaDay.TotalSeconds + h * Tools.hourSecs + m * Tools.minSecs + Tools.minSecs);
        return result;
    }


    private void Awake() {
        UTNotifications.Manager.Instance.Initialize(true);
        Clear();
    }

    /// <summary>
    /// number counts only scheduled entries, so entries due in 5 s, -3 s and 60 s get numbers 1 and
    /// 2.
    /// </summary>
    private void Push(List<NotificationData> list) {
        Clear();
        int number = 1;
        if (list != null && list.Count > 0) {
            foreach (var notificationData in list) {
                // Null entries and entries whose date is now or earlier are dropped.
                if (notificationData != null && notificationData.seconds > 0) {
                    Schedule(notificationData, number);
                    number++;
                }
            }
        }
    }

    private void Clear() {
        UTNotifications.Manager.Instance.CancelAllNotifications();
        UTNotifications.Manager.Instance.SetBadge(0);
    }

    private void Schedule(NotificationData notification, int number) {
        // seconds is read again here, so the delay is measured at scheduling time.
        UTNotifications.Manager.Instance.ScheduleNotification(notification.seconds, notification.title, notification.message, notification.id, null, null, number, null);
    }

    private List<NotificationData> DailyNotifications(int priority) {
        var notifications = new List<NotificationData>();
        // Each offset has its own fixed id: 201, 202 and 203.
        if (LEVELS.GetLastLevelIndex() >= 0) {
            var not3 = new NotificationData {
                title = RecordLocalization.getStringLoc("push-day3-title").getString(),
                message = RecordLocalization.getStringLoc("push-day3-message").getString(),
                date = CorrectTime(DateTime.Now.AddDays(3)),
                priority = priority,
                id = 201,
            };
            var not7 = new NotificationData {
                title = RecordLocalization.getStringLoc("push-day7-title").getString(),
                message = RecordLocalization.getStringLoc("push-day7-message").getString(),
                date = CorrectTime(DateTime.Now.AddDays(7)),
                priority = priority,
                id = 202,
            };
            var not14 = new NotificationData {
                title = RecordLocalization.getStringLoc("push-day14-title").getString(),
                message = RecordLocalization.getStringLoc("push-day14-message").getString(),
                date = CorrectTime(DateTime.Now.AddDays(14)),
                priority = priority,
                id = 203,
            };
            notifications.Add(not3);
            notifications.Add(not7);
            notifications.Add(not14);
        }
        return notifications;
    }

    private List<NotificationData> NextLevelNotification(int priority) {
        var notifications = new List<NotificationData>();
        int lastLevelIndex = LEVELS.GetLastLevelIndex();
        if (lastLevelIndex >= 0) {
            RecordLevel level = LEVELS.GetLevel(lastLevelIndex);
            if (level != null) {
                // Without a level title, the title is the localized task label plus the 1-based
                // level number, so index 4 shows 5.
                var not = new NotificationData {
                    title = (level.txt_title != null) ? level.txt_title.getString() : RecordLocalization.getStringLoc("Txt_task").getString() + " " + (lastLevelIndex + 1),
                    message = level.txt_intro.getString(),
                    date = CorrectTime(DateTime.Now.AddHours(12)),
                    priority = priority,
                    id = 100,
                };
                notifications.Add(not);
            }
        }
        return notifications;
    }

    private void PushNotifications() {
        var notifications = new List<NotificationData>();
        notifications.AddRange(NextLevelNotification(4));
        notifications.AddRange(DailyNotifications(1));
        Push(notifications);
    }

    void OnApplicationQuit() {
        PushNotifications();
    }
    /// <summary>
    /// Only a pause schedules; resuming only logs and leaves the scheduled notifications in place.
    /// </summary>
    void OnApplicationPause(bool isPausedNow) {
        if (isPausedNow) {
            Debug.Log("APPLICATION PAUSED");

            PushNotifications();
        } else {
            Debug.Log("APPLICATION RESUME AFTER PAUSED");
        }
    }

    private struct DayTime {
        public float timeFrom;
        public float timeTo;
    }
}
