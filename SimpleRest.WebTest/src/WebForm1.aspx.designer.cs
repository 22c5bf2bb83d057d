namespace SimpleRest.WebTest
{
	public partial class Default
	{
		protected System.Web.UI.HtmlControls.HtmlHead Head1;
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.TreeView TreeView1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl ServiceDiv;
		protected System.Web.UI.WebControls.Label ServiceNameLabel;
		protected System.Web.UI.WebControls.Label ServiceDescriptionLabel;
		protected System.Web.UI.WebControls.Label ServiceStatusCodesLabel;
		protected System.Web.UI.WebControls.Label ServiceHelpLinksLabel;
		protected System.Web.UI.HtmlControls.HtmlGenericControl OperationDiv;
		protected System.Web.UI.WebControls.Label OperationUriLabel;
		protected System.Web.UI.WebControls.Label OperationDescriptionLabel;
		protected System.Web.UI.WebControls.Label OperationParametersLabel;
		protected System.Web.UI.WebControls.Label OperationStatusCodesLAbel;
		protected System.Web.UI.WebControls.Label OperationHelpLinksLabel;
	}
}
