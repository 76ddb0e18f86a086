/*
 * Lifecycle for background support: Init and Deinit, plus toggling background execution.
 */
namespace quadaRa.Core.Services
{
    public interface IBackgroundService
    {
        void Init();
        void Deinit();

        void ActivateBackgroundExecution();
        void DeactivateBackgroundExecution();
    }
}
