/*
 * Abstract resolver adding no members beyond those of AbstractTagsResolver.
 */
namespace CyreRa.tags
{
    public abstract class NDCloudK8Resolver : AbstractTagsResolver
    {
    }
}
