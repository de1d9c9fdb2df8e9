/*
 * Presents the achievement list as a table, acting as both delegate and data source and taking the
 * row count and each row's record from the AchievementSystem given to the constructor. For every
 * row it loads a cell from a XIB, clears the label colors, and copies in the name, icon,
 * background, a description chosen by completion and a percent figure. It then returns the cell
 * hidden.
 */
using ui;
using CommonCode;
using UnityEngine;
using UnityFacade;

public class AchievementOverview : ViewController, TableViewDelegate, TableViewDataSource
{
	private ui.TableView tableView;
	public ImageView headerBackground;
	public ImageView viewBackground;
	public Label headerTitle;
	public Button headerCloseButton;
	public ImageView dialogBackground;
    public AutoresizingView autoresizingView;
	AchievementSystem achievementSystem;

	public AchievementOverview (AchievementSystem achievementSystem)
	{
		this.achievementSystem = achievementSystem;
	}

	public override void viewDidLoad ()
	{
		base.viewDidLoad ();

		if (tableView != null) {
			tableView.reloadData ();			
		}
	}

	public void willDisplayCellAtIndex(UnityFacade.TableView tableView, int row)
    {
    }
    
    public void cellHidden(UnityFacade.TableView tableView, int row)
    {
    }
    
    public int getHeightForCellAtIndex(UnityFacade.TableView tableView, int row)
    {
        // Every row gets the same fixed height, and no cell is measured.
        return 60;
    }
    
    public int numberOfCells(UnityFacade.TableView tableView)
    {
        return achievementSystem.getTotalNumberOfAchievements();
    }
    
    public void didSelectCellAtRow(UnityFacade.TableView tableView, int row)
    {
    }
    
    /// <summary>
    /// Rows are expected in 0 to numberOfCells minus one, the range getDataForAchievementByIndex
    /// resolves. Each call loads a new cell from the XIB.
    /// </summary>
    public TableViewCell cellForRow(UnityFacade.TableView tableView, int row)
    {
        tableView.getReuseableTableViewCell(string.Empty);

        UnityFacade.View[] views = UISystem.loadXIB("AchievementOverviewCell.xib", null);
        AchievementOverviewCell cell = views[0] as AchievementOverviewCell;
        cell.desc.setColor(0, 0, 0, 0);
        cell.name.setColor(0, 0, 0, 0);
        cell.progress.setColor(0, 0, 0, 0);

        AchievementData data = achievementSystem.getDataForAchievementByIndex(row);
        FillCellWithData(ref cell, ref data);

        cell.setVisible(false);

        return cell;
    }

    void FillCellWithData(ref AchievementOverviewCell cell, ref AchievementData data)
    {
        if (data.background != null)
        {
            cell.background.setBackgroundImage(data.background);    
        }
        
        cell.name.setText(data.name);
        cell.icon.setBackgroundImage(data.icon);

        // progress not complete or complete and hide desc
        bool completed = data.percentComplete >= 100;
        // A figure of 100 or more counts as done, so 50 shows pre_desc and 100 shows post_desc.
        string desc = completed ? data.post_desc : data.pre_desc;

        // A null or empty description hides the description label's implementation view.
        if (desc == null || desc.Length == 0)
        {
            cell.desc.getImpl().setVisible(false);
        }

        cell.desc.setText(desc);
        // G7 prints the float without trailing zeros, so 5 becomes "5%" and 50.5 becomes "50.5%".
        cell.progress.setText(data.percentComplete.ToString("G7") + "%");
        cell.progress.setTextAlignment("right");
        cell.setColor(0, 0, 0, 0);
    }
}
