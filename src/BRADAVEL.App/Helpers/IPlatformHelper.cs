/*
 * Contract for device-level work: closing the app, writing byte arrays to named files with a
 * string result, and resizing image streams.
 */
using System.IO;
using System.Threading.Tasks;

namespace BRADAVEL.App.Helpers
{
    public interface IPlatformHelper
    {
        void CloseApp();

        Task<string> GetExportFile(string fileName, byte[] compressedData);

        Task<string> SaveDocumentFile(string fileName, byte[] data);

        Task<byte[]> ResizeImage(Stream imageData, float width, float height);
    }
}
