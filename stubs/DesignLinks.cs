// Stand-in for the host program's design-links framework: the link tree interfaces that the add-in
// uses, and the plain link, leaf, branch and tree classes that the host hands in.
using System.Collections.Generic;
using System.IO;

namespace Bentley.DesignLinks
{
    public interface ILink
    {
        string BuildSuggestedName(string prefix, bool includeExtension);
    }

    public interface ILinkTreeNode
    {
    }

    public interface ILinkTreeLeaf : ILinkTreeNode
    {
        ILink GetLink();
    }

    public interface ILinkTreeBranch : ILinkTreeNode
    {
    }

    public interface ILinkTree
    {
        IList<ILinkTreeNode> GetRootNodes();
    }

    public class Link : ILink
    {
        public Link(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string BuildSuggestedName(string prefix, bool includeExtension)
        {
            return prefix + (includeExtension ? Name : Path.GetFileNameWithoutExtension(Name));
        }
    }

    public class LinkTreeLeaf : ILinkTreeLeaf
    {
        private readonly ILink m_link;

        public LinkTreeLeaf(ILink link)
        {
            m_link = link;
        }

        public ILink GetLink()
        {
            return m_link;
        }
    }

    public class LinkTreeBranch : ILinkTreeBranch
    {
        public LinkTreeBranch(IList<ILinkTreeNode> children)
        {
            Children = children;
        }

        public IList<ILinkTreeNode> Children { get; }
    }

    public class LinkTree : ILinkTree
    {
        private readonly IList<ILinkTreeNode> m_rootNodes;

        public LinkTree(IList<ILinkTreeNode> rootNodes)
        {
            m_rootNodes = rootNodes;
        }

        public IList<ILinkTreeNode> GetRootNodes()
        {
            return m_rootNodes;
        }
    }
}
