using System;
using Core.Common.Validators;
using FluentValidation;

namespace Core.Contract.RequirementsChecker.Operations
{
    public class DownloadFileInputValidator : ValidatorBase<DownloadFileInput>
    {
        public DownloadFileInputValidator()
        {
            RuleFor(x => x.DownloadLink).NotEmpty()
                .Must(link => Uri.TryCreate(link, UriKind.Absolute, out _)).WithMessage("'Download Link' is not an absolute address.");
            RuleFor(x => x.DownloadedFilePath).NotEmpty();
        }
    }

    public class SetupInstallerInputValidator : ValidatorBase<SetupInstallerInput>
    {
        public SetupInstallerInputValidator()
        {
            RuleFor(x => x.ProcessStartInfo).NotNull();
            // The When guard keeps a null ProcessStartInfo from throwing when FileName is read;
            // the NotNull rule above reports it instead.
            RuleFor(x => x.ProcessStartInfo.FileName).NotEmpty().When(x => x.ProcessStartInfo != null);
        }
    }

    /// <summary>
    /// The password is optional.
    /// </summary>
    public class UnzipInputValidator : ValidatorBase<UnzipInput>
    {
        public UnzipInputValidator()
        {
            RuleFor(x => x.SourceFilePath).NotEmpty();
            RuleFor(x => x.DestinationDirectory).NotEmpty();
        }
    }

    public class ZipInputValidator : ValidatorBase<ZipInput>
    {
        public ZipInputValidator()
        {
            RuleFor(x => x.SourceDirectory).NotEmpty();
            RuleFor(x => x.SearchPattern).NotEmpty();
            RuleFor(x => x.ZipFilePath).NotEmpty();
        }
    }
}
