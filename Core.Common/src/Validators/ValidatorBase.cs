using FluentValidation;

namespace Core.Common.Validators
{
    /// <summary>
    /// Base of the program's input validators; the rules are FluentValidation's.
    /// </summary>
    public abstract class ValidatorBase<T> : AbstractValidator<T>
    {
    }
}
