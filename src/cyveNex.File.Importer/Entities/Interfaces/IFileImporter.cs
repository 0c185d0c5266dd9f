/*
 * Turns one file on disk into a Transaction of booking files.
 */
using System.IO;

namespace cyveNex.Entities.Interfaces
{
    public interface IFileImporter
    {
        Transaction ImportFile(FileInfo fileInfo);
    }
}
