/*
 * Renders a browsable tree of the registered REST services and shows documentation for the node
 * the user selects. When the tree is empty, Page_Load lists each service under a host node, with
 * its operations, XSD routes and description routes. For each description route it fetches an
 * Options document through GetOptions and stores it in the shared static cache.
 * TreeView1_SelectedNodeChanged then reads only that cache to fill the service and operation
 * labels with HTML-encoded text, so details appear only for routes cached during a tree build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Net;
using SimpleRest.Core.Extensions.Documentation;
using SimpleRest.Core.Extensions.Routes;
using System.IO;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace SimpleRest.WebTest
{
	public partial class Default : System.Web.UI.Page
	{
		/// <summary>
		/// Shared by every request in the application, keyed by description route URL; Page_Load
		/// fills it under OptionsLock and selection handling reads it.
		/// </summary>
		static Dictionary<string, Options> Options = null;
		static readonly object OptionsLock = new object();
		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
				// Discovery runs only while the tree has no nodes, so a postback that keeps the
				// existing nodes does no HTTP calls.
				if (TreeView1.Nodes.Count == 0)
				{
					string uriStr = string.Empty;
					if (Request.IsSecureConnection) uriStr += "https://";
					else uriStr += "http://";
					uriStr += (Request["HTTP_HOST"] + "/" + Request.ApplicationPath + "/");

					// The query is deferred, so the Where for each service below enumerates the
					// registered operations again.
					var ops = from d
							  in SimpleRest.Core.Routing.RouteUtility.GetRegisteredOperations()
							  orderby d.HttpMethod
							  select d;

					System.Web.UI.WebControls.TreeNode host = new System.Web.UI.WebControls.TreeNode(HttpUtility.HtmlEncode(uriStr));
					host.ExpandAll();

					foreach (var svc in from d in SimpleRest.Core.Routing.RouteUtility.GetRegisteredServices() orderby d.RouteUri select d)
					{
						System.Web.UI.WebControls.TreeNode service = new System.Web.UI.WebControls.TreeNode("/" + svc.RouteUri);
						// Operations and routes belong to a service when their service type full
						// names are equal.
						foreach (var op in ops.Where(d => d.ServiceType.FullName == svc.ServiceType.FullName))
						{
							service.ChildNodes.Add(new System.Web.UI.WebControls.TreeNode(op.HttpMethod.ToUpper() + " " + op.RouteUri));
						}
						foreach (var xsd in from d in SimpleRest.Core.Routing.RouteUtility.Routes where (d is XsdRoute) && (d as XsdRoute).ServiceType.FullName == svc.ServiceType.FullName select d)
						{
							var xsdRoute = xsd as XsdRoute;
							service.ChildNodes.Add(new System.Web.UI.WebControls.TreeNode("GET " + xsdRoute.Url));
						}
						foreach (var desc in from d in SimpleRest.Core.Routing.RouteUtility.Routes where (d is DescriptionRoute) && (d as DescriptionRoute).ServiceType.FullName == svc.ServiceType.FullName select d)
						{
							var desRoute = desc as DescriptionRoute;
							var optsNode = new System.Web.UI.WebControls.TreeNode("OPTIONS " + desRoute.Url);
							// Holding the lock makes the check-and-add atomic across concurrent
							// requests, and the OPTIONS call itself also runs inside it.
							lock (OptionsLock)
							{
								if (Options == null)
									Options = new Dictionary<string, Options>();
								try
								{
									// A failed fetch adds no entry, so that URL is tried again on
									// a later tree build.
									if (!Options.ContainsKey(desRoute.Url))
										Options.Add(desRoute.Url, GetOptions(GetCompleteUrl(uriStr, desRoute.Url)));
								}
								catch (Exception ex1)
								{
									// The node still gets added, with a red marker, and the
									// exception message is shown as its tooltip.
									optsNode.Text += " <i><font color='red'>Discovery Error</font></i>";
									optsNode.ToolTip = ex1.Message;
								}
							}
							service.ChildNodes.Add(optsNode);
						}
						service.CollapseAll();
						host.ChildNodes.Add(service);
					}

					TreeView1.Nodes.Add(host);
				}
			}
			catch (Exception ex)
			{
				// Any error outside the per-route catch is written into the page as the exception
				// text.
				Response.Write(ex.ToString());
			}
         }

		private string GetCompleteUrl(string rootUrl, string routeUrl)
		{
			string trimmedRootUrl = rootUrl.Replace('\\', '/').Trim().TrimEnd('/');
			string trimmedRouteUrl = routeUrl.Trim().Replace('\\', '/').TrimStart('/');
			return trimmedRootUrl + "/" + trimmedRouteUrl;
		}

		protected void TreeView1_SelectedNodeChanged(object sender, EventArgs e)
		{
			ServiceDiv.Visible = true;
			System.Web.UI.WebControls.TreeNode node = TreeView1.SelectedNode;
			string resource = null;
			string method = null;
			string uri = null;
			// Node depth decides the view: a node whose parent has a parent is an operation, whose
			// text is "VERB uri" as built in Page_Load.
			if (node.Parent != null && node.Parent.Parent != null)
			{
				OperationDiv.Visible = true;
				resource = node.Parent.Text;
				string[] methodAndUri = node.Text.Split(' ');
				uri = methodAndUri[1];
				method = methodAndUri[0];
			}
			else if (node.Parent == null)
			{
				OperationDiv.Visible = false;
				ServiceDiv.Visible = false;
			}
			else
			{
				// This collapses every service node, including the selected one, so the Expanded
				// check below always sees false and expands it.
				foreach (System.Web.UI.WebControls.TreeNode child in TreeView1.Nodes[0].ChildNodes)
					child.Collapse();
				OperationDiv.Visible = false;
				resource = node.Text;
				if (node.Expanded == true)
					node.Collapse();
				else
					node.Expand();
			}
			
			// Labels are cleared so nothing from the previous selection remains; any left empty
			// become "N/A" at the end.
			ServiceNameLabel.Text = "";
			ServiceDescriptionLabel.Text = "";
			ServiceStatusCodesLabel.Text = "";
			ServiceHelpLinksLabel.Text = "";

			OperationDescriptionLabel.Text = "";
			OperationParametersLabel.Text = "";
			OperationHelpLinksLabel.Text = "";
			OperationStatusCodesLAbel.Text = "";


			if (!string.IsNullOrEmpty(resource))
			{
				// Service nodes show "/" + RouteUri, so the cache lookup finds an entry only when
				// a description route URL equals the service's route URI.
				string thisResource = resource.TrimStart('/');
				if (Options != null && Options.ContainsKey(thisResource))
				{
					var options = Options[thisResource];
					var resources = options?.Resources?.Select((d) => { return d.BaseUri; }).ToList();
					if (options != null)
					{
						ServiceNameLabel.Text = HttpUtility.HtmlEncode(resource);
						ServiceDescriptionLabel.Text = HttpUtility.HtmlEncode(options.Description);
						if (options.HttpStatusCodes != null)
						{
							foreach (var httpStatus in options.HttpStatusCodes)
							{
								// Each entry renders like "404 (E1) - text<br />": values are
								// encoded, while the separators and line break are markup.
								ServiceStatusCodesLabel.Text += httpStatus.StatusCode + (string.IsNullOrEmpty(httpStatus.ErrorCode) ? "" : " (" + HttpUtility.HtmlEncode(httpStatus.ErrorCode) + ")") + " - " + HttpUtility.HtmlEncode(Convert.ToString(httpStatus.Description)) + "<br />";
							}
						}
						if (options.Links != null)
						{
							foreach (var link in options.Links)
							{
								ServiceHelpLinksLabel.Text += FormatLink(Convert.ToString(link.Uri), Convert.ToString(link.Description));
							}
						}

						if (options.Resources != null && !string.IsNullOrEmpty(uri))
						{
							foreach (var res in options.Resources)
							{
								// Leading and trailing slashes are ignored, so "/orders/" matches
								// "orders".
								if (res.BaseUri.Trim('/') == uri.Trim('/'))
								{
									if (method != null)
									{
										foreach (var verb in res.HttpMethods)
										{
											// Verbs are compared case-insensitively by
											// upper-casing both sides.
											if (verb.Verb.ToUpper().Equals(method.ToUpper()))
											{
												OperationDescriptionLabel.Text = HttpUtility.HtmlEncode(Convert.ToString(verb.Description));
												OperationUriLabel.Text = HttpUtility.HtmlEncode(Convert.ToString(verb.FullUri));
												if (verb.Parameters != null)
												{
													foreach (var param in verb.Parameters)
													{
														OperationParametersLabel.Text += "<i>" + HttpUtility.HtmlEncode(Convert.ToString(param.Type)) + "</i><b> " + HttpUtility.HtmlEncode(Convert.ToString(param.Name)) + "</b> (" + (param.IsOptional ? "Optional) - " : "Required) - ") + HttpUtility.HtmlEncode(Convert.ToString(param.Description)) + "<br />";
													}
												}
												if (verb.HttpStatusCodes != null)
												{
													foreach (var sc in verb.HttpStatusCodes)
													{
														// The cast names known codes, e.g. 404 gives
														// "NotFound", while an undefined number prints as
														// its digits.
														System.Net.HttpStatusCode scEnum = (System.Net.HttpStatusCode)sc.StatusCode;
														OperationStatusCodesLAbel.Text += sc.StatusCode + " " + HttpUtility.HtmlEncode(scEnum.ToString()) + " - " + HttpUtility.HtmlEncode(Convert.ToString(sc.Description)) + (string.IsNullOrEmpty(sc.ErrorCode) ? "" : " - (" + HttpUtility.HtmlEncode(sc.ErrorCode) + ")") + "<br />";
													}
												}
												if (verb.Links != null)
												{
													foreach (var link in verb.Links)
													{
														OperationHelpLinksLabel.Text += FormatLink(Convert.ToString(link.Uri), Convert.ToString(link.Description));
													}
												}
												// Only the first matching verb is shown, but later
												// resources with the same base URI are still
												// scanned.
												break;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			if(ServiceNameLabel.Text == "")	ServiceNameLabel.Text = "N/A";
			if(ServiceDescriptionLabel.Text == "") ServiceDescriptionLabel.Text = "N/A";
			if(ServiceStatusCodesLabel.Text == "") ServiceStatusCodesLabel.Text = "N/A";
			if(ServiceHelpLinksLabel.Text == "") ServiceHelpLinksLabel.Text = "N/A";
			if(OperationDescriptionLabel.Text == "") OperationDescriptionLabel.Text = "N/A";
			if(OperationParametersLabel.Text == "") OperationParametersLabel.Text = "N/A";
			if(OperationHelpLinksLabel.Text == "") OperationHelpLinksLabel.Text = "N/A";
			if(OperationStatusCodesLAbel.Text == "") OperationStatusCodesLAbel.Text = "N/A";
		}

		/// <summary>
		/// The URI is used as the href only when it parses as relative, http or https; anything
		/// else becomes "#". Both the href and the text are HTML-encoded.
		/// </summary>
		private static string FormatLink(string uri, string description)
		{
			Uri parsed;
			string href = Uri.TryCreate(uri, UriKind.RelativeOrAbsolute, out parsed)
				&& (!parsed.IsAbsoluteUri || parsed.Scheme == Uri.UriSchemeHttp || parsed.Scheme == Uri.UriSchemeHttps) ? uri : "#";
			return "<a href = '" + HttpUtility.HtmlEncode(href) + "'>" + HttpUtility.HtmlEncode(description) + "</a><br />";
		}

		/// <summary>
		/// Sends an HTTP OPTIONS request asking for JSON and deserializes the whole response body
		/// into Options. A null or empty URI throws ArgumentNullException, and HttpWebRequest
		/// throws a WebException for error status codes.
		/// </summary>
		public static Options GetOptions(string uri)
		{
			if (string.IsNullOrEmpty(uri))
				throw new ArgumentNullException("Uri");
			var request = WebRequest.Create(uri) as HttpWebRequest;

			request.Method = "OPTIONS";
			request.ContentType = "application/json";
			request.Accept = "application/json";

			//Get Response
			Stream stream = null;
			var response = request.GetResponse() as HttpWebResponse;
			string responseStr;
			try
			{
				stream = response.GetResponseStream();

				StreamReader sr = new StreamReader(stream);
				responseStr = sr.ReadToEnd();
				sr.Close();
				stream.Close();
			}
			finally
			{
				// The response is closed even if reading the stream throws.
				response.Close();
			}

			return DeSerialize<Options>(responseStr, uri);
		}

		/// <summary>
		/// Serializes to JSON as UTF-8 bytes and wraps any serializer failure in an
		/// ApplicationException that keeps the original as its inner exception.
		/// </summary>
		private static byte[] ToBytes(object obj)
		{
			try
			{
				return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj));
			}
			catch (Exception ex)
			{
				throw new ApplicationException("Unable to serialize object specified.", ex);
			}
		}

		/// <summary>
		/// Json.NET failures are rethrown as ApplicationException with the original exception kept
		/// as the inner exception.
		/// </summary>
		private static T DeSerialize<T>(string item, string uri)
		{
			try
			{
				return JsonConvert.DeserializeObject<T>(item);
			}
			catch (Exception ex)
			{
				throw new ApplicationException("Unable to deserialize response.", ex);
			}
		}
	}
}
