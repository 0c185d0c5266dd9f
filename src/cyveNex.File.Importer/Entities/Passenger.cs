/*
 * One traveller in a booking file, with names, a PaxRef, and a PaxData object created on
 * construction.
 */
using System;

namespace cyveNex.Entities
{
    [Serializable]
    public class Passenger
    {
        public string PaxRef { get; set; }

        public PassengerData PaxData { get; set; } = new PassengerData();

        public string LastName { get; set; }

        public string FirstName { get; set; }
    }
}
