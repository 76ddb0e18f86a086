/*
 * Read-only name and address pair that describes one doorstation.
 */
using System;
namespace IPClient.Interfaces
{
    public interface IDoorstationData
    {
        String Name { get; }
        String Address { get; }
    }
}
