/*
 * Abstract ASP.NET application base with empty overridable initialisation hooks; on application
 * start it calls HttpApplicationUtility.InitializeAllHttpApplications.
 */
namespace DortaVel.SimpleRest.Core {
  using System.Web;

  public abstract class HttpApplicationBase : HttpApplication, IHttpApplication {
    #region Implementing IHttpApplication
    public virtual void PreInitialize() { }
    public virtual void Initialize(object obj, ApplicationExecutionEventArgs e) { }
    public virtual void PostInitialize() { }
    #endregion Implementing IHttpApplication
    protected void Application_Start() {
      HttpApplicationUtility.InitializeAllHttpApplications();
    }
  }  
}
