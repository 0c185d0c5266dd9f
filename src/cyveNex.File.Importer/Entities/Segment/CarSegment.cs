using System;

namespace cyveNex.Entities
{
    /// <summary>
    /// Passengers here are an int PaxNbr, unlike the string PaxRef on Segment and Passenger.
    /// </summary>
    [Serializable]
    public class CarSegment
    {
        /// <summary>
        /// Passenger sequence number. 
        /// </summary>
        public int PaxNbr { get; set; }

        /// <summary>
        /// Number of cars rentered.
        /// </summary>
        public int NbrCars { get; set; }

        /// <summary>
        /// Rental car company vendor code (e.g., CL = Alamo).
        /// </summary>
        public string CarCode { get; set; }

        /// <summary>
        /// Rental car code (e.g., ECAR = specific Alamo type of car).
        /// </summary>
        public string CarType { get; set; }

        /// <summary>
        /// Rental car confirmation number.
        /// </summary>
        public string ConfirmNbr { get; set; }
    }
}
