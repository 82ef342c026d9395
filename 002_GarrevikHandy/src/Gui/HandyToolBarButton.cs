/*
 * A toolbar button that also carries a string ID set and read by callers.
 */
using System;
using System.Windows.Forms;

namespace Garrevik.Handy.Gui {
	public class HandyToolBarButton : ToolBarButton {
		public HandyToolBarButton() {
		}
		
		private String id;

		public String ID{
			 get {
				return id;
			 }

			 set {
				id = value;
			 }
		} 
	}//end of the class
}
