/*
 * Wraps a parser strategy fixed at construction and forwards each parameter-value map to its
 * parseMessage, returning whatever message that strategy builds.
 */
using System;
using System.Collections.Generic;

namespace CyreRa
{

    public class NDCMessageParserContext
    {

        private readonly NDCMessageParserStrategy strategy;

        public NDCMessageParserContext(NDCMessageParserStrategy strategy)
        {
            this.strategy = strategy;
        }

        public NDCResponseMessage parseMessage(Dictionary<String,String> parameterValueMap)
        {
            return this.strategy.parseMessage(parameterValueMap);
        }

    }

}
