/*
 * Platform service contract for scanning a QR code and returning its text asynchronously.
 */
using System.Threading.Tasks;

namespace DorraTra.Interfaces
{
    public interface IQrScanningService
    {
        Task<string> ScanAsync();
    }
}
