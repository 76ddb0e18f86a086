/*
 * Declares an incoming call, identified by its id, that can be accepted or ignored.
 */
namespace quadaRa.Core.Services.Call
{
    public interface ICall
    {
        public string CallId { get; }
        public void Accept();
        public void Ignore();
    }
}
