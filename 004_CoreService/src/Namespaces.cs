// Namespaces that files of the services import and use nothing from.
namespace Core.Common.Base
{
}

namespace Core.Common.Exceptions
{
}

namespace Core.Common.Helpers
{
}
