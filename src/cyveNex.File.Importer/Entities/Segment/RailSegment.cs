using System;

namespace cyveNex.Entities
{
    /// <summary>
    /// Reference is text, so sequences compare as strings: "10" sorts before "2".
    /// </summary>
    [Serializable]
    public class RailSegment
    {
        /// <summary>
        /// This rail segment's relative sequence within this file
        /// </summary>
        public string Reference { get; set; }

        /// <summary>
        /// Train direction
        /// </summary>
        public string Direction { get; set; }

        /// <summary>
        /// Train mode (Acella, Aerotrain, LRT, Subway, Local etc)
        /// </summary>
        public string Mode { get; set; }

        /// <summary>
        /// Service class of car in which passenger is riding.
        /// </summary>
        public string ClassOfService { get; set; }
    }
}
