/*
 * Shows a login dialog as a one-row table whose single cell is loaded from a XIB on first request
 * and then cached. Every table callback goes through cellForRow, so showing, hiding and measuring
 * the row all act on that one cached view. The login button is wired only when that view is first
 * loaded, so the click action is added once.
 */
using ui;
using CommonCode;
using UnityFacade;
using UnityEngine;

/// <summary>
/// Outlet holder for the dialog content loaded from FBAuthDialogContent.xib.
/// </summary>
public class FBAuthDialogContent : TableViewCell
{
    public Label name;
    public Label desc;
    public Label progress;
    public ImageView background;
    public ImageView icon;
    public Button loginButton;

    public FBAuthDialogContent() : base()
    {
    }

    public static FBAuthDialogContent alloc()
    {
        return new FBAuthDialogContent();
    }

}

public class FBAuthDialog : ViewController, TableViewDelegate, TableViewDataSource
{
    ui.TableView tableView;
    public ImageView headerBackground;
    public ImageView viewBackground;
    public Label headerTitle;
    public Button headerCloseButton;
    public ImageView dialogBackground;
    public CommonCode.AutoresizingView autoresizingView;
    public Button closeButton;
    public ui.View topHeader;
    public ui.View container;
    public ui.View containerForAll;
    private UnityFacade.View content;

    public FBAuthDialog()
    {
    }

    public override void viewDidLoad()
    { 
        base.viewDidLoad();
        
        if (tableView != null)
        {
            tableView.reloadData();         
        }
    }

    public void willDisplayCellAtIndex(UnityFacade.TableView tableView, int row)
    {
        cellForRow(tableView, row).setVisible(true);
    }

    public void cellHidden(UnityFacade.TableView tableView, int row)
    {
        cellForRow(tableView, row).setVisible(false);
    }

    public int getHeightForCellAtIndex(UnityFacade.TableView tableView, int row)
    {
        UnityFacade.View cell = cellForRow(tableView, row);
        // Row height is the cached view's own height, truncated to an int.
        return (int)cell.getHeight();
    }

    public int numberOfCells(UnityFacade.TableView tableView)
    {
        return 1;
    }

    public void didSelectCellAtRow(UnityFacade.TableView tableView, int row)
    {
    }

    public TableViewCell cellForRow(UnityFacade.TableView tableView, int row)
    {
        // The first view in the XIB must be an FBAuthDialogContent, otherwise the cast below
        // throws.
        if (content == null)
        {
            UnityFacade.View[] views = UISystem.loadXIB("FBAuthDialogContent.xib", null);
            content = views[0];

            if (((FBAuthDialogContent) content).loginButton != null)
            {
                ((FBAuthDialogContent) content).loginButton.AddClickAction(onLoginClicked);
            }
        }
        return (ui.TableViewCell)content;

    }

    /// <summary>
    /// Logs the click and does nothing else.
    /// </summary>
    public void onLoginClicked()
    {
        Debug.Log("Login button clicked");
    }
}
