/*
 * Wraps a facade table view and keeps a per-row cache of cell views. initWithFrame creates the
 * facade view and passes this wrapper to it through _setInterface, then sizes, positions and clips
 * it. The delegate, dataSource and reloadData members cast the internal view to the facade
 * TableView, so initWithFrame must run first.
 */
using System;
using UnityEngine;
using UIData;
using System.Collections.Generic;
using UnityFacade;

namespace ui
{
	public class TableView : View
	{				
		public Dictionary<int,UnityFacade.View> cachedCells = new Dictionary<int,UnityFacade.View>();
		
		public TableView() : base ()
		{
						
		}	
		
		public static TableView alloc(Dictionary<string,UIData.UIProperty> properties = null)
		{		
			return new TableView(){ properties=properties };
		}
		
		/// <summary>
		/// Returns the cell cached for row, or null when there is none.
		/// </summary>
		public UnityFacade.View HasCachedCell(int row)
		{
			if(cachedCells.ContainsKey(row)){
				return cachedCells[row];
			} else {
				return null;
			}
		}
		
		public override View initWithFrame(Frame _frame)
		{			
			try 
			{
				_internalView = Unity.createView(UnityFacade.ViewTypes.TableView, Unity.getValidViewId("tv"), getValidViewName("TableView"), 0, null , null);
				_internalView._setInterface(this); 				
				_internalView.setSize(_frame.size.width,_frame.size.height);
				_internalView.setPosition(_frame.origin.x,_frame.origin.y);
				_internalView.setClipsChildren(true);				
				return this;
			} 
			catch (Exception e) 
			{
				Debug.LogError ("Exception : " + e.ToString ());
			}
			return this;			
		}		
		
		/// <summary>
		/// The first cell cached for a row wins. A later cell for the same row is ignored, which
		/// also keeps Add from throwing on a duplicate key.
		/// </summary>
		public void _cacheCell(UnityFacade.View cell, int row){
			if(cachedCells.ContainsKey(row))
			{return;}
			cachedCells.Add(row,cell);
		}
		
		public UnityFacade.TableViewDelegate _delegate { get{ return (_internalView as UnityFacade.TableView).getDelegate(); } set{ (_internalView as UnityFacade.TableView).set_delegate( value ); } }
		public UnityFacade.TableViewDataSource dataSource { get{ return (_internalView as UnityFacade.TableView).getDataSource(); } set{ (_internalView as UnityFacade.TableView).setDataSource( value ); }}
		public void reloadData() { (_internalView as UnityFacade.TableView).reloadData(); }
		
	}
}
