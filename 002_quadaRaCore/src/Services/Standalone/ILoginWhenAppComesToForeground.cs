namespace quadaRa.Core.Services.Standalone
{
    /// <summary>
    /// Keeps the active accounts logged in. Started once, with the standalone services.
    /// </summary>
    public interface ILoginWhenAppComesToForeground
    {
    }
}
