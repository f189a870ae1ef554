/*
 * Opinions tab for attractions; all of its behaviour comes from ObjectOpinionsTab.
 */
namespace Parkitect.UI
{
    public class AttractionOpinionsTab : ObjectOpinionsTab<Attraction>
    {
        
    }
}
