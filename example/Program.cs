// Does the host's part for the add-in: hands it picks, links to collect and a field to fill.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Bentley.DesignLinks;
using Bentley.DesignLinks.Adapter;

/// <summary>
/// Runs the add-in's picker, collector and field code from the command line over links named by the
/// arguments.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        // With no link names there is nothing to pick or collect, so the usage goes to standard
        // error and the exit code is 2.
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: mono Example.exe LINK_NAME...");
            return 2;
        }
        // Each name becomes its own Link in a leaf, so two equal names still give two separate
        // links. The cast makes the list a List<ILinkTreeNode>, as the branch constructor needs.
        List<ILinkTreeNode> leaves = args.Select(name => (ILinkTreeNode)new LinkTreeLeaf(new Link(name))).ToList();
        // One branch over all the leaves gives the picker and the field a node that is not a leaf.
        var branch = new LinkTreeBranch(leaves);
        Console.WriteLine($"Module loaded: {Module1.IsLoaded}");

        Console.WriteLine("Picker:");
        // Each leaf is picked in turn, then the branch. The tests expect a leaf pick to show its
        // link and a branch pick to show none, with the picked node as the tree's only root.
        foreach (ILinkTreeNode node in leaves.Concat(new[] { branch }))
        {
            DesignLinkPickerManager.OnSelectTreeNodeCallBack(node);
            ILink link = DesignLinkPickerManager.GetDisplayLink();
            IEnumerable<string> tree = DesignLinkPickerManager.GetSelectionTree().GetRootNodes().Select(Describe);
            Console.WriteLine($"  picked {Describe(node)}: display link {(link == null ? "none" : ((Link)link).Name)}, selection tree [{string.Join(", ", tree)}]");
        }
        DesignLinkPickerManager.ClearSelection();
        // After ClearSelection, both the tree and the display link are expected to be null.
        bool empty = DesignLinkPickerManager.GetSelectionTree() == null && DesignLinkPickerManager.GetDisplayLink() == null;
        Console.WriteLine($"  cleared: {(empty ? "nothing is selected" : "a selection is left")}");

        Console.WriteLine("Print Summary:");
        var collector = new LinkCollector();
        // Collect is called through the LinkCollectorTemplate base, the way the host calls a
        // collector.
        LinkCollectorTemplate template = collector;
        foreach (ILinkTreeLeaf leaf in leaves)
        {
            // Collecting one Link object twice throws ArgumentException, so each leaf's link is
            // collected once.
            template.Collect(leaf.GetLink(), new LinkTreeTransformer(), branch, new LinkTree(new List<ILinkTreeNode> { branch }));
        }
        // Each collected link maps to its suggested name, which drops the extension: an argument
        // site.dgn is listed as site.
        foreach (KeyValuePair<ILink, string> entry in collector.GetList())
        {
            Console.WriteLine($"  {((Link)entry.Key).Name}: suggested name {entry.Value}");
        }

        Console.WriteLine("Field:");
        // Only a selection of exactly one leaf gives code 0. All the leaves give 32768 unless
        // there is a single argument, and the branch gives 32768.
        PickForField("one leaf", leaves.Take(1));
        PickForField("all the leaves", leaves);
        PickForField("the branch", new[] { branch });
        return 0;
    }

    private static unsafe void PickForField(string what, IEnumerable<ILinkTreeNode> nodes)
    {
        Module1.GetPickerState(true).selectedNodesOut = new ArrayList(nodes.ToList());
        fieldPickerInfo info = default;
        // On code 0, the field's first 4 bytes hold a GC handle to the picked link; on any other
        // code the field stays zeroed.
        int code = Module1.GetPickedLinkHandle(&info);
        string picked = "";
        if (code == 0)
        {
            // The handle is rebuilt from those 4 bytes read as an int, and freed after use so that
            // it no longer holds the link.
            GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)&info));
            picked = $", link {((Link)handle.Target).Name}";
            handle.Free();
        }
        Console.WriteLine($"  {what}: code {code}{picked}");
    }

    private static string Describe(ILinkTreeNode node)
    {
        // Every node that is not a leaf is taken to be a LinkTreeBranch.
        return node is ILinkTreeLeaf leaf ? $"leaf {((Link)leaf.GetLink()).Name}" : $"branch of {((LinkTreeBranch)node).Children.Count} nodes";
    }
}
