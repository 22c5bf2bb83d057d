/*
 * Base for an application's global class that is also a REST bootstrapper. It has empty virtual
 * PreInitialize, Initialize and PostInitialize hooks to override.
 */
using SimpleRest.Core.Routing;
using SimpleRest.Serialization;
using System.Web;
using System.Web.Routing;
using System.Xml.Serialization;

namespace SimpleRest.Core.Extensions
{
    public abstract class HttpApplicationBase : HttpApplication, IRestBootstrapper
    {
        internal const string IgnoreRouteHandlerValue = "6282c9ac238844eeb80c10e960b86944=true";
        private bool? IsWebConfigHandlerRegistered { get; set; }

        public virtual void PreInitialize()
        {

        }

        public virtual void Initialize(object obj, ApplicationExecutionEventArgs e)
        {

        }

        public virtual void PostInitialize()
        {

        }
        /// <summary>
        /// ASP.NET calls Application_Start once when the application starts. From here,
        /// RestBootstrapperUtility initializes the REST bootstrappers.
        /// </summary>
        protected void Application_Start()
        {
            RestBootstrapperUtility.InitializeAllRestBootstrappers(true, false);
        }

        protected void Application_BeginRequest()
        {

        }
    }
}
