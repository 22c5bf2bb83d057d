/*
 * Declares an empty class, Operation, visible only inside its assembly.
 */
namespace SimpleRest.Serialization.Wsdl
{
    class Operation
    {
    }
}
