/*
 * Holds one local notification's content and due date. seconds is the whole seconds from now until
 * date, truncated toward zero and negative once the date has passed.
 */
using System;

public class NotificationData {
    public int id;
    public int priority;
    public DateTime date;
    public string title;
    public string message;

    public int seconds {
        get { return (int)(date - DateTime.Now).TotalSeconds; }
    }

    public string ToString() {
        return "{id=" + id.ToString() + ", priority=" + priority.ToString() + ", date=" + date.ToString() + ", title=" + title + ", message=" + message + "}";
    }
}
