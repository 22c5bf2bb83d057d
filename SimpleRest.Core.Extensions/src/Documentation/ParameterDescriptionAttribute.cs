/*
 * Repeatable method attribute describing one operation parameter: its name, CLR type, whether it
 * is optional, and a description that the shorter constructor leaves null.
 */
using SimpleRest.Serialization;
using System;

namespace SimpleRest.Core.Extensions.Documentation
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ParameterDescriptionAttribute : Attribute
    {
        public ParameterDescriptionAttribute(string name, Type type, bool isOptional)
        {
            this.Name = name;
            this.Type = type;
            this.IsOptional = isOptional;
        }
        public ParameterDescriptionAttribute(string name, Type type, bool isOptional, string description)
            : this(name, type, isOptional)
        {
            this.Description = description;
        }
        public string Name { get; set; }
        public Type Type { get; set; }
        public string Description { get; set; }
        public bool IsOptional { get; set; }
        /// <summary>
        /// Copies the fields into a new Parameter and turns the CLR type into its schema type name
        /// through XsdSerializer.GetTypeName, so the documentation shows a schema name rather than
        /// a .NET type.
        /// </summary>
        public Parameter GetParameter()
        {
            return new Parameter()
            {
                Name = this.Name,
                Description = this.Description,
                IsOptional = this.IsOptional,
                Type = XsdSerializer.GetTypeName(Type)
            };
        }
    }
}
