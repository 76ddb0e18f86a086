namespace quadaRa.Core.Services.Permissions
{
    /// <summary>
    /// Checks and requests the microphone permission needed to talk in a call.
    /// </summary>
    public interface IMicrophonePermission : IPermission
    {
    }
}
