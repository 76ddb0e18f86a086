/*
 * Asynchronously places text on the system clipboard.
 */
using System.Threading.Tasks;

namespace quadaRa.Core.Services
{
    public interface IClipboardService
    {
        Task SetText(string text);
    }
}
