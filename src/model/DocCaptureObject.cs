/*
 * Defines an empty public class that has only a parameterless constructor and no state.
 */
namespace FrimsLib.model
{
    public class DocCaptureObject
    {
        public DocCaptureObject()
        {
        }
    }
}
