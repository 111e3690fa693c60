/*
 * Base parser strategy whose virtual parseMessage returns null for every parameter map.
 */
using System;
using System.Collections.Generic;

namespace CyreRa
{

    public class NDCMessageParserStrategy : NDCRequestParameters
    {


        public virtual NDCResponseMessage parseMessage(Dictionary<String,String> parameterValueMap)
        {

            return null;
        }

    }


}
