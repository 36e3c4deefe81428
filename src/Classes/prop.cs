/*
 * Declares the internal class prop, with no members, in the Classes namespace.
 */
namespace Classes
{
    class prop
    {
        
    }
}
