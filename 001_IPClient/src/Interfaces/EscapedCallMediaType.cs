/*
 * Enumerates the media kind of an escaped call, as read through IEscapedCall.MediaType.
 */
namespace IPClient.Interfaces
{
	public enum EscapedCallMediaType
	{
		Audio,
		Video,
		None,
		NotAvailable
	}
}
