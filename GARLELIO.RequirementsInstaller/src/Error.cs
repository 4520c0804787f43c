// FeedbackViewModel imports Core.Contract.Error, which holds nothing the installer uses; the
// namespace is declared here so that the import resolves.
namespace Core.Contract.Error
{
}
