using System.Collections.Generic;
using UnityEngine;

using UnityFacade;

/// <summary>
/// The engine view of a ui.TableView. Rows are stacked from the top by the delegate's heights on a
/// NewGUIDraggable that scrolls inside this view's clipped bounds. A row's cell comes from the data
/// source the first time the row comes into view and is kept for that row by the ui.TableView
/// wrapper until reloadData; cells are shown and hidden, with willDisplayCellAtIndex and
/// cellHidden, as their rows scroll in and out of view. The scroll value is how far the rows are
/// scrolled up, in points.
/// </summary>
public class TableViewImpl : ViewImpl, UnityFacade.TableView {
	const float ScrollBarWidth = 6;

	private TableViewDataSource dataSource;
	private TableViewDelegate tableDelegate;
	private NewGUIDraggable content;
	// rowTops[row] is the top of the row and the last entry the height of all rows.
	private List<float> rowTops = new List<float>() { 0 };
	private HashSet<int> shownRows = new HashSet<int>();
	private float shownScrollValue;
	private bool draggedSinceTouchDown;
	private ViewImpl scrollBar;
	private bool scrollBarDraggable;
	// Where in the scroll bar the touch that holds it went down; NaN when the bar is not held.
	private float scrollBarGrab = float.NaN;

	public override void InitializeView(string id, int tag, string type, UnityImpl unityImpl) {
		base.InitializeView(id, tag, type, unityImpl);
		GameObject contentObject = new GameObject("TableViewContent");
		contentObject.transform.parent = this.transform;
		content = contentObject.AddComponent<NewGUIDraggable>();
		content.SetParent(this.newGuiComponent);
		content.onDragged.Add(delegate { draggedSinceTouchDown = true; });
	}

	public override void Start() {
		base.Start();
		this.newGuiComponent.onTouchDown.Add(delegate { draggedSinceTouchDown = false; });
	}

	void Update() {
		if (!float.IsNaN(scrollBarGrab)) {
			float track = getHeight() - scrollBar.getHeight();
			float barTop = unityImpl.input.GetCurrentTouchPosition().y - scrollBarGrab - newGuiComponent.AbsolutePosition().y;
			if (track > 0) {
				scrollToValue(barTop / track * (rowTops[rowTops.Count - 1] - getHeight()));
			}
		}
		if (getScrollValue() != shownScrollValue) {
			ShowRowsInView();
		}
	}

	/// <summary>
	/// Subviews are the cells: they scroll with the rows. Only the scroll bar stays put.
	/// </summary>
	public override void addSubview(UnityFacade.View subview, bool _updateHierachy = true) {
		base.addSubview(subview, _updateHierachy);
		if (subview != null && (ViewImpl)subview.getImpl() != scrollBar) {
			((ViewImpl)subview.getImpl()).newGuiComponent.SetParent(content);
		}
	}

	public override void setSize(float w, float h) {
		base.setSize(w, h);
		content.size.x = w;
		ShowRowsInView();
	}

	public void setTableViewHandler(TableViewDataSource dataSource, TableViewDelegate _delegate) {
		this.dataSource = dataSource;
		this.tableDelegate = _delegate;
	}

	public void setDataSource(TableViewDataSource dataSource) {
		this.dataSource = dataSource;
	}

	public TableViewDataSource getDataSource() {
		return dataSource;
	}

	public void set_delegate(TableViewDelegate _delegate) {
		this.tableDelegate = _delegate;
	}

	public TableViewDelegate getDelegate() {
		return tableDelegate;
	}

	/// <summary>
	/// Hides the shown rows and drops every cell, asks the data source for the count and the
	/// delegate for each height (44 without a delegate), and shows the rows now in view, with cells
	/// from the data source again.
	/// </summary>
	public void reloadData() {
		foreach (int row in new List<int>(shownRows)) {
			ShowRow(row, false);
		}
		foreach (UnityFacade.View cell in Wrapper().cachedCells.Values) {
			cell.removeFromSuperview();
		}
		Wrapper().cachedCells.Clear();
		int count = dataSource != null ? dataSource.numberOfCells(this) : 0;
		rowTops = new List<float>() { 0 };
		for (int row = 0; row < count; row++) {
			rowTops.Add(rowTops[row] + (tableDelegate != null ? tableDelegate.getHeightForCellAtIndex(this, row) : 44));
		}
		content.size = new Vector2(getWidth(), rowTops[count]);
		scrollToValue(getScrollValue());
	}

	public float getScrollValue() {
		return -content.GetScrollOffset();
	}

	/// <summary>
	/// Scrolls so that the rows are scrolled up by value, kept between the top and the last row.
	/// </summary>
	public void scrollToValue(float value) {
		float end = Mathf.Max(0, rowTops[rowTops.Count - 1] - getHeight());
		content.SetScrollOffset(-Mathf.Clamp(value, 0, end));
		content.MarkAsModifiedThisFrame();
		ShowRowsInView();
	}

	public UnityFacade.View getCellAtRow(int row) {
		return Wrapper().HasCachedCell(row);
	}

	/// <summary>
	/// Cells are kept per row, so none is ever free to be reused: always null.
	/// </summary>
	public ui.TableViewCell getReuseableTableViewCell(string ident) {
		return null;
	}

	/// <summary>
	/// A bar along the right edge whose length and place show the part of the rows in view. A
	/// draggable bar held by a touch scrolls the rows as it moves.
	/// </summary>
	public void setScrollBars(bool visible, bool allowMouseToDragAndDropScrollBar) {
		if (scrollBar == null) {
			scrollBar = (ViewImpl)unityImpl.createView(ViewTypes.View, unityImpl.getValidViewId(viewId + "ScrollBar"), "ScrollBar", 0, null, null);
			addSubview(scrollBar, true);
			scrollBar.setColor(0.5f, 0.5f, 0.5f, 0.8f);
			scrollBar.newGuiComponent.onTouchDown.Add(delegate {
				if (scrollBarDraggable) {
					scrollBarGrab = unityImpl.input.GetCurrentTouchPosition().y - scrollBar.newGuiComponent.AbsolutePosition().y;
				}
			});
			scrollBar.newGuiComponent.onTouchRelease.Add(delegate { scrollBarGrab = float.NaN; });
			scrollBar.newGuiComponent.onTouchCancel.Add(delegate { scrollBarGrab = float.NaN; });
		}
		scrollBar.setVisible(visible);
		scrollBarDraggable = allowMouseToDragAndDropScrollBar;
		ShowRowsInView();
	}

	ui.TableView Wrapper() {
		return (ui.TableView)_getInterface();
	}

	void ShowRowsInView() {
		shownScrollValue = getScrollValue();
		float top = shownScrollValue, bottom = top + getHeight();
		for (int row = 0; row < rowTops.Count - 1; row++) {
			bool inView = rowTops[row] < bottom && rowTops[row + 1] > top;
			if (inView != shownRows.Contains(row)) {
				ShowRow(row, inView);
			}
		}
		if (scrollBar != null) {
			float height = getHeight(), rowsHeight = rowTops[rowTops.Count - 1];
			float barHeight = rowsHeight > height ? height * height / rowsHeight : height;
			scrollBar.setSize(ScrollBarWidth, barHeight);
			scrollBar.setPosition(getWidth() - ScrollBarWidth, rowsHeight > height ? top / (rowsHeight - height) * (height - barHeight) : 0);
		}
	}

	void ShowRow(int row, bool show) {
		UnityFacade.View cell = show ? CellForRow(row) : Wrapper().HasCachedCell(row);
		cell.setVisible(show);
		if (show) {
			shownRows.Add(row);
		} else {
			shownRows.Remove(row);
		}
		if (tableDelegate != null && show) {
			tableDelegate.willDisplayCellAtIndex(this, row);
		} else if (tableDelegate != null) {
			tableDelegate.cellHidden(this, row);
		}
	}

	/// <summary>
	/// The row's cell, from the data source the first time, placed over the row at the table's
	/// width. A tap that did not scroll selects it.
	/// </summary>
	UnityFacade.View CellForRow(int row) {
		UnityFacade.View cell = Wrapper().HasCachedCell(row);
		if (cell == null) {
			cell = dataSource.cellForRow(this, row);
			Wrapper()._cacheCell(cell, row);
			addSubview(cell, true);
			cell.AddClickAction(delegate {
				if (!draggedSinceTouchDown && tableDelegate != null) {
					tableDelegate.didSelectCellAtRow(this, row);
				}
			});
		}
		cell.setPosition(0, rowTops[row]);
		cell.setSize(getWidth(), rowTops[row + 1] - rowTops[row]);
		return cell;
	}
}
