/*
 * Plugin hook with the same call shape as IBookingFilePlugin, typed separately.
 */
namespace cyveNex.Entities.Interfaces
{
    public interface IPassengerFilePlugin : IPlugin
    {
        void Process(Transaction transaction, BookingFile bf, object data);
    }
}
