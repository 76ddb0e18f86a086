/*
 * Describes one escaped-call entry with its camera, time, media and view state.
 */
using System;

namespace IPClient.Interfaces
{
	public interface IEscapedCall
	{
		int ID { get; }

		string Camera { get; }

		DateTime Date { get; }

		string Info { get; }

		string CameraName { get; }

		bool HasMedia { get; }

		EscapedCallMediaType MediaType { get; }

		/// <summary>
		/// This is the only setter, so view status can change after creation.
		/// </summary>
		EscapedCallState State { get; set; }

		string PreviewImagePath { get; }

		string MediaPath { get; }

		string AcceptedBy { get; }
	}
}
