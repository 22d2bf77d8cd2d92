/*
 * Wraps a list of IAPProduct items in a single result field.
 */
using System.Collections.Generic;

namespace QuaroNor.Parse
{
    public class IAPProductResponse
    {
        public List<IAPProduct> result;
    }
}
