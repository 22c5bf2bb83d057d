namespace SimpleRest.Core.Extensions.Documentation
{
    /// <summary>
    /// An optional parameter of a verb of the REST service </summary>
    public class OptionalParameter
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the Name of an optional parameter.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of an optional parameter.
        /// </summary>
        /// <value>The type.</value>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the description of an optional parameter.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        #endregion
    }
}
