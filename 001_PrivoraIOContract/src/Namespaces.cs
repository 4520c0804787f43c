// Namespaces that files import but that hold no type.
namespace Privora.IO.Contract.AVL
{
}
