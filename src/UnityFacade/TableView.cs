/*
 * Scrollable table built on Shape and View. A TableViewDataSource supplies row count and cells,
 * and a TableViewDelegate handles heights, display, hiding and selection.
 */
namespace UnityFacade
{
	public interface TableView : Shape, View
	{
		void setTableViewHandler(TableViewDataSource dataSource, TableViewDelegate _delegate);
		
		void reloadData();
		
		float getScrollValue();
		
		void scrollToValue(float value);
		
		View getCellAtRow(int row);
		
		void setScrollBars(bool visible, bool allowMouseToDragAndDropScrollBar);
		
		void setDataSource(TableViewDataSource dataSource);
		TableViewDataSource getDataSource();
		
		void set_delegate(TableViewDelegate _delegate);
		TableViewDelegate getDelegate();
		
		/// <summary>
		/// Cells are looked up for reuse by a string identifier.
		/// </summary>
		ui.TableViewCell getReuseableTableViewCell(string ident);
	}
}
