// Stand-in for the host program's design-links adapter: the base class through which the host
// calls a link collector, and the transformer that it passes along.
using System.Collections.Generic;

namespace Bentley.DesignLinks.Adapter
{
    public class LinkTreeTransformer
    {
    }

    public abstract class LinkCollectorTemplate
    {
        public abstract IEnumerator<ILinkTreeNode> Collect(ILink link, LinkTreeTransformer transformer, ILinkTreeBranch proxyparent, ILinkTree treeProxy);
    }
}
