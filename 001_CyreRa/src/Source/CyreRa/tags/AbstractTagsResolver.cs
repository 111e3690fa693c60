/*
 * Contract for tag value sources: initialize receives a file path, and resolve maps a name to its
 * value.
 */
using System;

namespace CyreRa.tags
{
    public abstract class AbstractTagsResolver {
       public abstract void initialize(String file);
       public abstract String resolve(String key);
    }
}
