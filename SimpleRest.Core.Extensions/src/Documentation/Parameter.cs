using System;
using System.ComponentModel;
using SimpleRest;

namespace SimpleRest.Core.Extensions.Documentation
{
    /// <summary>
    /// Describes a single parameter within an operation.
    /// </summary>
    public class Parameter
    {
        /// <summary>
        /// Gets or sets the parameter's name.
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// Gets or sets the parameter's type.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the parameter's description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the parameter is optional.
        /// </summary>
        public bool IsOptional { get; set; }
    }
}
