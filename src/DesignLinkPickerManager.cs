using Bentley.DesignLinks;
using System.Collections.Generic;

/*-----------------------------------------------------------------------+
|    Description : This class is specific to the Word Add-In sample.     |
|                  It provides static functionality to handle design     |
|                  link items.                                           |
+------------------------------------------------------------------------*/
class DesignLinkPickerManager
    {
    #region Private Member Variables

    /// <summary>
    /// Only one selection is held, shared across all callers; a new pick replaces the old one.
    /// </summary>
    private static ILinkTreeNode m_selectedNode = null;

    #endregion
    #region Public Operations


    /*---------------------------------------------------------------------+
    | OnSelectTreeNodeCallBack : Stores the tree node chosen by the user.  |
    +---------------------------------------------------------------------*/
    public static void OnSelectTreeNodeCallBack (ILinkTreeNode node)
        {
        m_selectedNode  = node;
        }

    /*---------------------------------------------------------------------+
    | GetSelectionTree : Returns a filtered ILinkTree object, which        |
    | contains the tree node object chosen by the user.                    |
    +---------------------------------------------------------------------*/
    public static ILinkTree  GetSelectionTree ()
        {
        // When nothing has been selected there is no tree to filter, so null is returned.
        if (null == m_selectedNode)
            return null;

        // The filtered tree is built around the single chosen node only.
        List<ILinkTreeNode> nodeList = new List<ILinkTreeNode>(1);
        nodeList.Add (m_selectedNode);
        ILinkTree filteredTree = Module1.CreateLinkTree(nodeList);

        return filteredTree;
        }

    /*---------------------------------------------------------------------+
    | GetDisplayLink : Returns the ILink object of the chosen tree node    |
    | that will be displayed in the field.                                 |
    +---------------------------------------------------------------------*/
    public static ILink GetDisplayLink ()
        {
        // Gives null when nothing is selected or the chosen node is a branch rather than a leaf.
        return Module1.GetLinkFromNode(m_selectedNode);
        }

    /*---------------------------------------------------------------------+
    | ClearSelection : Forgets the chosen tree node.                       |
    +---------------------------------------------------------------------*/
    public static void ClearSelection()
        {
        m_selectedNode  = null;
        }

    #endregion
    }
