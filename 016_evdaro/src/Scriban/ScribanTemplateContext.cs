/*
 * A TemplateContext that carries a caller-supplied Parent object and passes the key comparer to
 * the base class, so variable lookups use the case-insensitive comparer from ScribanContext.
 */
using Scriban;
using System.Collections.Generic;

namespace evdaro.Scriban
{
    public class ScribanTemplateContext : TemplateContext
    {
        public object Parent { get; }

        public ScribanTemplateContext(object parent, IEqualityComparer<string> keyComparer) : base(keyComparer)
        {
            Parent = parent;
        }
    }
}
