/*
 * Drives a salary UIP task from page code. Navigation requests are checked against the current
 * node's configured targets, and three reserved target names end the task instead of moving to
 * another view. Every task-ending path follows the same order: the session moniker for the task id
 * is removed, a SalaryTask is loaded by that id and its status is changed if a record exists, and
 * then the base controller's own suspend or complete runs. The suspend and complete paths also
 * turn the graph's EndView into a page URL that the caller can redirect to.
 */
using System;
using Microsoft.ApplicationBlocks.UIProcess;
using System.Configuration;

namespace Salary.UIP
{
    public class SalaryController : ControllerBase
    {
        /// <summary>
        /// Context handed to each SalaryTask built here; it is supplied through the Context
        /// property.
        /// </summary>
        private Salary.Common.Context.Context _Context=null;
        public SalaryController(Navigator navigator)
            : base(navigator)
        { }
        internal void FailTask()
        {
            // Removing the moniker takes this task id out of the session list, which is where
            // SalaryFormViewManager.GetCurrentTasks reads open tasks from.
            SessionMoniker s = SessionMoniker.GetFromSession(Navigator.CurrentState.TaskId);
            s.RemoveFromSession();
            SalaryTask task = new SalaryTask("", _Context,null);
            if (task.Get(Navigator.CurrentState.TaskId))
            {
                task.Fail();
            }
            base.CompleteTask();
        }
        public void SuspendTask(System.Web.HttpContext context)
        {
            // The redirect only happens when an EndView page was found and a context was given;
            // endResponse false lets the current request finish normally.
            string redirect = this.SuspendTaskUrl();
            if (redirect != null && redirect != "" && context != null)
            {
                context.Response.Redirect(redirect, false);
            }
        }
        public string SuspendTaskUrl()
        {
            string redirect = null;
            SessionMoniker s = SessionMoniker.GetFromSession(Navigator.CurrentState.TaskId);
            s.RemoveFromSession();

            SalaryTask task = new SalaryTask("", _Context,null);
            // Redirect stays null when the graph has no EndView or the named view is not
            // configured.
            NavigationGraphSettings settings = UIPConfiguration.Config[Navigator.Name].GetNavigationGraphSettings(Navigator.Name);
            if (settings != null && settings.EndView != null && settings.EndView != "")
            {
                // get the aspx page for this view
                ViewSettings vs = UIPConfiguration.Config[Navigator.Name].GetViewSettingsFromName(settings.EndView);
                if (vs != null)
                {
                    redirect = vs.Type;
                }
            }
            // Get loads the row into task; Suspend is skipped when no row exists for this task
            // id.
            if (task.Get(Navigator.CurrentState.TaskId))
            {
                task.Suspend();
            }
            base.SuspendTask();
            return redirect;
        }

        public Salary.Common.Context.Context Context
        {
            get 
            { return _Context; }
            set { _Context = value; }
        }

        /// <summary>
        /// Works like SuspendTaskUrl, but marks the task stopped and completes it in the base
        /// controller; returns the EndView page type, such as "Pay/Done.aspx", or null.
        /// </summary>
        public string CompleteTaskUrl()
        {
            string redirect = null;
            SessionMoniker s = SessionMoniker.GetFromSession(this.Navigator.CurrentState.TaskId);
            s.RemoveFromSession();

            SalaryTask task = new SalaryTask("", _Context,null);

            NavigationGraphSettings settings = UIPConfiguration.Config[Navigator.Name].GetNavigationGraphSettings(Navigator.Name);
            if (settings != null && settings.EndView != null && settings.EndView != "")
            {
                // get the aspx page for this view
                ViewSettings vs = UIPConfiguration.Config[Navigator.Name].GetViewSettingsFromName(settings.EndView);
                if (vs != null) { redirect = vs.Type; }
            }
            if (task.Get(Navigator.CurrentState.TaskId))
            {
                task.Stop();
            }
            base.CompleteTask();
            return redirect;
        }
        public void CompleteTask(System.Web.HttpContext context)
        {
            string redirect = this.CompleteTaskUrl();
            if (redirect != null && redirect != "" && context != null) { context.Response.Redirect(redirect, false); }
        }

        /// <summary>
        /// Looks up the current node's entry for navigateValue. An unknown value is ignored, and an
        /// unknown current node throws a ConfigurationException.
        /// </summary>
        public void Navigate(string navigateValue,System.Web.HttpContext context)
        {
            NavigationGraphSettings settings = UIPConfiguration.Config[Navigator.Name].GetNavigationGraphSettings(Navigator.Name);
            
            NodeSettings ns = settings[base.State.CurrentNode];
            if (ns == null)
                throw new ConfigurationException(String.Format("View节点错误。"));

            NavigateToSettings nts = ns[navigateValue];
            if (nts == null) return;
            // Reserved node names: "progress suspend" suspends and redirects, and "progress end"
            // completes and redirects. "progress stop at local view" completes with a null
            // context, so no redirect is issued and the current page stays.
            if (nts.Node == "progress suspend") { SuspendTask(context); return; }
            if (nts.Node == "progress stop at local view")
            {
                CompleteTask(null);
                return;
            }
            if (nts.Node == "progress end") { CompleteTask(context); return; }
            if (Navigator != null)
                this.Navigate(navigateValue);
        }

        /// <summary>
        /// Uses the same routing as Navigate, but ordinary targets go through the navigator's
        /// client-side navigation for the given page.
        /// </summary>
        public void NavigateFromClient(string navigateValue, System.Web.HttpContext context, System.Web.UI.Page page)
        {
            NavigationGraphSettings settings = UIPConfiguration.Config[Navigator.Name].GetNavigationGraphSettings(Navigator.Name);

            NodeSettings ns = settings[base.State.CurrentNode];
            if (ns == null)
                throw new ConfigurationException(String.Format("View节点错误。"));

            NavigateToSettings nts = ns[navigateValue];
            if (nts == null) return;
            if (nts.Node == "progress suspend") { SuspendTask(context); return; }
            if (nts.Node == "progress stop at local view")
            {
                CompleteTask(null);
                return;
            }
            if (nts.Node == "progress end") { CompleteTask(context); return; }
            if (Navigator != null)
                Navigator.NavigateFromClient(navigateValue, page);
        }
        /// <summary>
        /// Non-null task arguments are stored in state under "TaskArgumentsHolder" before
        /// base.EnterTask runs.
        /// </summary>
        public override void EnterTask(TaskArgumentsHolder taskArguments)
        {
            if (taskArguments != null && taskArguments.TaskArguments != null)
            {
                base.State["TaskArgumentsHolder"] = taskArguments.TaskArguments;
            }
            base.EnterTask(taskArguments);
        }
    }
}
