/*
 * Plugin hook called with a transaction, booking file, one segment and free-form data.
 */
namespace cyveNex.Entities.Interfaces
{
    public interface ISegmentPlugin : IPlugin
    {
        void Process(Transaction transaction, BookingFile bookingFile, Segment segment, object data);
    }
}
