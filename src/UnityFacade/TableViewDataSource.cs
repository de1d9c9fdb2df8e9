/*
 * Supplies a table view with its row count and each row's cell.
 */
namespace UnityFacade
{
	public interface TableViewDataSource
	{
		int numberOfCells(TableView tableView);
		ui.TableViewCell cellForRow(TableView tableView, int row);
	}
}
