/*
 * Sends feedback for an account, or feedback in demo mode.
 */
using System.Threading.Tasks;

namespace quadaRa.Core.Services
{
    public interface IFeedbackService
    {
        Task SendFeedback(Api.IAccount account);
        Task SendDemoFeedback();
    }
}
