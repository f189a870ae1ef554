/*
 * A contract for UI items that narrow themselves when a WordFilter is passed to filter.
 */
namespace Parkitect.UI
{
    public interface IFilterable
    {
        void filter(WordFilter filter);
    }
}
