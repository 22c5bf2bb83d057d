/*
 * On a first load, not a postback, writes a plain HTML listing of every registered service: a
 * header with its route, then its operations ordered by HTTP method, then a GET link for each
 * XsdRoute in the route table that belongs to it. Services, operations and routes are paired by
 * comparing ServiceType.FullName.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using DortaVel.SimpleRest.Core.Routing;
using System.Web.Routing;
using DortaVel.SimpleRest.Core.Extensions.Routes;
using DortaVel.SimpleRest.Core.Extensions;

namespace DortaVel.SimpleRest.WebTest
{
    public partial class Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.IsPostBack)
            {
                // OrderBy is deferred, so this sorted query runs again each time the inner loop
                // filters it for a service.
                var ops = RouteUtility.GetRegisteredOperations().OrderBy(d => d.HttpMethod);
                foreach(var svc in RouteUtility.GetRegisteredServices())
                {
                    this.Response.Write("=== " + svc.RouteUri + "===<br />");
                    foreach (var svcop in ops.Where(d => d.ServiceType.FullName == svc.ServiceType.FullName))
                    {
                        this.Response.Write(" - " + svcop.HttpMethod + ", " + svcop.RouteUri + "<br />");
                    }

                    foreach (var rt in RouteTable.Routes.Where(d => d is XsdRoute && (d as XsdRoute).ServiceType.FullName == svc.ServiceType.FullName))
                    {
                        var x = rt as XsdRoute;
                        this.Response.Write(" - GET, <a href='" + x.Url + "'>" + x.Url + "</a><br />");
                    }

                    this.Response.Write("<br />");
                }
            }
        }
    }
}
