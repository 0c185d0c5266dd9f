/*
 * Plugin hook that receives a whole transaction and free-form data, with no booking file.
 */
namespace cyveNex.Entities.Interfaces
{
    public interface ITransactionPlugin : IPlugin
    {
        void Process(Transaction transaction, object data);
    }
}
