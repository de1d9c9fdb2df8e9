/*
 * Shows a shop screen by building a full-screen white window once and a ShopViewController loaded
 * from "Shop.xib" on demand. The window is kept in the static rootWindow and the controller in the
 * static shopViewController. showShop uses these fields to tell whether to create anything. The
 * controller's close handler hides the window and drops its view, then clears shopViewController,
 * so the next showShop reuses the window but builds a new controller. The controller is its own
 * table delegate and data source, reporting 35 rows of height 44 and building a blank cell for
 * each row.
 */
using System;

using UnityFacade;
using UnityEngine;

using UIData;

namespace CommonCode {
    /// <summary>
    /// Static entry point only; the private constructor keeps it from being instantiated.
    /// </summary>
    public class ShopSystem {
        public static ShopViewController shopViewController;

        private ShopSystem() {
        }

		/// <summary>
		/// Built on the first showShop and never cleared by OnCloseButtonClicked, which only hides
		/// it, so later calls reuse this same window.
		/// </summary>
		public  static ui.Window rootWindow = null;
        public static void showShop() {
            if (rootWindow == null) {
                rootWindow = ui.Window.alloc(null);

				// With landscape false, the frame takes Screen.w as width and Screen.h as height;
				// the other branch swaps them.
				bool landscape = false;
				ui.Frame windowFrame;
				
				if (landscape) {
					windowFrame = ui.Frame.make(0, 0, ui.Screen.h, ui.Screen.w);
				}else {
					windowFrame = ui.Frame.make(0, 0, ui.Screen.w, ui.Screen.h);			
				}
								
				rootWindow.initWithFrame (windowFrame);
				rootWindow.setClipsChildren (true);
				rootWindow.makeKeyAndVisible ();
				rootWindow.backgroundColor = ui.Color.whiteColor();
                
            }
			
			
			// A call while a shop is still open only logs an error and leaves the existing
			// controller and window as they are.
			if (shopViewController == null) {
	            shopViewController = new ShopViewController();
	            shopViewController.initWithNibName("Shop.xib", null);

	            // topHeader is set only by the nib load above; if the nib does not connect it,
	            // this line throws NullReferenceException.
	            shopViewController.topHeader.setColor(0, 1, 1, 1);

	            // A null view is only logged, and addSubview still runs with it.
	            if (shopViewController.view == null) {
	                Debug.LogError("Error, viewcontroller view was null");
	            }
	            // setVisible(true) here is what shows the window again after an earlier close hid
	            // it.
	            rootWindow.addSubview(shopViewController.view, true);
	            rootWindow.setVisible(true);

	            shopViewController.closeButton.AddClickAction(shopViewController.OnCloseButtonClicked);
			}else {
				Debug.LogError ("AchievementView allready created ");
			}
        }
    }

    public class ShopViewController : ui.ViewController,UnityFacade.TableViewDelegate,UnityFacade.TableViewDataSource {
        ui.TableView tableView;

        Checkbox bottomBarBtn1;
        Checkbox bottomBarBtn2;
        Checkbox bottomBarBtn3;
        Checkbox bottomBarBtn4;
        public ui.View topHeader;
        public ui.Label topHeaderCaption;
        public ui.View headerBackground;
        public ui.View container;
        public ui.View containerForAll;
        public ui.ActivityIndicatorView indicator;
        public ui.Button closeButton;
		
		
		public ShopViewController(){
		}

        public override void viewDidLoad() {
            base.viewDidLoad();
            Debug.Log("DefaultController::viewDidLoad");
            if (tableView != null) {
                tableView.reloadData();
            }
            
        }

        public override void viewDidUnload() {
            base.viewDidUnload();
            tableView = null;
        }

        public override void viewWillAppear() {
            base.viewWillAppear();
        }

        public override void viewDidAppear() {
            base.viewDidAppear();               
        }

        public override void viewWillDisappear() {
            base.viewWillDisappear();
        }

        public override void viewDidDisappear() {
            base.viewDidDisappear();
        }

        #region UITableViewDelegate

        public void willDisplayCellAtIndex(TableView tableView, int row) {
        }

        public void cellHidden(TableView tableView, int row) {

           
        }

        /// <summary>
        /// Matches the 44-unit height of each cell built in cellForRow.
        /// </summary>
        public int getHeightForCellAtIndex(TableView tableView, int row) {
            return 44;
        }


        #endregion

        #region UITableViewDataSource

        public int numberOfCells(TableView tableView) {
            Debug.Log("DefaultController::numberOfCells");
            return 35;
        }

        public void didSelectCellAtRow(TableView tableView, int row) {
        }

        public ui.TableViewCell cellForRow(TableView tableView, int row) {            
            // Each call creates a new cell, and nothing is reused between rows.
            ui.TableViewCell cellView = (ui.TableViewCell)ui.TableViewCell.alloc(null).initWithFrame(ui.Frame.make(0, 0, 300, 44));
            cellView.setSize(300, 44);
            // An exception from setVisible or setPosition is logged, and the cell is still
            // returned.
            try {
                cellView.setVisible(true);
                cellView.setPosition(0, 0);
            } catch (Exception ex) {
                Debug.Log(ex.ToString());
            }

            return cellView;
        }
        
        #endregion

        /// <summary>
        /// Stops the indicator and takes the shop and its window off the screen; the next showShop
        /// builds the shop again.
        /// </summary>
        public void OnCloseButtonClicked(){
            // indicator must have been connected by the nib, or this throws before the window is
            // hidden. shopViewController is cleared last, so showShop's null check passes next
            // time.
            indicator.stopAnimating();
            ShopSystem.rootWindow.setVisible(false);
            view.removeFromSuperview(true);
            ShopSystem.shopViewController = null;
        }
    }
}
