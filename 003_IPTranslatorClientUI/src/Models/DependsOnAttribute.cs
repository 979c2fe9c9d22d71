/*
 * Marks a property with the name of another property it depends on, and one property may carry
 * several such marks.
 */
using System;

namespace IPTranslator.Client.UI.Models
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
    public sealed class DependsOnAttribute : Attribute
    {
        public DependsOnAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; private set; }
    }
}
