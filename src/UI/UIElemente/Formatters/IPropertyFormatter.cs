using System;
using System.Windows.Documents;

namespace RALRAREX.Application.UI.UIElemente.Formatters
{
    /// <summary>
    /// Übersetze den Wert einer proeprty in inlines.
    /// Formatter werden anhand des Namens ausgewählt anstatt des Typs
    /// </summary>
    public interface IPropertyFormatter
    {
        /// <summary>
        /// erzeuge die Formatierung in inlines
        /// </summary>
        string FormatValue(System.Object value, InlineCollection inlines);

        /// <summary>
        /// Tells whether this formatter handles values of the given type.
        /// </summary>
        bool CanFormat(Type type);

        /// <summary>
        /// Parses str into resultType; validationError explains why the text could not be parsed.
        /// </summary>
        Object TryParseValue(Type resultType, string str, out string validationError);
    }
}
