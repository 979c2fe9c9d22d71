/*
 * Event data that carries only a segment identifier string to handlers.
 */
using System;


namespace IPTranslator
{
	public class SegmentEventArgs : EventArgs
	{
		public string SegId { get; }

		public SegmentEventArgs(string segId)
		{
			this.SegId = segId;
		}
	}
}
