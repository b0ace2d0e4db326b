/*
 * Checks the picker manager, the link collector and Module1.GetPickedLinkHandle against one link
 * named bridge.dgn, held by a leaf that a branch also holds. xUnit builds the class anew for each
 * fact, so these nodes are fresh each time, while state reached through static calls carries over
 * between facts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Bentley.DesignLinks;
using Bentley.DesignLinks.Adapter;
using Xunit;

public unsafe class LinkTests
{
    private readonly Link m_link = new Link("bridge.dgn");
    private readonly LinkTreeLeaf m_leaf;
    private readonly LinkTreeBranch m_branch;

    public LinkTests()
    {
        m_leaf = new LinkTreeLeaf(m_link);
        m_branch = new LinkTreeBranch(new List<ILinkTreeNode> { m_leaf });
    }

    [Fact]
    public void PickerGivesTheLeafsLinkAndATreeOfThePick()
    {
        // Each pick replaces the previous one: the leaf shows its link, then the branch shows
        // none, and each time the tree's only root is the picked node.
        DesignLinkPickerManager.OnSelectTreeNodeCallBack(m_leaf);
        Assert.Same(m_link, DesignLinkPickerManager.GetDisplayLink());
        Assert.Equal(new ILinkTreeNode[] { m_leaf }, DesignLinkPickerManager.GetSelectionTree().GetRootNodes());

        DesignLinkPickerManager.OnSelectTreeNodeCallBack(m_branch);
        Assert.Null(DesignLinkPickerManager.GetDisplayLink());
        Assert.Equal(new ILinkTreeNode[] { m_branch }, DesignLinkPickerManager.GetSelectionTree().GetRootNodes());

        DesignLinkPickerManager.ClearSelection();
        Assert.Null(DesignLinkPickerManager.GetDisplayLink());
        Assert.Null(DesignLinkPickerManager.GetSelectionTree());
    }

    [Fact]
    public void CollectorListsEachLinkWithItsSuggestedNameOnce()
    {
        var collector = new LinkCollector();
        LinkCollectorTemplate template = collector;
        var other = new Link("site.dgn");

        // Collect gives the host no enumerator, and a null tree is accepted.
        Assert.Null(template.Collect(m_link, new LinkTreeTransformer(), m_branch, null));
        template.Collect(other, new LinkTreeTransformer(), m_branch, null);

        // Suggested names drop the extension: bridge.dgn gives bridge.
        Assert.Equal(new Dictionary<ILink, string> { { m_link, "bridge" }, { other, "site" } }, collector.GetList());
        Assert.Throws<ArgumentException>(() => template.Collect(m_link, new LinkTreeTransformer(), m_branch, null));
    }

    [Fact]
    public void OnePickedLeafPutsAHandleOfItsLinkIntoTheField()
    {
        // The state is made if no earlier fact made it, and its selection is replaced.
        Module1.GetPickerState(true).selectedNodesOut = new ArrayList { m_leaf };
        fieldPickerInfo field = default;

        Assert.Equal(0, Module1.GetPickedLinkHandle(&field));

        // The field's first 4 bytes, read as an int, are the GC handle; freeing it releases the
        // link.
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)&field));
        Assert.Same(m_link, handle.Target);
        handle.Free();
    }

    [Fact]
    public void AnyOtherPickLeavesTheField()
    {
        // Anything other than exactly one leaf gives 32768. A null selection gives 0, yet like the
        // others it writes nothing.
        var picks = new[]
        {
            (new ArrayList(), 32768),
            (new ArrayList { m_leaf, m_leaf }, 32768),
            (new ArrayList { "not a node" }, 32768),
            (new ArrayList { m_branch }, 32768),
            ((ArrayList)null, 0),
        };
        foreach (var (nodes, code) in picks)
        {
            Module1.GetPickerState(true).selectedNodesOut = nodes;
            fieldPickerInfo field = default;
            *(int*)&field = 7;

            Assert.Equal(code, Module1.GetPickedLinkHandle(&field));
            // The 7 written first shows the field was not touched.
            Assert.Equal(7, *(int*)&field);
        }
    }
}
