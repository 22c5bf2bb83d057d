using System.Collections.Generic;

namespace SimpleRest.Core.Extensions.Documentation
{
    /// <summary>
    /// A verb supported by the REST service </summary>
    public class Verb
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the optional parameters.
        /// </summary>
        /// <value>The optional parameters.</value>
        public List<OptionalParameter> OptionalParameters { get; set; }

        #endregion
    }
}
