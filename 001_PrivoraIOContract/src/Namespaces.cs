// Namespaces that files import but that hold no type.
namespace Privora.IO.Contract.AVL
{
}

namespace Privora.IO.Contract.Model.Elements.Geographic
{
}

namespace Privora.IO.Contract.CIF.Lite.Constants
{
}

namespace Privora.IO.Contract.Model.GMLRoad.OSHighways.GML
{
}

namespace Privora.IO.Core.GmlRoad
{
}

namespace Spitfire.Contract.Cost
{
}
