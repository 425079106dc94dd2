/*
 * Opens a modeless dialog at an application-relative URL each time the page loads. It registers a
 * startup script plus an empty hidden field named from the client ID, and the dialog's result
 * comes back through that field. Url lives in view state, so it survives postbacks. ReturnValue
 * reads the posted field on the next request, and the script and field are registered again in
 * every OnPreRender.
 */
namespace Fetch.WebControls
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Data.OleDb;
	using System.Text;

	/// <summary>
	/// Server control to create result from a modeless dialog (no modal dialog!).
	/// </summary>
	public class ModelessDialog : Control
	{
		public string Url
		{
			get
			{
				// The view state key is UniqueID plus "URL"; an unset value reads as an empty
				// string.
				object o = ViewState[this.UniqueID+"URL"];
				if (o!= null)
					return (string) o;
				return "";
			}
			set
			{
				ViewState[this.UniqueID+"URL"] = value;
			}
		}
	
		protected override void OnPreRender(EventArgs e)
		{
			this.Page.RegisterHiddenField( this.ClientID +"_ReturnValue","");
			this.Page.RegisterStartupScript(this.ClientID+"_open","<script>" + this.ClientScript()+"</script>");
			base.OnPreRender(e);

		}

		public string ReturnValue
		{
			get
			{
				// Only a postback that carries the hidden field yields a value; otherwise this
				// returns "".
				string ret = Page.Request.Form[this.ClientID+"_ReturnValue"];
				if (ret != null)
					return ret;
				return "";

			}
		}
		private  string ClientScript()
		{

			StringBuilder sb = new StringBuilder();
			sb.Append("var ret=window.showModelessDialog(\"");
			// The random rnd parameter gives each rendering a distinct URL.
			int rndId = new Random().Next();
			string url;
			// A Url holding ".aspx?" after position 0 already has a query, so parameters join with
			// "&". For example "/a.aspx?id=1" becomes ApplicationPath +
			// "/a.aspx?id=1&notmastered=yes&rnd=42", while "/a.aspx" gets
			// "?notmastered=yes&rnd=42".
			if(Url.IndexOf(".aspx?") > 0)
			{
				url = Page.Request.ApplicationPath +  Url + "&notmastered=yes&rnd="+rndId.ToString() ;
			}
			else
			{
				url = Page.Request.ApplicationPath +  Url + "?notmastered=yes&rnd="+rndId.ToString();
			}
			
			sb.Append(url);
			// Closes the call with an empty argument and a feature string that turns off the
			// status bar, scrolling and help.
			sb.Append("\",\"\",\"status:no;scroll=no;help=no;edge=sunken;\");");

			return sb.ToString();
		}
	}
}
