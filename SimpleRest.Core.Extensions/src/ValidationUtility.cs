/*
 * Walks an object graph with DataAnnotations validation. Validator.ValidateObject checks all of
 * the object's properties and throws ValidationException on the first failure. The walk then goes
 * into each item of an enumerable, or else into each non-primitive property that carries a
 * ValidationAttribute. A null object ends its branch.
 */
using System;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using SimpleRest.Serialization;

namespace SimpleRest.Core.Extensions
{
    public static class ValidationUtility
    {
        public static void RecursiveValidation(object obj)
        {
            if (obj == null) return;
            var objType = obj.GetType();

            var context = new ValidationContext(obj, null, null);

            // Validate obj.
            Validator.ValidateObject(obj, context, true);


            // Enumerables are walked by item instead of by property. A string reached as an item
            // is IEnumerable too, so its chars are visited one by one.
            if (objType.GetInterface(typeof(IEnumerable).FullName) != null)
            {
                foreach (var item in obj as IEnumerable)
                {
                    RecursiveValidation(item);
                }
            }
            else
            {

                // Validate child objects like a tree traversal.
                foreach (var propertyInfo in objType.GetProperties())
                {

                    if (TypeCache.PrimitiveTypes.Contains(propertyInfo.PropertyType))
                    {
                        continue;
                    }

                    // Properties without a ValidationAttribute are not entered, so nested objects
                    // are checked only where the parent marks them.
                    if (propertyInfo.GetCustomAttributes(true).FirstOrDefault(d => d is ValidationAttribute) != null)
                    {
                        RecursiveValidation(propertyInfo.GetValue(obj, null));
                    }
                }
            }
        }
    }
}
