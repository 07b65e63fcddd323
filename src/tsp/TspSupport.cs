/*
 * Declares an empty internal class with no members.
 */
namespace FrimsLib.tsp
{
    class TspSupport
    {
    }
}
