/*
 * Reads queue connection settings from the queue section when it exists.
 */
using System;

namespace cyveNex.Settings {
    public class Queue {
        public bool Enabled { get; set; } = true;
        public string Url { get; set; }
        public string User { get; set; }
        public string Pwd { get; set; }

        public Queue() {
            try {
                // Without a queue section, Enabled stays true and Url, User and Pwd stay null.
                // With one, missing keys give empty strings and Enabled defaults to true.
                if ((ApplicationConfiguration.ConfigParser["queue"]) == null) {
                    return;
                }
                Url = ApplicationConfiguration.ConfigParser.GetValue("queue", "Url", string.Empty).Trim();
                User = ApplicationConfiguration.ConfigParser.GetValue("queue", "User", string.Empty).Trim();
                Pwd = ApplicationConfiguration.ConfigParser.GetValue("queue", "Pwd", string.Empty).Trim();
                Enabled = ApplicationConfiguration.ConfigParser.GetValue("queue", "Enabled", true);
            } catch (Exception e) {
                // Errors are rethrown with a queue-specific prefix.
                throw new Exception("Error reading the Queue Settings: " + e.Message);
            } 
        }
    }
}
