/*
 * Carries a request for more rows as an event payload: where to start, which direction, an
 * optional date and a row cap, each publicly settable.
 */
using System;

using static PagedDataHandler.PagedDataConstants;

namespace PagedDataHandler
{
	public class NeedDataEventArgs : EventArgs
	{
		public DateTime? CheckDate { get; set; }
		public Direction Direction { get; set; }
		public Int32 MaxRows { get; set; }
		public String StartFrom { get; set; }

		public NeedDataEventArgs(String startFrom, Direction direction, DateTime? checkDate, Int32 maxRows)
		{
			CheckDate = checkDate;
			Direction = direction;
			MaxRows = maxRows;
			StartFrom = startFrom;
		}
	}
}
