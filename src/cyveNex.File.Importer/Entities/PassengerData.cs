/*
 * Holds a passenger's contact details: get-only lists, created empty, for email and three phone
 * kinds, plus single ECD contact and phone strings.
 */
using System;
using System.Collections.Generic;

namespace cyveNex.Entities
{
    [Serializable]
    public class PassengerData
    {
        public List<string> EmailAddress { get; } = new List<string>();

        public List<string> BusinessPhone { get; } = new List<string>();

        public List<string> MobilePhone { get; } = new List<string>();

        public List<string> HomePhone { get; } = new List<string>();

        public string ECDContact { get; set; }

        public string ECDPhone { get; set; }
    }
}
