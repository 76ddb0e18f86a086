/*
 * News read state, where New, Read and the lowercase names alias the three base values.
 */
namespace IPClient.Interfaces
{
	public enum NewsStatus
	{
		Unseen,
		Seen,
		Deleted,
		New = Unseen, Read = Seen, seen = Seen, deleted = Deleted
	}
}
