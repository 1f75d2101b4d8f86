/*
 * Default ISwitch: one Helper and one request factory, created once and shared by everything
 * handed this Switch.
 */
namespace FlexSwitch.Config.Helpers
{
    public class Switch : ISwitch
    {
        public Switch()
        {
            Helper = new Helper();
            RMUHeaderRequestFactory = new RMUHeaderRequestFactory();
        }

        public Helper Helper { get; }

        public RMUHeaderRequestFactory RMUHeaderRequestFactory { get; }
    }
}
