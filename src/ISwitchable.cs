/*
 * Contract that lets an implementer receive an untyped state object to act on.
 */
namespace zalbenix
{
    public interface ISwitchable
    {
        void UtilizeState(object state);
    }
}
