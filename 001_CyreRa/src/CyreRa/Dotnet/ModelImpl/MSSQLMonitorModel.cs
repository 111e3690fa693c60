/*
 * Declares a model that renders its result as text, given an earlier model.
 */
using System;

namespace CyreRa
{
    public interface MSSQLModel
    {

        String printResult(MSSQLModel prevModel);
    }
}
