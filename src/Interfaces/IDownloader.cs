/*
 * Platform service contract for downloading a file from a URL and reporting success as a bool.
 */
using System.Threading.Tasks;

namespace DorraTra.Interfaces
{
    public interface IDownloader
    {
        Task<bool> DownloadFile(string url);
    }
}
