/*
 * Declares a model that formats its result as text and can be cleared.
 */
using System;

public interface NginxModel
{
    String printResult();
    void clear();
}
