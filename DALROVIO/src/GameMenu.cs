/*
 * Declares contracts for objects that supply menu items and for stacked menu layers that respond
 * to unit selection.
 */
using System.Collections.Generic;

namespace DALROVIO
{
	public interface MenuSource
	{
		List<MenuItem> GetMenuItems();
	}
	
	public interface MenuLayer
	{
		/// <summary>
		/// isActiveLayer lets a layer tell whether it is the one currently receiving input.
		/// </summary>
		void SelectionUpdated(List<GameUnit> units, bool isActiveLayer);
		void OnMenuPoppedOff();
		MenuItem CurrentItem{get; set;}
		List<MenuItem> Items{get;}
	}
}
