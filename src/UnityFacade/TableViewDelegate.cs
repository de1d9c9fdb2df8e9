/*
 * Receives a table view's per-row events for display, hiding and selection, and supplies each
 * row's height.
 */
namespace UnityFacade
{
	public interface TableViewDelegate
	{
		void willDisplayCellAtIndex(TableView tableView, int row);
		void cellHidden(TableView tableView, int row);
		int getHeightForCellAtIndex(TableView tableView, int row);
		void didSelectCellAtRow(TableView tableView, int row);
	}
}
