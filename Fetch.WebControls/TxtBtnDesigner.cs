/*
 * Gives TextButton a design-time span carrying its width, height, resolved CssClass and unencoded
 * text.
 */
using System; 
using System.ComponentModel; 
using System.Web.UI; 
using System.Web.UI.Design; 
using System.Web.UI.WebControls; 
using Microsoft.Win32; 

namespace Fetch.WebControls
{ 
	public class TxtBtnDesigner : ControlDesigner 
	{ 
		public override String GetDesignTimeHtml() 
		{ 
			TextButton c=(TextButton)Component;
			return "<span style='width:"+c.Width+";height:"+c.Height+"' class='" + c.CssClass +"'>"+c.Text+"</SPAN>";
		}
	}	 
}
