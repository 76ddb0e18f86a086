/*
 * Read-only camera identity with an ID, a name and a typed equality check.
 */
namespace IPClient.Interfaces
{
    public interface ICameraData
    {
        string ID { get; }
        string Name { get; }

        bool Equals(ICameraData other);
    }
}
