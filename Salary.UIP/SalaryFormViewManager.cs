/*
 * Maps UIP navigation onto ASP.NET pages. Activating a node records a session moniker for the
 * task, resolves the node's view to a page path, and then transfers or redirects the current
 * request to it. Every page URL is built the same way: the task id is added as uip_taskid and the
 * node's own query string is appended after it. GetCommandUri builds that URL without navigating.
 * Incoming requests are matched back to views by their application-relative path, and open tasks
 * are read from the session monikers.
 */
using System;
using System.Web;
using Microsoft.ApplicationBlocks.UIProcess;
using System.Threading;
using System.Web.UI;

namespace Salary.UIP
{
    public class SalaryFormViewManager : IViewManager
    {

        public SalaryFormViewManager()
        { }

        //Creational Methods
        public void ActivateNode(string previousNode, System.Guid taskId, string navGraph, string node)
        {
            //store navigational information to session
            SessionMoniker sm = new SessionMoniker(navGraph, node, taskId);
            // The moniker is stored before any lookup, so it stays in session even if the view
            // turns out to be missing.
            sm.StoreInSession();

            //get view from settings
            NavigationGraphSettings ngSettings = UIPConfiguration.Config[navGraph].GetNavigationGraphSettings(navGraph);
            NodeSettings nodeSettings = ngSettings[node];
            ViewSettings viewSettings = UIPConfiguration.Config[navGraph].GetViewSettingsFromName(nodeSettings.View);

            if (viewSettings == null)
                throw new Exception("View节点" + nodeSettings.View + "不存在");
            //Navigate to form
            try
            {
                string view = viewSettings.Type;
                // preserve the originally defined query string
                if (view.IndexOf("aspx?") > 0)
                {
                    view += "&uip_taskid=" + taskId.ToString();
                }
                else
                {
                    view += "?uip_taskid=" + taskId.ToString();
                }

                //append query string
                if (nodeSettings.QueryString != string.Empty)
                    view += "&" + nodeSettings.QueryString;


                // Silent views are served with Server.Transfer, so the browser address does not
                // change. Server.Transfer and a Redirect with endResponse true end the response by
                // aborting the thread, and the catch below swallows that abort.
                if (viewSettings.Silence)
                {
                    // TrimEnd('/') keeps exactly one separator: ApplicationPath "/" gives
                    // "/Pay/Edit.aspx…", and "/app" gives "/app/Pay/Edit.aspx…".
                    HttpContext.Current.Server.Transfer(HttpContext.Current.Request.ApplicationPath.TrimEnd('/') + "/" + view);
                }
                else
                {
                    // do a redirect
                    if (previousNode == null)
                    {
                        // do a redirect and end the response
                        HttpContext.Current.Response.Redirect(HttpContext.Current.Request.ApplicationPath.TrimEnd('/') + "/" + view, true);
                    }
                    else
                    {
                        // do a redirect, end response on target page using 
                        // Server.Transfer(url) or Response.Redirect(url, false)
                        HttpContext.Current.Response.Redirect(HttpContext.Current.Request.ApplicationPath.TrimEnd('/') + "/" + view, false);
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // do nothing
            }
        }
        /// <summary>
        /// The task arguments are not used; activation is the same as in the three-argument
        /// overload.
        /// </summary>
        public void ActivateNode(string previousNode, string node, Navigator navigator, TaskArgumentsHolder args)
        {
            this.ActivateNode(previousNode, node, navigator);


        }
        public void ActivateNode(string previousNode, string node, Navigator navigator)
        {
            this.ActivateNode(previousNode, navigator.CurrentState.TaskId, navigator.Name, node);
        }
        public void StoreProperty(System.Guid taskId, string name, object value)
        {
            // do nothing
        }
        public bool IsRequestCurrentView(IView view, string stateViewName)
        {
            bool result = false;

            //get current view info
            ViewSettings viewSettings = UIPConfiguration.Config[view.Navigator.Name].GetViewSettingsFromName(stateViewName);
            if (viewSettings == null)
                throw new Exception("View节点" + stateViewName + "不存在");
            string currentView = viewSettings.Type;
            Page page = (Page)view;
            // AppRelativeCurrentExecutionFilePath starts with "~/", so Substring(2) turns
            // "~/Pay/Edit.aspx" into "Pay/Edit.aspx". That path is then compared
            // case-insensitively with the view's Type.
            string requestView = page.Request.AppRelativeCurrentExecutionFilePath.Substring(2);

            result = (string.Compare(requestView, currentView, true, System.Globalization.CultureInfo.InvariantCulture) == 0);

            return result;
        }
        public string GetViewNameForCurrentRequest(IView currentNode)
        {
            Page current = (Page)currentNode;
            string requestView = current.Request.AppRelativeCurrentExecutionFilePath.Substring(2);
            // Reverse lookup from page path to view name, using the same "~/"-stripped path.
            ViewSettings vs = Microsoft.ApplicationBlocks.UIProcess.UIPConfiguration.Config[currentNode.Navigator.Name].GetViewSettingsFromType(requestView);
            return vs.Name;
        }

        public System.Guid[] GetCurrentTasks()
        {
            // One task id per moniker found in session, in the order they are returned.
            SessionMoniker[] all = SessionMoniker.GetAllFromSession();
            System.Guid[] result = new System.Guid[all.Length];
            for (int i = 0; i < all.Length; i++)
            {
                result[i] = all[i].TaskId;
            }
            return result;
        }
        /// <summary>
        /// This manager keeps no active view or node count, so these methods report null and zero.
        /// </summary>
        public IView GetActiveView()
        {
            return null;
        }
        public int GetActiveNodeCount()
        {
            return 0;
        }
        public string GetCommandUri(string previousNode, string node, Microsoft.ApplicationBlocks.UIProcess.Navigator navigator, TaskArgumentsHolder args)
        {
            return this.GetCommandUri(previousNode, node, navigator);
        }
        public string GetCommandUri(string previousNode, string node, Navigator navigator)
        {
            return this.GetCommandUri(previousNode, navigator.CurrentState.TaskId, navigator.Name, node);

        }
        /// <summary>
        /// Does the same session step and URL construction as ActivateNode, but returns the
        /// application-rooted path instead of navigating, so no thread abort can arise here.
        /// </summary>
        public string GetCommandUri(string previousNode, System.Guid taskId, string navGraph, string node) 
        {
             //store navigational information to session
            SessionMoniker sm = new SessionMoniker(navGraph, node, taskId);
            sm.StoreInSession();

            //get view from settings
            NavigationGraphSettings ngSettings = UIPConfiguration.Config[navGraph].GetNavigationGraphSettings(navGraph);
            NodeSettings nodeSettings = ngSettings[node];
            ViewSettings viewSettings = UIPConfiguration.Config[navGraph].GetViewSettingsFromName(nodeSettings.View);

            if (viewSettings == null)
                throw new Exception("View节点" + nodeSettings.View + "不存在");
                string view = viewSettings.Type;
                // preserve the originally defined query string
                if (view.IndexOf("aspx?") > 0)
                {
                    view += "&uip_taskid=" + taskId.ToString();
                }
                else
                {
                    view += "?uip_taskid=" + taskId.ToString();
                }

                //append query string
                if (nodeSettings.QueryString != string.Empty)
                    view += "&" + nodeSettings.QueryString;
                return HttpContext.Current.Request.ApplicationPath.TrimEnd('/') + "/" + view;
        }
    }
}
