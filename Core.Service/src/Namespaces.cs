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

namespace Core.Common.Enumerations
{
}

namespace Core.Common.Extensions
{
}

namespace Core.Common.Model
{
}

namespace Core.Contract.Factories
{
}

namespace Core.Contract.Factories.Spitfire
{
}

namespace Core.Service.Factories.CifGeneratorFactories
{
}

namespace Core.Service.SaveGenerators.PTMirror
{
}

namespace Privora.IO.Contract.Formatter.PublicTransport
{
}

namespace Privora.IO.Contract.Formatter.PublicTransport.ATCO
{
}

namespace Privora.IO.Contract.Formatter.PublicTransport.CIF
{
}

namespace Privora.IO.Contract.Formatter.PublicTransport.GTFS
{
}

namespace Privora.IO.Contract.Formatter.PublicTransport.KML
{
}

namespace Privora.IO.Contract.Formatter.PublicTransport.TransXChange
{
}

namespace Privora.IO.Contract.Formatter.PublicTransport.XmlSerializable
{
}

namespace Privora.IO.Contract.PTMirror
{
}

namespace GARLELIO.Data.Sql.Helpers.SchemaOperations.TDBSchema.V1.Model
{
}

namespace Common.Helpers.PublicTransport
{
}

namespace GARLELIO.General.Enumerations
{
}
