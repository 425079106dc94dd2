/*
 * Code-behind base for pages that answer MyAjax command requests. On Load it creates a
 * MyAjajHelper over the application's Temp folder and requires a command already given through
 * SetCommand. It then calls the virtual Command, whose base version loads the task's SalaryState
 * from the session moniker. On success the helper is marked and saved, and so is the state. An
 * ApplicationException becomes a failure message and any other exception an error with a formatted
 * log; the helper writes the reply either way. Report turns a navigation event into a client
 * script that sends the browser to the next view.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.Caching;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Fetch.Common;
using Salary.SystemFramework;
using Microsoft.ApplicationBlocks.UIProcess;

namespace Salary.UIP
{
    /// <summary>
    /// 异步后台数据获取类
    /// 目前框架为异步返回也是需要用ViewState和Session存储数据
    /// </summary>
    public abstract class WebViewBaseBehinder : System.Web.UI.Page, Fetch.Common.IMyAjaxCaller
    {
        /// <summary>
        /// 命令参数
        /// 具体的解释参照方法 Command..
        /// cmd/param,param用分隔符分隔
        /// </summary>
        protected string cmd;
        /// <summary>
        /// 参数
        /// </summary>
        protected string param;
        /// <summary>
        /// 返回Ajax调用者的名称
        /// </summary>
        public abstract string CallerName { get; }

        /// <summary>
        /// 因为是异步方式，那么就不能用View思想来处理数据
        /// 但是该类为了需要保持框架界面跳转的一致性，必须能访问
        /// State信息．
        /// 
        /// 然而State保护起来的，只能采用间接方式访问内容．
        /// SalaryState是为了获取支持View的一些状态功能．
        /// </summary>
        protected SalaryState state= null;
        /// <summary>
        /// Created at the start of each Load, so it is null before then; the indexer and Report
        /// both depend on it.
        /// </summary>
        protected Fetch.Common.MyAjajHelper helper = null;

        /// <summary>
        /// 构造器
        /// </summary>
        public  WebViewBaseBehinder()
        {
            this.Load += new EventHandler(WebViewBaseBehinder_Load);
        }
        
        /// <summary>
        /// 优先从SalaryState中获取相应的对象
        /// </summary>
        protected object this[string key]
        {
            get
            {
                // The getter reads from state only when the key exists there; a missing key or
                // unloaded state falls back to the helper. The setter checks only whether state is
                // loaded, so a value written before Command loads state goes to the helper.
                if( state == null || !state.Contains(key) )
                {
                    //如果state里面没有合适内容,那么就得返回默认的支持
                    return helper[key];
                }
                return state[key];
            }
            set
            {
                if( state == null )
                {
                    helper[key] = value;
                }
                else
                {
                    state[key] = value;
                }
            }
        }

        /// <summary>
        /// 获取SessionMoniker,见GetSessionMoniker in WebViewBase
        /// </summary>
        /// <returns></returns>
        private SessionMoniker GetSessionMoniker()
        {
            // Reads only the query string, unlike WebViewBase, and starts no task when the moniker
            // is missing.
            string taskid = Request.QueryString["uip_taskid"];
            if( ! PowerTools.IsGuidString(taskid) )
            {
                return null;
            }

            return SessionMoniker.GetFromSession(new Guid(taskid));
        }

        /// <summary>
        /// 命令行处理程序
        /// </summary>
        protected virtual void Command()
        {
            //框架固定写法，目的是为构造导航条需要的State
            param = helper.GetCommandParam();
            // state stays null when uip_taskid is missing, is not a GUID, or has no moniker in
            // session. The indexer, Report and Load all check for that null.
            SessionMoniker sessionMoniker = GetSessionMoniker();
            if( sessionMoniker == null )
            {
                return;
            }
            state = (SalaryState)StateFactory.Load( sessionMoniker.NavGraphName, sessionMoniker.TaskId );
            return;
        }
        #region IViewBase implement

        /// <summary>
        /// 简化界面
        /// </summary>
        /// <param name="eventName">前台页面相应的事件名</param>
        public void Report(string eventName)
        {
            // Does nothing without state. Otherwise a controller is rebuilt from the state's graph
            // and task id, and the UIP configuration supplies the target node for eventName from
            // the current node's settings. Three reserved target names bypass normal navigation.
            // progress suspend and progress end send the browser to the controller's suspend or
            // complete URL. progress stop at local view completes the task and emits no script.
            if (state == null)
            {
                return;
            }
            GraphNavigator navigation = new GraphNavigator(state.NavigationGraph,state.TaskId);
            SalaryController controller = new SalaryController(navigation);
            controller.Context = new Salary.Common.Context.WebContext(this,false);
            
            NavigationGraphSettings navigationSettings = UIPConfiguration.Config[state.NavigationGraph].GetNavigationGraphSettings(state.NavigationGraph);
            NodeSettings nodeSettings = navigationSettings[state.CurrentNode];
            NavigateToSettings toSettings = nodeSettings[eventName];
            if (toSettings.Node == "progress suspend" )
            {
                string url = controller.SuspendTaskUrl();
                if ( url != null )
                {
                    // A ~ prefix means application-relative. With ApplicationPath /Salary,
                    // ~/UIP/Task.aspx becomes /Salary/UIP/Task.aspx; at the root, / trims to empty
                    // and gives /UIP/Task.aspx.
                    if ( url.StartsWith("~") )
                    {
                        url = Request.ApplicationPath.TrimEnd('/') + url.Substring(1);
                    }
                    // The wait-message call is wrapped in try, so navigation still happens on a
                    // page that lacks MasterDispWait.
                    helper.PutScript("try{MasterDispWait('正在处理数据，请等待...');}catch(e){};window.navigate('" + url + "')");
                }
                return;
            }
            else if (toSettings.Node == "progress stop at local view" )
            {
                controller.CompleteTask(null);
                return;
            }
            else if (toSettings.Node == "progress end" )
            {
                string url = controller.CompleteTaskUrl();
                if (url != null )
                {
                    if ( url.StartsWith("~") )
                    {
                        url = Request.ApplicationPath.TrimEnd('/') + url.Substring(1);
                    }
                    helper.PutScript("try{MasterDispWait('正在处理数据，请等待...');}catch(e){};window.navigate('" + url + "')");

                }
                return;
            }

            // For ordinary events, the navigator supplies the next view's URL, which is expanded
            // the same way as above.
            string http_url = navigation.NavigateFromClientUrl(eventName);
            if ( http_url.StartsWith("~") )
            {
                http_url = Request.ApplicationPath.TrimEnd('/') + http_url.Substring(1);
            }
            helper.PutScript("try{MasterDispWait('正在处理数据，请等待...');}catch(e){};window.navigate('"+ http_url +"')");
        }
        /// <summary>
        /// 下载文件功能
        /// </summary>
        /// <param name="srcfile">要下载的文件绝对路径</param>
        /// <param name="fname">默认文件名，一般情况为空</param>
        /// <returns>文件的URL</returns>
        public string FileDownloadUrl(string srcfile,string fname)
        {
            // The FileInfo is kept in session under FileInfo plus a new GUID, and the same GUID is
            // the key query value, tying the returned URL to that session entry. fname, when
            // given, is URL-encoded as FileName.
            FileInfo fileinfo = new FileInfo(srcfile);

            Guid key = Guid.NewGuid();
            Session["FileInfo"+key] = fileinfo;
            string path = Request.ApplicationPath.TrimEnd('/') + "/Common/FileDownload.aspx?key=" + key;
            if(fname != null && fname != "")
            {
                path += "&FileName=" + HttpUtility.UrlEncode(fname);
            }

            return path;
        }
        /// <summary>
        /// 后台必须遵守的规定．
        /// </summary>
        /// <remarks>
        /// 输出XML字符串
        /// </remarks>
        /// <param name="xml"></param>
        public void Write(string xml)
        {
            // Writes straight to Response, alongside whatever helper.Write emits at the end of
            // Load.
            Response.Write(xml);
		}
        /// <summary>
        /// 从Application中获取缓冲
        /// </summary>
        public System.Web.Caching.Cache GetCache()
        {
            return Cache;
        }
        /// <summary>
        /// 从Request.QueryString中获取必须的参数
        /// </summary>
        public System.Collections.Specialized.NameValueCollection GetCommandParam()
        {
            return Request.QueryString;
        }

        /// <summary>
        /// 从WebViewBase调用，
        /// 在异步处理程序中，可以通过该内容获取相应的命令定义．
        /// 该方法为由IMyAjaxCaller接口方法．
        /// </summary>
        public void SetCommand(string cmd)
        {
            // Must be called before Load; a null cmd there fails the request with the 参数不全
            // failure.
            this.cmd = cmd;
        }
        #endregion

        /// <summary>
        /// 异步处理页
        /// </summary>
        private void WebViewBaseBehinder_Load(object sender, System.EventArgs e)
        {
            // Created before the try, so the catch can always report through it.
            helper = new MyAjajHelper(this,Salary.SystemFramework.ApplicationConfiguration.ApplicationFilePath+"\\Temp");
            try
            {
                if (cmd == null)
                {
                    throw new Salary.SystemFramework.ApplicationException("参数不全");
                }
                this.Command();
                helper.SetSuccess();
                helper.Save();
                
                //框架中固定做法
                if(state != null)
                    state.Save();
            }
            catch (System.Exception ex)
            {
                // ApplicationException counts as an expected failure and passes only its message.
                // Anything else is reported as an error with the formatted exception as detail.
                if(ex is Salary.SystemFramework.ApplicationException)
                {
                    helper.SetFailur(ex.Message);
                }
                else
                {
                    helper.SetError(ex.Message,Salary.SystemFramework.ApplicationLog.FormatException(ex,""));
                }
            }
            // Runs after both success and a handled failure, so the caller always receives a
            // reply.
            helper.Write();
        }
    }
}
