/*
 * Abstract resolver that adds nothing to the AbstractTagsResolver contract.
 */
namespace CyreRa.tags
{
    public abstract class NDCloudGCPResolver : AbstractTagsResolver
    {
    }
}
