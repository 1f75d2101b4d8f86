/*
 * Exposes the shared Helper state and the request factory that packet builders read.
 */
namespace FlexSwitch.Config.Helpers
{
    public interface ISwitch
    {
        Helper Helper { get; }

        RMUHeaderRequestFactory RMUHeaderRequestFactory { get; }
    }
}
