/*
 * Sets up the web application on the SimpleRest base class. At application start it makes sure a
 * RegisteredServices folder exists and passes it to the service watch utility. During
 * initialization it builds a fresh configuration, creates services through their parameterless
 * constructors, adds a handler that puts a custom header on responses, and registers the executing
 * assembly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Routing;
using DortaVel.SimpleRest.Core;
using DortaVel.SimpleRest.Core.Discovery;
using DortaVel.SimpleRest.Core.Extensions;
using DortaVel.SimpleRest.Core.Extensions.DragAndDrop;
using DortaVel.SimpleRest.Core.Routing;
using DortaVel.SimpleRest.Core.Routing.Handlers;
using DortaVel.SimpleRest.Core.Routing.Messages;
using Jsr = DortaVel.SimpleRest;

namespace DortaVel.SimpleRest.WebTest
{
    public class Global : HttpApplicationBase
    {
        public Global()
        {
            // Subscribing in the constructor ties the folder setup to the base class's
            // ApplicationStart event.
            this.ApplicationStart += new EventHandler(Global_ApplicationStart);
        }

        void Global_ApplicationStart(object sender, EventArgs e)
        {
            string serviceFolder = Server.MapPath("~/RegisteredServices");
            // Created when missing, so the path handed to the watch call exists.
            if (!Directory.Exists(serviceFolder))
                Directory.CreateDirectory(serviceFolder);
            FileSystemWatcherUtility.EnableServiceWatch(serviceFolder);
        }

        public override void PreInitialize(Configuration configuration)
        {
            
        }
        public override void Initialize(object obj,ApplicationExecutionEventArgs e)
        {
            // Assigned first because the lines below change e.Configuration; anything set on it
            // earlier would be discarded.
            e.Configuration = ConfigurationFactory.CreateConfiguration(true, true);
            
            // Activator.CreateInstance(type) needs a public parameterless constructor and throws
            // for service types without one.
            e.Configuration.CreateServiceInstance = (type) => 
            {
                return Activator.CreateInstance(type);
            };

            e.Configuration.MessageHandlers.Add(new MyTestMessageHandler());


            // Registration runs last, so it sees the finished configuration.
            e.ScanAndRegisterAssembilies(new Assembly[] { System.Reflection.Assembly.GetExecutingAssembly() });

        }

        public override void PostInitialize(Configuration configuration)
        {
            
        }


        public void Application_BeginRequest()
        {
            
        }

    }

    public class MyTestMessageHandler : IHttpMessageHandler
    {

        /// <summary>
        /// Returns a callback instead of changing anything now; the callback adds My-Custom-Header
        /// to the response it is given.
        /// </summary>
        public ExecuteResponseHandler Execute(IHttpRequestMessage request)
        {
            return new ExecuteResponseHandler((response) =>
                {
                    response.ResponseHeaders.Add(new Header("My-Custom-Header", "My Custom Value"));
                });
        }



    }
}
