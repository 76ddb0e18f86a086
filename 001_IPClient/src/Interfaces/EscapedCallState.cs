/*
 * Flags enum for an escaped call's view state, where Seen is an alias of Viewed.
 */
using System;

namespace IPClient.Interfaces
{
	[Flags]
	public enum EscapedCallState
	{
		Unseen = 1,
		Viewed = 2,
		Seen = Viewed
	}
}
