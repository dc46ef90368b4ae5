using FluentValidation;
using static Nop.Plugin.Misc.CopyProductAttribute.Models.CopyProductAttributeModel;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace Nop.Plugin.Misc.CopyProductAttribute.Validator
{
    public class CustomAttributeValueClassValidator : AbstractValidator<CopyProductAttributeValuesModel>
    {
        public CustomAttributeValueClassValidator(ILocalizationService localizationService)
        {
            // The message is fetched once, when the validator is built, not each time a model is
            // validated.
            RuleFor(x => x.Name).NotEmpty().WithMessage(localizationService.GetResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Name.Required"));
        }
    }
}
