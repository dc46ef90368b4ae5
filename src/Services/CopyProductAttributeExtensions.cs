using Nop.Core;
using Nop.Plugin.Misc.CopyProductAttribute.Domain;
using Nop.Core.Domain.Catalog;

namespace Nop.Plugin.Misc.CopyProductAttribute.Services
{
    /// <summary>
    /// Extensions
    /// </summary>
    public static class CopyProductAttributeExtensions
    {
        /// <summary>
        /// A value indicating whether a selected attribute type supports attribute values
        /// </summary>
        /// <param name="copyProductVariantAttribute">Product variant attribute</param>
        /// <returns>Result</returns>
        public static bool ShouldHaveValues(this CopyProductAttributeRecord copyProductVariantAttribute)
        {
            // A missing attribute counts as having no values, so callers need no null check of
            // their own.
            if (copyProductVariantAttribute == null)
                return false;

            // Free-text, date and file inputs take what the customer types or uploads rather than
            // a choice from a list, so they store no predefined values. Every other control type,
            // including ones added later, falls through to true.
            if (copyProductVariantAttribute.AttributeControlType == AttributeControlType.TextBox ||
                copyProductVariantAttribute.AttributeControlType == AttributeControlType.MultilineTextbox ||
                copyProductVariantAttribute.AttributeControlType == AttributeControlType.Datepicker ||
                copyProductVariantAttribute.AttributeControlType == AttributeControlType.FileUpload)
                return false;

            //other attribute control types support attribute values
            return true;
        }

        /// <summary>
        /// A value indicating whether a selected attribute type supports validation rules
        /// </summary>
        /// <param name="copyProductVariantAttribute">Product variant attribute</param>
        /// <returns>Result</returns>
        public static bool ValidationRulesAllowed(this CopyProductAttributeRecord copyProductVariantAttribute)
        {
            // A missing attribute allows no validation rules.
            if (copyProductVariantAttribute == null)
                return false;

            // Only typed text and uploaded files can be checked with rules. Datepicker is left out
            // here even though it also has no values.
            if (copyProductVariantAttribute.AttributeControlType == AttributeControlType.TextBox ||
                copyProductVariantAttribute.AttributeControlType == AttributeControlType.MultilineTextbox ||
                copyProductVariantAttribute.AttributeControlType == AttributeControlType.FileUpload)
                return true;

            // List-based control types and Datepicker take no validation rules.
            return false;
        }
    }
}
