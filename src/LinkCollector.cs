using System.Collections.Generic;
using Bentley.DesignLinks;
using Bentley.DesignLinks.Adapter;

/*--------------------------------------------------------------------------------------+
| This is an example of a LinkCollector, which is used to create a Print Summary        |
| field. Each collected link is added to a Dictionary together with its suggested       |
| name; Collect itself returns null.                                                    |
+-------------------------------------------------------------------------------------*/
class LinkCollector : LinkCollectorTemplate
    {
    Dictionary<ILink, string> m_List;
    
    public LinkCollector()
        {
        m_List = new Dictionary<ILink, string>();
        }
    
    public Dictionary<ILink, string> GetList()
        {
        return m_List;
        }
    
    public override IEnumerator<ILinkTreeNode> Collect(ILink link, LinkTreeTransformer transformer, ILinkTreeBranch proxyparent, ILinkTree treeProxy)
        {
        // Add throws if the same link is collected twice; Collect returns no child nodes.
        m_List.Add (link, link.BuildSuggestedName(null, false));
        return null;
        }
    }
