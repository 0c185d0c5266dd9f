/*
 * Plugin hook run with a transaction, one booking file and free-form data.
 */
namespace cyveNex.Entities.Interfaces
{
    public interface IBookingFilePlugin : IPlugin
    {
        void Process(Transaction transaction, BookingFile bf, object data);
    }
}
