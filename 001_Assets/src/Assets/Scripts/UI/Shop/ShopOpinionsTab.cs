/*
 * Binds the generic opinions tab to Shop without adding any behavior.
 */
using Parkitect.UI;

namespace Parkitect.UI
{
    public class ShopOpinionsTab : ObjectOpinionsTab<Shop>
    {
    }
}
