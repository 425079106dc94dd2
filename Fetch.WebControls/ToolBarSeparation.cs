/*
 * An Image used as a toolbar separator. In OnPreRender it points ImageUrl at the application path
 * plus Src, whose default is "/images/split.gif", and writes CssClass into the class attribute. It
 * also registers the CssFile stylesheet. Its designer renders an img tag using a fixed path prefix
 * in place of the application path.
 */
using System;
using System.Web.UI; 
using System.Web.UI.WebControls; 
using System.ComponentModel; 
using System.ComponentModel.Design; 
using System.ComponentModel.Design.Serialization; 
using System.Web.UI.Design; 
using System.Drawing ; 
using Microsoft.Win32 ; 


namespace Fetch.WebControls
{
	[Designer(typeof(ToolBarSeparationDesigner), typeof(IDesigner))] 
	public class ToolBarSeparation :System.Web.UI.WebControls.Image
	{
		private string _src="/images/split.gif";
		private string _cssFile="/css/button.css";

        public string Src
        {
			get{ 
				  return _src ;
			}
			set 
			{
					_src=value;
			}
        }
		public string CssFile
		{
			get
			{
				return _cssFile;
			}
			set
			{
				_cssFile = value;
			}
		}

		/// <summary>
		/// Declared without override, so it hides WebControl.CssClass; OnPreRender writes it into
		/// the class attribute explicitly so the "imgText" default reaches the markup.
		/// </summary>
		public string CssClass 
		{ 
			get 
			{ 
				if ( base.CssClass != "" ) 
					return base.CssClass ; 
				return "imgText" ; 
			} 
			set 
			{ 
				base.CssClass = value ; 
			} 
		} 
	
		protected override void OnInit( EventArgs e ) 
		{
			base.OnInit(e); 
		}

		protected override void OnPreRender(EventArgs e) 
		{ 
			// With ApplicationPath "/app" and the default Src, this gives "/app/images/split.gif".
			this.ImageUrl = Page.Request.ApplicationPath +  Src;
			this.Attributes["class"] = this.CssClass;
			Fetch.Common.WebPowerTools.RegistCssFile(this.Page,this.CssFile);
			base.OnPreRender (e); 
		} 


	}
    public class ToolBarSeparationDesigner : ControlDesigner 
    { 
        public override String GetDesignTimeHtml() { 

            ToolBarSeparation tb = (ToolBarSeparation)Component; 
            // At design time there is no request, so the path uses a fixed prefix.
            return "<img class='"+tb.CssClass+"' style='"+tb.Style.Value+"' src='/Salary.Net"+tb.Src+"'>";
        } 
    }	
}
