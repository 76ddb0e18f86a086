/*
 * Declares opening a given URI, returning a task for the caller to await.
 */
using System;
using System.Threading.Tasks;

namespace quadaRa.Core.Services
{
    public interface IUriService
    {
        Task Open(Uri uri);
    }
}
