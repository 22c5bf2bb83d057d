using System.Collections.Generic;

namespace SimpleRest.Core.Extensions.Documentation
{
    /// <summary>
    /// The service description for the REST service /// </summary>
    public interface IServiceDescription
    {
        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether AutoDocumentation is enabled
        /// </summary>
        /// <value>The boolean value indicating whether auto documentation is enabled</value>
        bool IsAutoDocumentationEnabled { get; }

        /// <summary>
        /// Gets or sets the XSD URL.
        /// </summary>
        /// <value>The XSD URL.</value>
        string XsdUrl { get; set; }

        /// <summary>
        /// Gets or sets the uri of the service.
        /// </summary>
        /// <value>The uri of the service.</value>
        string Uri { get; set; }

        /// <summary>
        /// Gets or sets the verbs.
        /// </summary>
        /// <value>The verbs.</value>
        List<Verb> Verbs { get; set; }

        /// <summary>
        /// Gets the error codes the service implements.
        /// </summary>
        /// <value>The error codes.</value>
        List<ErrorCode> ErrorCodes { get; }

        /// <summary>
        /// Gets the help links.
        /// </summary>
        /// <value>The help links.</value>
        List<Link> HelpLinks { get; }

        #endregion
    }
}
