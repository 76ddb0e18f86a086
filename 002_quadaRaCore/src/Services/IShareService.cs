/*
 * Declares sharing text through a Xamarin.Essentials ShareTextRequest, returning a task to await.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace quadaRa.Core.Services
{
    public interface IShareService
    {
        Task Share(ShareTextRequest shareTextRequest);
    }
}
