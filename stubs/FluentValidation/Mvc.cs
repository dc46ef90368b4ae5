// Stand-in for FluentValidation's attribute and MVC part (FluentValidation.Mvc5 is not served
// for this FluentValidation version): [Validator] and the model-validator provider that runs the
// named validator while MVC binds the model, so ModelState holds its errors.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace FluentValidation.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class ValidatorAttribute : Attribute
    {
        public ValidatorAttribute(Type validatorType)
        {
            ValidatorType = validatorType;
        }

        public Type ValidatorType { get; private set; }
    }
}

namespace FluentValidation.Mvc
{
    public class FluentValidationModelValidatorProvider : ModelValidatorProvider
    {
        private readonly IValidatorFactory _validatorFactory;

        public FluentValidationModelValidatorProvider(IValidatorFactory validatorFactory)
        {
            _validatorFactory = validatorFactory;
        }

        public override IEnumerable<ModelValidator> GetValidators(ModelMetadata metadata, ControllerContext context)
        {
            // Whole-model validators only: their results name the properties.
            if (metadata.ContainerType != null || metadata.ModelType == null)
                yield break;
            var validator = _validatorFactory.GetValidator(metadata.ModelType);
            if (validator != null)
                yield return new FluentValidationModelValidator(metadata, context, validator);
        }

        private class FluentValidationModelValidator : ModelValidator
        {
            private readonly IValidator _validator;

            public FluentValidationModelValidator(ModelMetadata metadata, ControllerContext context, IValidator validator)
                : base(metadata, context)
            {
                _validator = validator;
            }

            public override IEnumerable<ModelValidationResult> Validate(object container)
            {
                if (Metadata.Model == null)
                    return Enumerable.Empty<ModelValidationResult>();
                // Any [CustomizeValidator] rule set, property list or interceptor is ignored in
                // this stub, unlike FluentValidation.Mvc, which applies them when building this
                // context.
                var result = _validator.Validate(new ValidationContext<object>(Metadata.Model));
                return result.Errors.Select(e => new ModelValidationResult { MemberName = e.PropertyName, Message = e.ErrorMessage });
            }
        }
    }
}
